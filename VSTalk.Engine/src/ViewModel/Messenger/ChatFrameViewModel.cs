/*
 * Appends each message the provider service reports to an observable collection, between
 * StartListen and StopListen; nothing here clears it.
 */
using System.Collections.ObjectModel;
using VSTalk.Engine.Core.Feed;
using VSTalk.Tools;

namespace VSTalk.Engine.ViewModel.Messenger
{
    /// <summary>
    /// Collects the messages of the application's feed.
    /// </summary>
    public class ChatFrameViewModel : IListener
    {
        public ChatFrameViewModel()
        {
            Messages = new ObservableCollection<IMessage>();
        }

        public ObservableCollection<IMessage> Messages { get; private set; }

        /// <summary>
        /// The provider is looked up on every access, so StopListen removes the handler only if the
        /// lookup returns the same provider StartListen used.
        /// </summary>
        private static IMessageProvider MessageProvider
        {
            get { return AppServices.Get<IMessageProvider>(); }
        }

        public void StartListen()
        {
            MessageProvider.MessageReceived += OnMessageReceived;
        }

        public void StopListen()
        {
            MessageProvider.MessageReceived -= OnMessageReceived;
        }

        private void OnMessageReceived(object sender, MessageReceivedArgs e)
        {
            // Runs on whichever thread raises the event; nothing here switches to the UI thread.
            Messages.Add(e.Message);
        }
    }
}
