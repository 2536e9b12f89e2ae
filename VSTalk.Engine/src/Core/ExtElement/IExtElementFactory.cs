namespace VSTalk.Engine.Core.ExtElement
{
    /// <summary>
    /// Creating the factory registers the application's own elements with the parser.
    /// </summary>
    public interface IExtElementFactory
    {
    }
}
