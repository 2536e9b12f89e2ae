/*
 * Drives the engine's view models against the live server through TestHost: accounts, presence,
 * rooms, the contact tree, search, editors and the chat frame. View models are built and read on
 * the dispatcher through Ui. Anything that needs a server round trip, such as subscriptions,
 * presence or connection state, is awaited with WaitFor. Results are compared as comma-joined
 * display names from Names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using agsXMPP.protocol.client;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.Feed;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Engine.ViewModel;
using VSTalk.Engine.ViewModel.ContactList;
using VSTalk.Engine.ViewModel.ContactList.ClientResources;
using VSTalk.Engine.ViewModel.ContactList.Order;
using VSTalk.Engine.ViewModel.Editors.ContactEditor;
using VSTalk.Engine.ViewModel.Editors.RoomEditor;
using VSTalk.Engine.ViewModel.Messenger;
using VSTalk.Model;
using Xunit;
using static VSTalk.Tests.TestHost;
using ShowType = agsXMPP.protocol.client.ShowType;

namespace VSTalk.Tests
{
    [Collection("engine")]
    public class ViewModelTests
    {
        /// <summary>
        /// This joins the display names that SearchQueryBehavior's GetName gives, with commas, on
        /// the dispatcher. A resource with an empty name leaves an empty part, as in "Alpha,beta,".
        /// </summary>
        private static string Names(IEnumerable<IClientResource> resources)
        {
            return Ui(() => string.Join(",", resources.Select(new SearchQueryBehavior(null).GetName)));
        }

        [Fact]
        public void TreeHoldsANodePerAccountWithItsRoomsAndOnlineContactsInOrder()
        {
            // All four accounts start connected. Only a's node is checked, while b, c and d act as
            // its contacts.
            var a = NewAccount(true);
            var b = NewAccount(true);
            var c = NewAccount(true);
            var d = NewAccount(true);
            var tree = Ui(() => new TreeContactLayout());
            // Listening starts before the friendships are made, so the tree sees contacts as they
            // arrive.
            Ui(tree.StartListen);
            var node = Ui(() => tree.Clients.Single(n => n.Model == a));
            Befriend(a, b);
            Befriend(a, c);
            Befriend(a, d);
            Ui(() => a.Rooms.Add(new Room {Id = Guid.NewGuid(), Name = "Lobby", Server = "conference.localhost", Nickname = "a"}));
            // A presence with no To goes to subscribers, so a sees b as dnd and c as chat. d logs
            // off.
            Connection(b).Send(new Presence {Show = ShowType.dnd});
            Connection(c).Send(new Presence {Show = ShowType.chat});
            Ui(() => Get<IConnectionManager>().Disconnect(d));
            // The expected order puts chat contact c before dnd contact b, then the room, and
            // leaves out offline d. For example, with c as user3 and b as user2 the string is
            // "user3,user2,Lobby".
            WaitFor(() => Names(node.ActiveResources) == c.Login + "," + b.Login + ",Lobby");
            Ui(() => Get<IConnectionManager>().Disconnect(c));
            WaitFor(() => Names(node.ActiveResources) == b.Login + ",Lobby");

            var later = NewAccount();
            // This is checked without polling: the account was added on the dispatcher, and the
            // tree follows the model's Clients on that same thread.
            Assert.True(Ui(() => tree.Clients.Any(n => n.Model == later)));
            Ui(() => Get<IModelContext>().Clients.Remove(later));
            Assert.False(Ui(() => tree.Clients.Any(n => n.Model == later)));
        }

        [Fact]
        public void ComparatorSortsRoomsByNameIgnoringCaseAndNoResourceLast()
        {
            var a = NewAccount();
            Ui(() => a.Rooms.Add(new Room {Name = "beta"}));
            Ui(() => a.Rooms.Add(new Room {Name = "Alpha"}));
            var resources = Ui(() => a.Rooms.Select(r => (IClientResource) new RoomResourceViewModel(r)).ToList());
            // The resource with no name is put first on purpose, so the sort has to move it to the
            // end.
            resources.Insert(0, new NullClientResource());
            Assert.Equal("Alpha,beta,", Names(resources.OrderBy(r => r, new DefaultResourceComparator().Comparator)));
        }

        [Fact]
        public void SearchListsMatchesOfEveryAccountEarliestMatchFirst()
        {
            var a = NewAccount();
            var b = NewAccount();
            Ui(() => a.Contacts.Add(new Interlocutor {Name = "Dan"}));
            Ui(() => a.Contacts.Add(new Interlocutor {Name = "Bob"}));
            Ui(() => b.Rooms.Add(new Room {Name = "Roman"}));
            Ui(() => b.Contacts.Add(new Interlocutor {Name = "Anna"}));
            var main = Ui(() => new MainViewModel());
            Ui(main.StartListen);
            var layouts = main.ContactList;
            Assert.True(layouts.TreeLayout.IsActive);

            // A non-empty query switches to the plot layout. "an" matches Anna at 0, Dan at 1 and
            // Roman at 3, from both accounts, giving "Anna,Dan,Roman". Bob does not match.
            Ui(() => main.SearchQuery = "an");
            Assert.True(layouts.PlotLayout.IsActive);
            Assert.False(layouts.TreeLayout.IsActive);
            Assert.Equal("Anna,Dan,Roman", Names(layouts.PlotLayout.ActiveResources));

            // An empty query switches back to the tree and empties the plot layout.
            Ui(() => main.SearchQuery = "");
            Assert.True(layouts.TreeLayout.IsActive);
            Assert.False(layouts.PlotLayout.IsActive);
            Assert.Empty(layouts.PlotLayout.ActiveResources);
        }

        [Fact]
        public void NodeCommandsConnectAndDisconnectItsAccount()
        {
            var client = NewAccount();
            // The node is built straight from the account, without a tree. Its commands run on the
            // dispatcher, and the state change comes back from the server.
            var node = Ui(() => new ClientNodeViewModel(client));
            Ui(() => node.ConnectClient.Execute(null));
            WaitFor(() => node.Context.State == ClientState.Connected);
            Ui(() => node.DisconnectClient.Execute(null));
            WaitFor(() => node.Context.State == ClientState.Disconnected);
        }

        [Fact]
        public void EditorsAddAContactWithASubscriptionAndARoom()
        {
            var a = NewAccount(true);
            var b = NewAccount(true);
            var editor = new ContactEditorViewModel(a);
            var events = new List<string>();
            editor.Saved += () => events.Add("saved");
            editor.Rejected += () => events.Add("rejected");
            // With no JID set, Save is disabled. Cancel raises Rejected, which is why "rejected"
            // comes before "saved".
            Assert.False(editor.Save.CanExecute(null));
            editor.Cancel.Execute(null);
            editor.Jid = b.Login + "@localhost";
            editor.Name = "Friend";
            Ui(() => editor.Save.Execute(null));
            Assert.Equal(new[] {"rejected", "saved"}, events);
            // a's one contact must be subscribed and named "Friend", and b's roster must gain one
            // entry for a, once the server has passed the request on.
            WaitFor(() => a.Contacts.Single().Subscribed && a.Contacts.Single().Name == "Friend" && b.Contacts.Count == 1);

            var rooms = new RoomEditorViewModel(a) {Name = "team", Server = "conference.localhost", Nickname = "me"};
            Ui(() => rooms.Save.Execute(null));
            // The room is stored with the editor's Name, Server and Nickname as they are.
            Assert.Equal("team@conference.localhost/me", Ui(() => a.Rooms.Select(r => r.Name + "@" + r.Server + "/" + r.Nickname).Single()));
        }

        [Fact]
        public void ChatFrameCollectsTheFeedsMessages()
        {
            var frame = new ChatFrameViewModel();
            Ui(frame.StartListen);
            var message = new FeedMessage {ClientId = Guid.NewGuid(), Body = "hello"};
            Ui(() => Get<IMessageProvider>().EmitMessage(message));
            // This is checked without waiting: the message emitted on the dispatcher must already
            // be in the frame, as the same instance.
            Assert.Same(message, frame.Messages.Single());
        }
    }
}
