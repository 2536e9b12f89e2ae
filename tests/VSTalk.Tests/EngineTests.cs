/*
 * Exercises the VSTalk engine end to end against an XMPP server on localhost. Accounts are driven
 * both through the engine's services and directly through their agsXMPP connections. The static
 * TestHost members supply the services, the data folder, the accounts and their connections, and
 * the Ui and WaitFor calls that the tests wrap around engine access and around checks whose
 * results arrive later. The storage tests check the XML model and the SQLite database. The network
 * tests check connection states and notifications, answered iqs, presence and roster updates,
 * capability discovery and its cache, room membership, the message feed and the XAML message
 * extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.ping;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.iq.roster;
using agsXMPP.Xml.Dom;
using Community.CsharpSqlite.SQLiteClient;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.Data;
using VSTalk.Engine.Core.Disco;
using VSTalk.Engine.Core.Disco.Caps;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Engine.Core.Event.Events;
using VSTalk.Engine.Core.ExtElement;
using VSTalk.Engine.Core.Feed;
using VSTalk.Engine.Core.Notifications;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Model;
using VSTalk.Tools.Extension;
using Xunit;
using static VSTalk.Tests.TestHost;
using Version = agsXMPP.protocol.iq.version.Version;

namespace VSTalk.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which matters here because every test
    /// reaches the engine, its database and the server accounts through the same static TestHost
    /// members.
    /// </summary>
    [Collection("engine")]
    public class EngineTests
    {
        [Fact]
        public void StartRegistersTheServices()
        {
            // Each core service must be resolvable once the engine has started, and the engine's
            // database file must have been created under the engine subfolder of Folder.
            Assert.NotNull(Get<IConnectionManager>());
            Assert.NotNull(Get<ICapsService>());
            Assert.NotNull(Get<IExtElementFactory>());
            Assert.True(File.Exists(Path.Combine(Folder, "engine", "vstalk.db")));
        }

        [Fact]
        public void ModelContextLoadsTheStoredAccountsAndSavesThemOnDispose()
        {
            // The model is written to this XML file on Dispose and read back by a second
            // ModelContext on the same path.
            string path = Path.Combine(Folder, "model.xml");
            var model = new ModelContext(path);
            var client = new Client {Id = Guid.NewGuid(), Login = "stored"};
            model.Clients.Add(client);
            client.Contacts.Add(new Interlocutor {Name = "Bob"});
            client.Rooms.Add(new Room {Name = "lobby"});
            // Interlocutors is a view over the contacts of every client, so adding Bob to the
            // client's Contacts makes him appear here without touching Interlocutors directly.
            Assert.Equal(new[] {"Bob"}, model.Interlocutors.Select(i => i.Name));
            model.Dispose();

            // Reloading proves that the client, its contact and its room survived.
            // GetClientByContact and GetClientByRoom must find the owning client from the
            // flattened lists.
            var loaded = new ModelContext(path);
            Assert.Equal("stored", loaded.Clients.Single().Login);
            Assert.Equal("Bob", loaded.GetClientByContact(loaded.Interlocutors.Single()).Contacts.Single().Name);
            Assert.Equal("lobby", loaded.GetClientByRoom(loaded.Rooms.Single()).Rooms.Single().Name);
            // Removing the only client must also drop its contacts and rooms from Interlocutors
            // and Rooms.
            loaded.Clients.Remove(loaded.Clients.Single());
            Assert.Empty(loaded.Interlocutors);
            Assert.Empty(loaded.Rooms);
        }

        [Fact]
        public void NewDatabaseEndsAtVersionThreeAndCachesCapsFeaturesOnce()
        {
            // A database created from scratch by DatabaseManager must end at version 3 and contain
            // an empty contact_details table.
            string path = Path.Combine(Folder, "new.db");
            var da = new CapsDiscoveryDA();
            new DatabaseManager(path).RegisterDA(da);
            var connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            // ExecuteScalar's boxed result is unboxed as long, so any other integer type would
            // throw. The lambda captures the connection variable rather than its value, so once
            // that variable is reassigned further down, the same helper queries the engine's
            // database.
            Func<string, long> scalar = sql => (long) new SqliteCommand(sql, connection).ExecuteScalar();
            Assert.Equal(3, scalar("select num from version"));
            Assert.Equal(0, scalar("select count(*) from contact_details"));
            connection.Close();

            // Version v is recorded twice with identical features, then version w is recorded once
            // with none. The count further down expects only 2 rows for v, so the repeat must not
            // duplicate them.
            var caps = new CapsInfo {Node = "n", Hash = "sha-1", Version = "v"};
            var provider = Ui(() => new CapsDiscoveryDataProvider());
            Assert.False(Ui(() => provider.HasCaps(caps)));
            Ui(() => provider.RecordFeatures(caps, new List<string> {"urn:a", "urn:b"}));
            Ui(() => provider.RecordFeatures(caps, new List<string> {"urn:a", "urn:b"}));
            Ui(() => provider.RecordFeatures(new CapsInfo {Node = "n", Hash = "sha-1", Version = "w"}, new List<string>()));
            Assert.True(Ui(() => provider.HasCaps(caps)));
            Assert.True(Ui(() => provider.HasFeature(caps, "urn:b")));
            Assert.False(Ui(() => provider.HasFeature(caps, "urn:c")));
            // Version w was recorded with an empty feature list, so none of its features can be
            // found.
            Assert.False(Ui(() => provider.HasFeature(new CapsInfo {Node = "n", Hash = "sha-1", Version = "w"}, "urn:a")));
            // The provider writes to the engine's own vstalk.db, not to new.db, so its feature
            // rows are counted there.
            connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, "engine", "vstalk.db"));
            connection.Open();
            Assert.Equal(2, scalar("select count(*) from caps_to_feature cf join caps_info i on i.id = cf.caps_info_id where i.version = 'v'"));
            connection.Close();
        }

        [Fact]
        public void AddedAccountConnectsAndRemovingDisconnects()
        {
            var client = NewAccount();
            var states = new List<ClientState>();
            // Each PropertyChanged appends the state at that moment, so states.First() is the
            // first state reported after the handler was attached.
            Ui(() => Context(client).PropertyChanged += (s, e) => states.Add(Context(client).State));
            // The connection completes on another thread, which is why the test waits for
            // Connected instead of asserting it right away.
            Ui(() => Get<IEventAggregator>().Publish(new ClientAddedEvent {ClientId = client.Id}));
            WaitFor(() => Context(client).State == ClientState.Connected);
            Assert.Equal(ClientState.Connecting, states.First());
            // The bound JID must carry the resource Test.
            Assert.Equal("Test", Context(client).Jid.Resource);

            Ui(() => Get<IEventAggregator>().Publish(new ClientRemovingEvent {ClientId = client.Id}));
            WaitFor(() => Context(client).State == ClientState.Disconnected);
        }

        [Fact]
        public void WrongPasswordAndRefusedSocketAreReported()
        {
            // With a wrong password the stub raises OnAuthError and ends the session. The engine
            // must turn this into the notification text below and a Disconnected state.
            var client = NewAccount(password: "wrong");
            Ui(() => Get<IConnectionManager>().Connect(client));
            WaitFor(() => Get<INotificationQueue>().Messages.Any(m => m.Text == "Authentication failed " + client.Login + "!"));
            WaitFor(() => Context(client).State == ClientState.Disconnected);

            var refused = NewAccount();
            // Nothing is expected to listen on port 1, so the TCP connect fails with a
            // SocketException that the stub passes to OnSocketError. The port is set on the
            // account's existing connection before Connect is called.
            Connection(refused).Port = 1;
            // Taking the count first lets the wait detect exactly one new notification. Reading
            // Messages[0] afterwards relies on the queue putting the newest message first.
            int before = Ui(() => Get<INotificationQueue>().Messages.Count);
            Ui(() => Get<IConnectionManager>().Connect(refused));
            WaitFor(() => Get<INotificationQueue>().Messages.Count == before + 1);
            Assert.Contains("refused", Ui(() => Get<INotificationQueue>().Messages[0].Text));
        }

        [Fact]
        public void VersionAndPingGetsAreAnswered()
        {
            var client = NewAccount(true);
            var other = NewAccount(true);
            var answers = new List<IQ>();
            // OnIq is raised on the connection's reader thread, so the list is locked here and
            // inside the wait that reads it.
            Connection(other).OnIq += (s, iq) => { lock (answers) answers.Add(iq); };
            // Both gets are addressed to client's full JID, so the engine behind client must
            // answer them. Each IQ's Id is what pairs a result with its request below.
            var version = new IQ(IqType.get) {To = Context(client).Jid, Query = new Version()};
            var ping = new IQ(IqType.get) {To = Context(client).Jid};
            ping.AddChild(new Ping());
            Connection(other).Send(version);
            Connection(other).Send(ping);
            WaitFor(() => { lock (answers) return answers.Count(a => a.Type == IqType.result) == 2; }, false);
            var versionAnswer = (Version) answers.Single(a => a.Id == version.Id).Query;
            Assert.Equal("VSTalk", versionAnswer.Name);
            Assert.Equal("2.2.1", versionAnswer.Ver);
            Assert.Contains(answers, a => a.Id == ping.Id && a.Type == IqType.result);
        }

        [Fact]
        public void SubscribedAccountsSeeEachOthersPresence()
        {
            var a = NewAccount(true);
            var b = NewAccount(true);
            // Befriend is expected to leave a and b subscribed to each other, so each receives the
            // other's presence.
            Befriend(a, b);
            var context = Ui(() => Get<ISessionModel>().GetInterlocutorContext(Contact(a, b)));
            // The agsXMPP ShowType.dnd sent by b must arrive as the model's own ShowType.dnd on
            // a's interlocutor context.
            Connection(b).Send(new Presence {Show = agsXMPP.protocol.client.ShowType.dnd});
            WaitFor(() => context.State == ContactState.Online && context.Show == VSTalk.Model.ShowType.dnd);
            // The single resource is b's full JID on localhost with the resource Test.
            Assert.Equal(b.Login + "@localhost/Test", Ui(() => context.Resources.Single().Jid.ToString()));

            Ui(() => Get<IConnectionManager>().Disconnect(b));
            // Going offline must both flip the state and clear every resource of the contact.
            WaitFor(() => context.State == ContactState.Offline && context.Resources.Count == 0);

            // This roster set, with subscription remove, asks a's server to delete b from a's
            // roster. The server's roster push, which the stub raises as OnRosterItem, then has to
            // make the engine drop the contact.
            var remove = new Element("query", "jabber:iq:roster");
            remove.AddChild(new RosterItem {Jid = new Jid(b.Login, b.Server, null), Subscription = SubscriptionType.remove});
            Connection(a).Send(new IQ(IqType.set) {Query = remove});
            WaitFor(() => Contact(a, b) == null);
        }

        [Fact]
        public void CapsOfAContactAreDiscoveredAndAnswerHasFeature()
        {
            var a = NewAccount(true);
            var b = NewAccount(true);
            Befriend(a, b);
            var context = Ui(() => Get<ISessionModel>().GetInterlocutorContext(Contact(a, b)));
            // requests counts the disco#info queries that reach b for its current caps node. It is
            // incremented on b's reader thread, hence Interlocked.
            int requests = 0;
            Connection(b).DiscoInfo.AddFeature(new DiscoFeature("urn:test:" + b.Login));
            Connection(b).UpdateCapsVersion();
            // In entity capabilities, the features behind a caps version are queried at the node
            // joined to the version with '#'. Matching on this string therefore isolates the
            // discovery query for this version.
            string node = Connection(b).Capabilities.Node + "#" + Connection(b).Capabilities.Version;
            Connection(b).OnIq += (s, iq) => { if (iq.Query is DiscoInfo info && info.Node == node) Interlocked.Increment(ref requests); };
            // Both presences must carry the same caps version; the second one changes only the
            // show.
            Connection(b).Send(new Presence());
            Connection(b).Send(new Presence {Show = agsXMPP.protocol.client.ShowType.chat});
            // Waiting for the chat show ensures the second presence has been handled before
            // requests is checked.
            WaitFor(() => context.Show == VSTalk.Model.ShowType.chat && Get<ICapsService>().HasFeature(context.Resources[0], "urn:test:" + b.Login));
            Assert.True(Ui(() => Get<ICapsService>().HasFeature(context.Resources[0], ExtUri.XAML)));
            Assert.False(Ui(() => Get<ICapsService>().HasFeature(context.Resources[0], "urn:not:advertised")));
            // Exactly one query shows that the second presence, with unchanged caps, was served
            // from the cache.
            Assert.Equal(1, requests);

            // New caps asked for while b is already gone get an error answer; they are asked again when b is back.
            var gone = new ManualResetEventSlim();
            // a watches for b's unavailable presence, so the test knows b is gone before
            // reconnecting it.
            Connection(a).OnPresence += (s, p) => { if (p.Type == PresenceType.unavailable && p.From.User == b.Login) gone.Set(); };
            Connection(b).DiscoInfo.AddFeature(new DiscoFeature("urn:later:" + b.Login));
            // Adding a feature changes the caps version, so a has to discover the new version.
            Connection(b).UpdateCapsVersion();
            // Sending, disconnecting and waiting up to 15 seconds for a to see b leave all happen
            // inside one Ui call.
            Ui(() => { Connection(b).Send(new Presence()); Get<IConnectionManager>().Disconnect(b); Assert.True(gone.Wait(15000)); });
            Ui(() => Get<IConnectionManager>().Connect(b));
            // Only one resource is expected, the one from b's new session.
            WaitFor(() => context.Resources.Count == 1 && Get<ICapsService>().HasFeature(context.Resources[0], "urn:later:" + b.Login));
        }

        [Fact]
        public void ActiveRoomIsJoinedAndFollowsItsMembers()
        {
            var a = NewAccount(true);
            var b = NewAccount(true);
            // Both rooms name the same conference room but use different nicknames, so each
            // account joins as its own occupant.
            var roomA = new Room {Id = Guid.NewGuid(), Name = "room" + a.Login, Server = "conference.localhost", Nickname = "nickA"};
            var roomB = new Room {Id = Guid.NewGuid(), Name = roomA.Name, Server = roomA.Server, Nickname = "nickB"};
            Ui(() => a.Rooms.Add(roomA));
            Ui(() => b.Rooms.Add(roomB));
            var contextA = Ui(() => Get<ISessionModel>().GetRoomContext(roomA));
            var contextB = Ui(() => Get<ISessionModel>().GetRoomContext(roomB));
            // Member names are sorted and joined, so membership compares as a string such as
            // "nickA,nickB" whatever the join order.
            Func<IRoomContext, string> members = c => string.Join(",", c.Members.Select(m => m.Name).OrderBy(n => n));
            // Activating a room joins it. At first a's member list holds only a's own nick.
            Ui(() => contextA.IsActive = true);
            WaitFor(() => members(contextA) == "nickA");
            Ui(() => contextB.IsActive = true);
            WaitFor(() => members(contextA) == "nickA,nickB" && members(contextB) == "nickA,nickB");
            // Deactivating b's room leaves it: a sees nickB go, and b's context keeps no members.
            Ui(() => contextB.IsActive = false);
            WaitFor(() => members(contextA) == "nickA");
            Assert.Empty(Ui(() => contextB.Members));

            // Disconnecting the account must deactivate its rooms and clear their members.
            Ui(() => Get<IConnectionManager>().Disconnect(a));
            WaitFor(() => !contextA.IsActive && contextA.Members.Count == 0);
        }

        [Fact]
        public void ChatMessagesReachTheFeedWithTheReceivingAccount()
        {
            var a = NewAccount(true);
            var b = NewAccount(true);
            var received = new List<IMessage>();
            // The handler sees every feed message, so the checks below keep only those whose
            // ClientId is account a's.
            Ui(() => Get<IMessageProvider>().MessageReceived += (s, e) => received.Add(e.Message));
            // The normal message must be ignored. Both messages travel in order over b's one
            // stream, so the normal one is handled before the chat one the wait looks for, and
            // Single fails if it also reached the feed.
            Connection(b).Send(new Message(Context(a).Jid, MessageType.normal, "not a chat"));
            Connection(b).Send(new Message(Context(a).Jid, MessageType.chat, "hello"));
            WaitFor(() => received.Any(m => m.ClientId == a.Id));
            var message = Ui(() => received.Single(m => m.ClientId == a.Id));
            Assert.Equal("hello", message.Body);
            Assert.Equal(b.Login, message.From.User);

            // DirectMessageProvider must reject a FeedMessage that carries only a body with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new DirectMessageProvider().EmitMessage(new FeedMessage {Body = "x"}));
        }

        [Fact]
        public void XamlBodyIsParsedIntoItsOwnElement()
        {
            var a = NewAccount(true);
            var b = NewAccount(true);
            var received = new List<Message>();
            // Messages are collected from a's raw connection on its reader thread, hence the lock.
            Connection(a).OnMessage += (s, m) => { lock (received) received.Add(m); };
            var message = new Message(Context(a).Jid, MessageType.chat, "see xaml");
            message.AddChild(new XamlBody {Content = "<Button />"});
            Connection(b).Send(message);
            WaitFor(() => { lock (received) return received.Count == 1; }, false);
            // Getting a XamlBody back relies on its tag and namespace being registered through
            // ElementFactory.AddElementType. The reader builds every element through
            // ElementFactory.GetElement and would otherwise produce a plain Element.
            Assert.Equal("<Button />", received[0].ChildNodes.OfType<XamlBody>().Single().Content);
        }
    }
}
