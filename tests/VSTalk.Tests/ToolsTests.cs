/*
 * Checks the model's change notifications, serialization defaults, collection and
 * change-subscription helpers, the event aggregator, the dispatcher wrapper and logger setup,
 * mostly without the server. The class is in the "engine" collection so that TestHost has made the
 * dispatcher that the Wrap test posts to. Each test builds its own objects and records what it
 * sees in a list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using log4net;
using VSTalk.Logger;
using VSTalk.Model;
using VSTalk.Tools;
using VSTalk.Tools.Extension;
using Xunit;

namespace VSTalk.Tests
{
    [Collection("engine")]
    public class ToolsTests
    {
        [Fact]
        public void ClientSetterNotifiesWithTheClientAndThePropertyName()
        {
            var client = new Client();
            var seen = new List<object>();
            // Sender and property name go in as a flat pair, so one change gives exactly two
            // entries.
            client.PropertyChanged += (sender, e) => seen.AddRange(new[] {sender, e.PropertyName});
            client.Login = "alice";
            Assert.Equal(new object[] {client, "Login"}, seen);
        }

        [Fact]
        public void ClientReadWithoutContactsOrRoomsHasEmptyLists()
        {
            // The XML has no Contacts or Rooms elements. DataContractSerializer does not run
            // constructors, so the test shows the lists are non-null anyway.
            const string xml = "<Client xmlns='http://schemas.datacontract.org/2004/07/VSTalk.Model'><Login>alice</Login></Client>";
            var client = (Client) new DataContractSerializer(typeof (Client)).ReadObject(XmlReader.Create(new StringReader(xml)));
            Assert.Equal("alice", client.Login);
            Assert.Empty(client.Contacts);
            Assert.Empty(client.Rooms);
        }

        [Fact]
        public void HandleCollectionChangesReportsTheItemsThereThenAddsAndRemoves()
        {
            var items = new ObservableCollection<int> {1};
            var seen = new List<string>();
            // Item 1 is already there when the subscription starts and is reported as "+1" at
            // once.
            var unit = items.HandleCollectionChanges(i => seen.Add("+" + i), i => seen.Add("-" + i));
            items.Add(2);
            items.Remove(1);
            unit.Unsubscribe();
            // This addition comes after Unsubscribe and so must not show up.
            items.Add(3);
            Assert.Equal(new[] {"+1", "+2", "-1"}, seen);
        }

        [Fact]
        public void SubscribeToChangeWithAConditionCallsOnlyWhenItHolds()
        {
            var client = new Client();
            var seen = new List<string>();
            // The condition sees the new value, so "skip" is filtered out. The Server change is a
            // different property and calls nothing.
            client.SubscribeToChange(() => client.Login, c => c.Login != "skip", c => seen.Add(c.Login));
            client.Login = "skip";
            client.Server = "other";
            client.Login = "alice";
            Assert.Equal(new[] {"alice"}, seen);
        }

        [Fact]
        public void EventAggregatorHandsAnEventToTheSubscribersOfItsTypeOnly()
        {
            var bus = new EventAggregator();
            var strings = new List<string>();
            var numbers = new List<int>();
            bus.GetEvent<string>().Subscribe(strings.Add);
            bus.GetEvent<int>().Subscribe(numbers.Add);
            // Each type gets its own event from GetEvent, so "text" reaches only the string
            // subscriber and 7 only the int one.
            bus.Publish("text");
            bus.Publish(7);
            Assert.Equal(new[] {"text"}, strings);
            Assert.Equal(new[] {7}, numbers);
        }

        [Fact]
        public void WrapRunsTheActionOnTheDispatchersThread()
        {
            Thread ran = null;
            var done = new ManualResetEventSlim();
            DispatcherHelper.Wrap<int, int>(TestHost.Dispatcher, (a, b) =>
                {
                    ran = Thread.CurrentThread;
                    done.Set();
                }).Exec(1, 2);
            // The test waits on the event rather than assuming Exec blocks until the action has
            // run.
            Assert.True(done.Wait(5000));
            Assert.Same(TestHost.Dispatcher.Thread, ran);
        }

        [Fact]
        public void LoggerFactoryConfiguresLog4NetFromTheFileBesideTheAssembly()
        {
            LoggerFactory.Create<ToolsTests>().Info("configured");
            // Create should have set up log4net, which shows as an appender named "LogFile" in the
            // repository of LoggerFactory's assembly.
            Assert.Contains("LogFile", LogManager.GetRepository(typeof (LoggerFactory).Assembly).GetAppenders().Select(a => a.Name));
        }
    }
}
