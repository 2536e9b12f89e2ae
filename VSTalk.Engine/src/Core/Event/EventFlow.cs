/*
 * Chains events on the shared aggregator. Setup subscribes to one event type and hands each
 * occurrence to a transaction unit. Every object the unit returns is republished on the same bus
 * under its runtime type. The factory wires client-added to connect and client-removing to
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using VSTalk.Engine.Core.Event.Events;
using VSTalk.Engine.Core.Event.Transactions;
using VSTalk.Tools;
using VSTalk.Tools.Extension;

namespace VSTalk.Engine.Core.Event
{
    public class EventFlow : IEventFlow
    {
        private static IEventAggregator EventBus
        {
            get { return AppServices.Get<IEventAggregator>(); }
        }

        public void Setup<TFrom>(ITransactionUnit<TFrom> unit) where TFrom : class
        {
            EventBus.GetEvent<TFrom>().Subscribe(from =>
                                                     {
                                                         // An empty result republishes nothing.
                                                         foreach (object e in unit.Transact(from))
                                                         {
                                                             // Publish is generic, and the returned items are
                                                             // typed only as object, so reflection closes Publish
                                                             // over each item's runtime type. Subscribers of that
                                                             // concrete type, such as ConnectClientEvent, then
                                                             // receive it.
                                                             var method = EventBus.GetType().GetMethod("Publish").MakeGenericMethod(e.GetType());
                                                             method.Invoke(EventBus, new[]{e});
                                                         }
                                                     });
        }
    }

    public class EventFlowFactory : IEventFlowFactory
    {
        public IEventFlow Create()
        {
            var flow = new EventFlow();
            flow.Setup<ClientAddedEvent>(new ClientAddedTran());
            flow.Setup<ClientRemovingEvent>(new ClientRemovingTran());
            return flow;
        }
    }
}
