namespace VSTalk.Tools {
    /// <summary>
    /// Something that starts and stops taking notifications.
    /// </summary>
    public interface IListener {
        void StartListen();
        void StopListen();
    }

    public interface ISubscription {
        void Unsubscribe();
    }
}
