/*
 * Passes a message straight to MessageReceived subscribers, synchronously, on the caller's thread.
 * A message whose ClientId is the empty Guid is rejected with ArgumentException before any
 * subscriber sees it.
 */
using System;

namespace VSTalk.Engine.Core.Feed
{
    public class DirectMessageProvider : IMessageProvider
    {
        public void EmitMessage(IMessage message)
        {
            if (message.ClientId == default(Guid)) throw new ArgumentException("ClientId is required", "message");
            OnMessageReceived(new MessageReceivedArgs(){Message = message});
        }

        public event EventHandler<MessageReceivedArgs> MessageReceived;

        protected virtual void OnMessageReceived(MessageReceivedArgs e)
        {
            // Copies the delegate first, so an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            var handler = MessageReceived;
            if (handler != null) handler(this, e);
        }
    }
}
