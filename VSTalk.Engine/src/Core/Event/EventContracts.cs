/*
 * Contracts for attaching transaction units to the event flow and for creating that flow.
 */
using VSTalk.Engine.Core.Event.Transactions;

namespace VSTalk.Engine.Core.Event
{
    public interface IEventFlow
    {
        void Setup<TFrom>(ITransactionUnit<TFrom> unit) where TFrom : class;
    }

    public interface IEventFlowFactory
    {
        IEventFlow Create();
    }
}
