/*
 * Holds two fixed URI strings, one for XAML content and one for the application.
 */
namespace VSTalk.Engine.Core.Disco
{
    public class ExtUri
    {
        public const string XAML = "http://vstalk.codeplex.com/xaml";

        public const string APP = "http://vstalk.codeplex.com";
    }
}
