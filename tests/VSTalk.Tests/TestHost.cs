/*
 * Runs a local XMPP server and the VSTalk engine once for every test class in the "engine"
 * collection, and gives those tests static helpers. The constructor writes a server config into a
 * fresh temp folder, starts the server, waits until its port answers, and then boots the engine on
 * a background thread that becomes the only dispatcher. Ui, WaitFor and the account helpers all go
 * through that static dispatcher, so the constructor must have finished before any of them is
 * called. Accounts are numbered by a shared counter, and each one is registered on the server
 * before the engine sees it. Dispose stops the server and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using agsXMPP;
using VSTalk.Engine;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Engine.Core.Event.Events;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Model;
using VSTalk.Tools.Extension;
using Xunit;
using Presence = agsXMPP.protocol.client.Presence;
using PresenceType = agsXMPP.protocol.client.PresenceType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSTalk.Tests
{
    /// <summary>
    /// Every class marked [Collection("engine")] shares one TestHost instance. Together with the
    /// assembly attribute that turns off parallel runs, this means only one server and one engine
    /// exist per run.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<TestHost>
    {
    }

    /// <summary>
    /// Starts prosody on 127.0.0.1:5222 and the engine on a dispatcher thread of its own, once for
    /// all engine tests; each test makes accounts of its own.
    /// </summary>
    public class TestHost : IDisposable
    {
        /// <summary>
        /// A new GUID per run keeps server data and engine files apart from earlier runs. The field
        /// is static so that the static NewAccount can reach the config through Config.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "vstalk-tests-" + Guid.NewGuid().ToString("N"));
        private static string Config { get { return Path.Combine(Folder, "prosody.cfg.lua"); } }
        /// <summary>
        /// This is set by the engine thread before the constructor stops waiting, so every static
        /// helper can read it afterwards.
        /// </summary>
        private static Dispatcher _dispatcher;
        /// <summary>
        /// Only Interlocked touches this counter, so logins run user1, user2, … without repeats
        /// inside one run.
        /// </summary>
        private static int _accounts;
        private readonly Process _prosody;

        public TestHost()
        {
            WpfStandIn.Install();
            Directory.CreateDirectory(Path.Combine(Folder, "data"));
            // The server listens on loopback port 5222 only, with TLS off and plain authentication
            // allowed, so the engine can log in without certificates. Braces are doubled because
            // string.Format would otherwise read them as placeholders, and {0} is the run folder.
            File.WriteAllText(Config, string.Format(@"run_as_root = true
data_path = ""{0}/data""
pidfile = ""{0}/prosody.pid""
log = {{ error = ""{0}/prosody.log"" }}
interfaces = {{ ""127.0.0.1"" }}
c2s_ports = {{ 5222 }}
modules_enabled = {{ ""roster"", ""saslauth"", ""disco"", ""ping"", ""presence"" }}
modules_disabled = {{ ""s2s"", ""tls"" }}
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = ""internal_plain""
VirtualHost ""localhost""
Component ""conference.localhost"" ""muc""
    muc_room_locking = false
", Folder));
            // The -F flag keeps the server in the foreground, so this Process is the server itself
            // and Kill in Dispose stops it.
            _prosody = Process.Start(new ProcessStartInfo("prosody", "--config " + Config + " -F") {UseShellExecute = false});
            // This polls off the dispatcher (onUi false) because _dispatcher is still null at this
            // point. It retries until a TCP connect succeeds, for up to 15 s.
            WaitFor(() => { try { new TcpClient("127.0.0.1", 5222).Close(); return true; } catch (SocketException) { return false; } }, false);
            Exception error = null;
            var started = new ManualResetEventSlim();
            // Dispatcher.CurrentDispatcher creates the dispatcher for this new thread. The engine
            // starts there so that everything it creates belongs to that thread.
            new Thread(() =>
                {
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    try { Bootstrapper.Start(Path.Combine(Folder, "engine")); }
                    catch (Exception ex) { error = ex; }
                    // The event is set before Dispatcher.Run, which never returns, so the
                    // constructor can go on once startup is over, whether it succeeded or not.
                    started.Set();
                    Dispatcher.Run();
                }) {IsBackground = true}.Start();
            started.Wait();
            // A startup failure is rethrown on the test thread, so it fails the fixture instead of
            // being lost on the background thread.
            if (error != null) throw error;
        }

        /// <summary>
        /// The engine's dispatcher, the only one in the process.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public void Dispose()
        {
            _prosody.Kill();
            // Waiting for exit before the delete lets the server let go of its files in the
            // folder.
            _prosody.WaitForExit();
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Runs func on the dispatcher thread and returns its result. If the caller is already on
        /// that thread, func runs directly, because queuing it and then waiting would block the
        /// thread on itself. Otherwise it queues the call, waits up to 20 s, and rethrows any
        /// exception wrapped with the original as its inner exception.
        /// </summary>
        public static T Ui<T>(Func<T> func)
        {
            if (_dispatcher.CheckAccess()) return func();
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ex; }
                    done.Set();
                }));
            Assert.True(done.Wait(20000), "the dispatcher did not answer");
            if (error != null) throw new Exception("On the dispatcher thread", error);
            return result;
        }

        public static void Ui(Action action)
        {
            // The dummy result 0 lets the action reuse the generic overload.
            Ui(() => { action(); return 0; });
        }

        /// <summary>
        /// Polls the condition, on the dispatcher thread unless told otherwise, for up to 15 s.
        /// </summary>
        public static void WaitFor(Func<bool> condition, bool onUi = true)
        {
            var watch = Stopwatch.StartNew();
            // The time limit is checked only after a failed poll, with a 50 ms sleep between
            // polls, so a condition that holds at once returns without sleeping.
            while (!(onUi ? Ui(condition) : condition()))
            {
                Assert.True(watch.ElapsedMilliseconds < 15000, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        public static T Get<T>()
        {
            // This resolves the service from the engine's locator on the calling thread, so
            // callers that touch engine state wrap it in Ui.
            return AppServices.Get<T>();
        }

        /// <summary>
        /// Registers a new user on the server and adds it to the model as an account, with its context
        /// made before it connects, as the contact tree does; when asked, it is connected the way an
        /// account editor does it, through ClientAddedEvent.
        /// </summary>
        public static Client NewAccount(bool connect = false, string password = "secret")
        {
            string login = "user" + Interlocked.Increment(ref _accounts);
            // The call waits for the registration tool to exit, so the user exists on the server
            // before the engine tries to log in.
            Process.Start(new ProcessStartInfo("prosodyctl", string.Format("--config {0} register {1} localhost secret", Config, login)) {UseShellExecute = false}).WaitForExit();
            var client = new Client {Id = Guid.NewGuid(), Login = login, Server = "localhost", Resource = "Test", Password = password};
            Ui(() => Get<IModelContext>().Clients.Add(client));
            Ui(() => Context(client));
            if (connect)
            {
                // The account connects only if asked. It then waits until its context reports
                // Connected.
                Ui(() => Get<IEventAggregator>().Publish(new ClientAddedEvent {ClientId = client.Id}));
                WaitFor(() => Context(client).State == ClientState.Connected);
            }
            return client;
        }

        public static IClientContext Context(Client client)
        {
            // The helpers here call this only from code that already runs on the dispatcher
            // thread, such as inside Ui or a WaitFor condition.
            return Get<ISessionModel>().GetClientContext(client);
        }

        public static XmppClientConnection Connection(Client client)
        {
            // This returns the account's connection, creating it if there is none yet, and runs on
            // the dispatcher.
            return Ui(() => Get<IConnectionManager>().GetOrCreateConnection(client).Connection);
        }

        public static Interlocutor Contact(Client client, Client other)
        {
            // This returns a's contact whose User equals b's login, or null if there is none.
            return Ui(() => client.Contacts.FirstOrDefault(c => c.User == other.Login));
        }

        /// <summary>
        /// Both accounts ask for each other's presence; each grants the other's request.
        /// </summary>
        public static void Befriend(Client a, Client b)
        {
            // The subscribe requests go to bare JIDs (no resource), so they are addressed to the
            // user rather than one session.
            Connection(a).Send(new Presence {Type = PresenceType.subscribe, To = new Jid(b.Login, b.Server, null)});
            Connection(b).Send(new Presence {Type = PresenceType.subscribe, To = new Jid(a.Login, a.Server, null)});
            // Both rosters are read on the dispatcher. The wait ends only when each side shows the
            // other as subscribed.
            WaitFor(() => a.Contacts.Any(c => c.User == b.Login && c.Subscribed) && b.Contacts.Any(c => c.User == a.Login && c.Subscribed));
        }
    }
}
