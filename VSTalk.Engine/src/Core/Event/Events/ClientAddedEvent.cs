/*
 * Names, by Guid, a client that has been added; EventFlow turns it into ConnectClientEvent.
 */
using System;

namespace VSTalk.Engine.Core.Event.Events
{
    public class ClientAddedEvent
    {
        public Guid ClientId { get; set; }
    }
}
