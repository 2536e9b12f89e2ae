/*
 * Orders contact-list entries. Interlocutors come before rooms, NullClientResource placeholders go
 * after the others, and entries of the same kind are compared by their own rules. Interlocutors
 * are ranked by contact state, then by show value, then by name, while rooms are ranked by name
 * alone. Comparator wraps Compare so that it can be passed wherever an IComparer is expected.
 */
namespace VSTalk.Engine.ViewModel.ContactList.Order
{
    using VSTalk.Engine.ViewModel.ContactList.ClientResources;
    using VSTalk.Model;
    using Tools;
    using System;
    using System.Collections.Generic;

    public class DefaultResourceComparator : IResourceComparator
    {
        public IComparer<IClientResource> Comparator
        {
            get
            {
                // A new comparer is created on every read, and each one simply calls Compare.
                return new DelegateComparer<IClientResource>(Compare);
            }
        }

        /// <summary>
        /// The kind checks come first, so an interlocutor against a room is decided by kind alone,
        /// whatever their state or name. A NullClientResource paired with a room or interlocutor
        /// returns 1 when it is x and -1 when it is y, which places it last. Pairings not covered
        /// by these branches throw NotImplementedException.
        /// </summary>
        public int Compare(IClientResource x, IClientResource y)
        {
            if (x is InterlocutorResourceViewModel
                && y is RoomResourceViewModel)
            {
                return -1;
            }
            else if (x is RoomResourceViewModel
                && y is InterlocutorResourceViewModel)
            {
                return 1;
            }
            else if (x is InterlocutorResourceViewModel && y is InterlocutorResourceViewModel)
            {
                return CompareInterlocutors(x as InterlocutorResourceViewModel, y as InterlocutorResourceViewModel);
            }
            else if (x is RoomResourceViewModel && y is RoomResourceViewModel)
            {
                return CompareRooms(x as RoomResourceViewModel, y as RoomResourceViewModel);
            }
            else if (x is NullClientResource)
            {
                return 1;
            }
            else if (y is NullClientResource)
            {
                return -1;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Example: two Online contacts, one away (show 2) and one dnd (show 3), have equal state
        /// measures, so the show measures decide and the away contact comes first. The name decides
        /// only when both measures tie.
        /// </summary>
        private int CompareInterlocutors(InterlocutorResourceViewModel x, InterlocutorResourceViewModel y)
        {
            var stateMeasureX = StateMeasure(x.Context.State);
            var stateMeasureY = StateMeasure(y.Context.State);

            // Lower measure sorts first, so Online (1) precedes Offline (2); states not listed get
            // 0 and sort ahead of both.
            if (stateMeasureX != stateMeasureY)
            {
                return stateMeasureX <= stateMeasureY ? -1 : 1;
            }
            else
            {
                var showMeasureX = ShowMeasure(x.Context.Show);
                var showMeasureY = ShowMeasure(y.Context.Show);

                if (showMeasureX != showMeasureY)
                {
                    return showMeasureX <= showMeasureY ? -1 : 1;
                }
                else
                {
                    // The comparison is ordinal and ignores case, so "alice" sorts before "Bob",
                    // although a case-sensitive ordinal comparison would put "Bob" first.
                    return string.Compare(x.Interlocutor.Name, y.Interlocutor.Name, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// NONE and chat (1) sort before away and xa (2), then dnd (3); unlisted values get 0 and
        /// sort first.
        /// </summary>
        private int ShowMeasure(ShowType show)
        {
            switch (show)
            {
                case ShowType.NONE:
                case ShowType.chat:
                    return 1;
                case ShowType.away:
                case ShowType.xa:
                    return 2;
                case ShowType.dnd:
                    return 3;
                default:
                    return 0;
            }
        }

        private int StateMeasure(ContactState state)
        {
            switch (state)
            {
                case ContactState.Online:
                    return 1;
                case ContactState.Offline:
                    return 2;
                default:
                    return 0;
            }
        }

        private int CompareRooms(RoomResourceViewModel x, RoomResourceViewModel y)
        {
            // Rooms are ordered purely by name, using an ordinal comparison that ignores case.
            return string.Compare(x.Room.Name, y.Room.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
