/*
 * Turns each ClientAddedEvent into exactly one ConnectClientEvent carrying the same ClientId.
 * EventFlow republishes every item in the returned list on the bus, so this yields one connect
 * request per added client.
 */
using System.Collections.Generic;
using VSTalk.Engine.Core.Event.Events;

namespace VSTalk.Engine.Core.Event.Transactions
{
    public class ClientAddedTran:ITransactionUnit<ClientAddedEvent>
    {
        public IList<object> Transact(ClientAddedEvent e)
        {
            return new List<object>
                       {
                           Convert(e)
                       };
        }

        private ConnectClientEvent Convert(ClientAddedEvent e)
        {
            return new ConnectClientEvent
                       {
                           ClientId = e.ClientId
                       };
        }
    }
}
