/*
 * Defines the accept-or-reject test the list manager applies to each resource, plus one test based
 * on a contact context's state.
 */
using VSTalk.Engine.ViewModel.ContactList.ClientResources;
using VSTalk.Model;

namespace VSTalk.Engine.ViewModel.ContactList.Filter
{
    public interface IResourceFilter
    {
        FilterResult Apply(IClientResource clientResource);
    }

    public enum FilterResult
    {
        Accepted,
        Rejected
    }

    /// <summary>
    /// Rejects the contacts that are offline and accepts everything else.
    /// </summary>
    public class HideOfflineContactFilter : IResourceFilter
    {
        public FilterResult Apply(IClientResource clientResource)
        {
            var contact = clientResource as InterlocutorResourceViewModel;
            // Rooms, the empty resource and any other type fail the cast and are accepted. The
            // state is read on each call, so only a Refresh, such as one from the contact's
            // trigger, re-runs it.
            return contact != null && contact.Context.State == ContactState.Offline ? FilterResult.Rejected : FilterResult.Accepted;
        }
    }
}
