using System;
using System.IO;
using System.Windows;
using VSTalk.Engine;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.EnvironmentManagers.UI;
using VSTalk.Engine.Core.EnvironmentManagers.UI.Builders;
using VSTalk.Engine.Core.Event.Events;
using VSTalk.Model;
using VSTalk.Tools.Extension;

namespace VSTalk.Extension
{
    /// <summary>
    /// Does the host's part, as the tool window package would: starts the engine on the UI thread,
    /// shows the main and chat controls, then adds the account given on the command line
    /// (login@server/resource password), and ends the engine, saving the accounts, when it closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            Bootstrapper.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VSTalk"));
            Show("VSTalk", new MainControlBuilder());
            Show("VSTalk chat", new ChatControlBuilder());
            if (args.Length == 2) AddAccount(new agsXMPP.Jid(args[0]), args[1]);
            app.Exit += (sender, e) => AppServices.Dispose();
            app.Run();
        }

        private static void AddAccount(agsXMPP.Jid jid, string password)
        {
            var client = new Client {Id = Guid.NewGuid(), Login = jid.User, Server = jid.Server, Resource = jid.Resource ?? "VSTalk", Password = password};
            AppServices.Get<IModelContext>().Clients.Add(client);
            AppServices.Get<IEventAggregator>().Publish(new ClientAddedEvent {ClientId = client.Id});
        }

        private static void Show(string title, IControlBuilder builder)
        {
            var window = new Window {Title = title, Width = 360, Height = 480, Content = builder.Create()};
            foreach (var resources in AppServices.Get<IResourceStore>().GetActualResources())
            {
                window.Resources.MergedDictionaries.Add(resources);
            }
            window.Show();
        }
    }
}
