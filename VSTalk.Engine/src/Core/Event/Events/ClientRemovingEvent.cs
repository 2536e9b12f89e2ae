/*
 * Names, by Guid, a client about to be removed; EventFlow maps it to DisconnectClientEvent.
 */
using System;

namespace VSTalk.Engine.Core.Event.Events
{
    public class ClientRemovingEvent
    {
        public Guid ClientId { get; set; }
    }
}
