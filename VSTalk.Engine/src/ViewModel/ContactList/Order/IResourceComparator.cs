/*
 * Supplies the comparer the list manager sorts accepted resources with.
 */
using System.Collections.Generic;

namespace VSTalk.Engine.ViewModel.ContactList.Order
{
    public interface IResourceComparator
    {
        IComparer<IClientResource> Comparator { get; }
    }
}
