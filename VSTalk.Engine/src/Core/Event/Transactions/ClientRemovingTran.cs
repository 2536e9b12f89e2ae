/*
 * Turns each ClientRemovingEvent into exactly one DisconnectClientEvent with the same ClientId.
 * EventFlow republishes the returned list, so a client being removed produces a single disconnect
 * request.
 */
using System.Collections.Generic;
using VSTalk.Engine.Core.Event.Events;

namespace VSTalk.Engine.Core.Event.Transactions
{
    public class ClientRemovingTran : ITransactionUnit<ClientRemovingEvent>
    {
        public IList<object> Transact(ClientRemovingEvent e)
        {
            return new List<object>
                       {
                           Convert(e)
                       };
        }

        private DisconnectClientEvent Convert(ClientRemovingEvent e)
        {
            return new DisconnectClientEvent
                       {
                           ClientId = e.ClientId
                       };
        }
    }
}
