/*
 * A notice's text, set once through the constructor and read-only afterwards.
 */
namespace VSTalk.Engine.Core.Notifications.SystemMessages
{
    public class InternalClientErrorMessage
    {
        public InternalClientErrorMessage(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
