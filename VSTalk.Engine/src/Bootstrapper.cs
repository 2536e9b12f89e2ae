/*
 * Builds the engine's services and registers each with AppServices, then starts the listeners and
 * announces startup on the event bus. The order of registration matters. The event bus and the
 * model come before the connection manager, the session model and the caps service, whose code
 * resolves them through AppServices. Listening starts only after every service is registered, and
 * the final AppInitializedEvent tells subscribers that every service can be resolved.
 */
using System.IO;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.Data;
using VSTalk.Engine.Core.Disco.Caps;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Engine.Core.EnvironmentManagers.UI;
using VSTalk.Engine.Core.Event;
using VSTalk.Engine.Core.Event.Events;
using VSTalk.Engine.Core.ExtElement;
using VSTalk.Engine.Core.Feed;
using VSTalk.Engine.Core.Notifications;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Tools.Extension;

namespace VSTalk.Engine
{
    /// <summary>
    /// The engine's start. The host calls it once, on its UI thread, with the folder that keeps the
    /// accounts and the database; AppServices.Dispose ends the app and saves the accounts.
    /// </summary>
    public static class Bootstrapper
    {
        public static void Start(string dataFolder)
        {
            // Does nothing when the folder already exists; it must exist before the database file
            // is opened and before the accounts file is written on dispose.
            Directory.CreateDirectory(dataFolder);
            var eventBus = new EventAggregator();
            AppServices.Set<IEventAggregator>(eventBus);
            AppServices.Set<IExtElementFactory>(new ExtElementFactory());
            AppServices.Set<INotificationQueue>(new NotificationQueue());
            AppServices.Set<IMessageProvider>(new DirectMessageProvider());
            // The constructor runs the schema migrations at once, so a failing migration stops
            // startup here.
            AppServices.Set<IDatabaseManager>(new DatabaseManager(Path.Combine(dataFolder, "vstalk.db")));
            var model = new ModelContext(Path.Combine(dataFolder, "account.xml"));
            AppServices.Set<IModelContext>(model);
            var connections = new ConnectionManager();
            AppServices.Set<IConnectionManager>(connections);
            AppServices.Set<ISessionModel>(new SessionModelFactory().Create(model));
            AppServices.Set<IEventFlow>(new EventFlowFactory().Create());
            var caps = new CapsService();
            AppServices.Set<ICapsService>(caps);
            AppServices.Set<IWindowManager>(new WindowManager());
            AppServices.Set<IResourceStore>(new ResourceStore());
            connections.StartListen();
            caps.StartListen();
            eventBus.Publish(new AppInitializedEvent());
        }
    }
}
