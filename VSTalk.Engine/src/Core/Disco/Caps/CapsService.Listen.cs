/*
 * Subscribes the service to presences and to features received from the network, through wrappers
 * built with the starting thread's dispatcher, and starts both sources; StopListen undoes this in
 * reverse order.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using agsXMPP.protocol.client;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public partial class CapsService
    {
        /// <summary>
        /// Presences and received features are handled on the thread that starts the service.
        /// </summary>
        public void StartListen()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            _onPresence = DispatcherHelper.Wrap<Client, Presence>(dispatcher, OnPresence);
            _onFeature = DispatcherHelper.Wrap<CapsInfo, IList<string>>(dispatcher, OnFeatures);
            // Handlers are attached before the sources start. The wrappers stay in fields so
            // StopListen removes the same Exec delegates; StopListen before StartListen would find
            // them null.
            _presenceListener.PresenceReceived += _onPresence.Exec;
            _discoveryNetAccess.FeaturesReceived += _onFeature.Exec;
            _presenceListener.StartListen();
            _discoveryNetAccess.StartListen();
        }

        public void StopListen()
        {
            _discoveryNetAccess.StopListen();
            _presenceListener.StopListen();
            _discoveryNetAccess.FeaturesReceived -= _onFeature.Exec;
            _presenceListener.PresenceReceived -= _onPresence.Exec;
        }
    }
}
