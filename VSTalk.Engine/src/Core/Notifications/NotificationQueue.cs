/*
 * Holds user-facing error notices in an observable list, with new ones inserted at the start.
 */
using System.Collections.ObjectModel;
using VSTalk.Engine.Core.Notifications.SystemMessages;

namespace VSTalk.Engine.Core.Notifications
{
    public interface INotificationQueue
    {
        ObservableCollection<InternalClientErrorMessage> Messages { get; }
        void PushToFront(InternalClientErrorMessage message);
    }

    /// <summary>
    /// The messages shown to the user, newest first.
    /// </summary>
    public class NotificationQueue : INotificationQueue
    {
        public NotificationQueue()
        {
            Messages = new ObservableCollection<InternalClientErrorMessage>();
        }

        public ObservableCollection<InternalClientErrorMessage> Messages { get; private set; }

        public void PushToFront(InternalClientErrorMessage message)
        {
            // Inserting at index 0 keeps the newest first: pushing A then B gives the order B, A.
            Messages.Insert(0, message);
        }
    }
}
