/*
 * Joins and leaves a multi-user chat room by sending presence over the connection, following the
 * room's IsActive property. Subscribe hooks incoming presences and starts watching IsActive, and
 * Unsubscribe removes both hooks, so it must be called after Subscribe.
 */
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.EntitySession
{
    public partial class RoomContext
    {
        private ISubscription _activeUnit;

        /// <summary>
        /// Takes the connection's presences on the thread that subscribes; IsActive turning true
        /// joins the room under the nickname, false leaves it.
        /// </summary>
        private void Subscribe()
        {
            _onPresence = DispatcherHelper.Wrap<object, Presence>(Dispatcher.CurrentDispatcher, OnPresence);
            _connection.OnPresence += _onPresence.Exec;
            _activeUnit = this.SubscribeToChange(() => IsActive, sender => SendPresence());
        }

        private void Unsubscribe()
        {
            // Calling this before Subscribe would fail, because _activeUnit and _onPresence are
            // still null.
            _activeUnit.Unsubscribe();
            _connection.OnPresence -= _onPresence.Exec;
        }

        private void SendPresence()
        {
            // The nickname becomes the resource part of the room address, giving
            // room@server/nickname.
            var presence = new Presence {To = new Jid(Room.Name, Room.Server, Room.Nickname)};
            if (IsActive) presence.AddChild(new Element("x", "http://jabber.org/protocol/muc"));
            else presence.Type = PresenceType.unavailable;
            _connection.Send(presence);
        }
    }
}
