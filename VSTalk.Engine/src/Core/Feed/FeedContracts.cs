/*
 * Contracts of the message feed: a provider that emits messages and raises MessageReceived, the
 * message shape, and a settable implementation.
 */
using System;
using agsXMPP;

namespace VSTalk.Engine.Core.Feed
{
    /// <summary>
    /// The application's feed of chat messages.
    /// </summary>
    public interface IMessageProvider
    {
        void EmitMessage(IMessage message);
        event EventHandler<MessageReceivedArgs> MessageReceived;
    }

    public interface IMessage
    {
        /// <summary>
        /// The Id of the account the message arrived on, as filled in by XmppClientMessageProvider.
        /// </summary>
        Guid ClientId { get; }
        Jid From { get; }
        string Body { get; }
    }

    public class MessageReceivedArgs : EventArgs
    {
        public IMessage Message { get; set; }
    }

    public class FeedMessage : IMessage
    {
        public Guid ClientId { get; set; }
        public Jid From { get; set; }
        public string Body { get; set; }
    }
}
