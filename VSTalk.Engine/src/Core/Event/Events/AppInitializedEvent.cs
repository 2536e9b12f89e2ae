/*
 * An event with no data; its type alone identifies it.
 */
namespace VSTalk.Engine.Core.Event.Events
{
    public class AppInitializedEvent
    {
    }
}
