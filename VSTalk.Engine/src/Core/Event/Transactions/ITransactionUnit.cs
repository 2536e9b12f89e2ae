using System.Collections.Generic;

namespace VSTalk.Engine.Core.Event.Transactions
{
    /// <summary>
    /// Turns one event into the events that follow from it.
    /// </summary>
    public interface ITransactionUnit<T>
    {
        IList<object> Transact(T e);
    }
}
