/*
 * These two types name a client by Guid to be connected or disconnected.
 */
using System;

namespace VSTalk.Engine.Core.Event.Events
{
    public class ConnectClientEvent
    {
        public Guid ClientId { get; set; }
    }

    public class DisconnectClientEvent
    {
        public Guid ClientId { get; set; }
    }
}
