/*
 * Tracks which capability set each contact resource currently advertises, per account, and answers
 * whether a resource supports a feature URI. Presence from other entities passes through
 * OnPresence to ProcessPresence, which updates _presentCaps and asks the network layer for
 * features when the store does not yet know that caps set. The features that come back reach
 * OnFeatures, which records them in the store. HasFeature finds the resource's current caps in
 * _presentCaps and then queries the store, so it returns false until a presence with caps has
 * arrived and its features have been recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.caps;
using agsXMPP.protocol.iq.disco;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Engine.Core.XmppConnection.PresenceListener;
using VSTalk.Model;
using VSTalk.Tools;
using System.Windows.Threading;
using Client = VSTalk.Model.Client;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public partial class CapsService : ICapsService, IListener
    {
        private IPresenceListener _presenceListener;
        private ICapsDiscoveryDataAccess _discoveryDataAccess;
        private ICapsDiscoveryNetAccess _discoveryNetAccess;
        private IActionWrapper<Client, Presence> _onPresence;
        private IActionWrapper<CapsInfo, IList<string>> _onFeature;

        /// <summary>
        /// One entry per account and full resource JID, replaced when new caps arrive and removed
        /// when a presence carries none.
        /// </summary>
        private IDictionary<CapsSource, CapsInfo> _presentCaps = new Dictionary<CapsSource, CapsInfo>();

        public CapsService()
        {
            _presenceListener = new MultiClientPresenceListener();
            _discoveryDataAccess = CreateDiscoDataAccess();
            _discoveryNetAccess = CreateDiscoNetAccess();
        }

        private ICapsDiscoveryDataAccess CreateDiscoDataAccess()
        {
            return new CapsDiscoveryDataProvider();
        }

        private ICapsDiscoveryNetAccess CreateDiscoNetAccess()
        {
            return new CapsDiscoveryNetAccess();
        }

        #region ICapsService implemented

        public void OnPresence(Client client, Presence presence)
        {
            IClientContext clientContext = SessionModel.GetClientContext(client);
            // Presence from the account's own JID is skipped; the JIDs are compared without regard
            // to case.
            if (clientContext.Jid.Equals(presence.From, new System.Collections.CaseInsensitiveComparer()))
                return;

            // The JID is kept as it came, so that it matches the key HasFeature builds for the same
            // resource and the request goes to the real resource.
            string from = presence.From.ToString();
            var capsKey = new CapsSource(client, from);
            ProcessPresence(capsKey, presence);
        }

        private static ISessionModel SessionModel
        {
            get
            {
                return AppServices.Get<ISessionModel>();
            }
        }

        private void ProcessPresence(CapsSource capsKey, Presence presence)
        {
            var capsElement = presence.Capabilities;
            // With no caps element the resource's entry is dropped, so HasFeature returns false
            // for it from then on.
            if(capsElement == null)
            {
                _presentCaps.Remove(capsKey);
                return;
            }
            var capsInfo = new CapsInfo {Version = capsElement.Version, Hash = capsElement.Hash, Node = capsElement.Node};
            if(_presentCaps.ContainsKey(capsKey))
            {
                var preparedCaps = _presentCaps[capsKey];
                // == compares by value, so a repeated presence with the same caps causes neither a
                // store query nor a network request.
                if(preparedCaps == capsInfo)
                {
                    return;
                }
            }

            _presentCaps[capsKey] = capsInfo;

            // Only caps sets the store does not have go to the network; the net layer also drops a
            // request while an equal one is pending.
            if(!_discoveryDataAccess.HasCaps(capsInfo))
            {
                _discoveryNetAccess.RequestFeatures(capsKey, capsInfo);
            }

        }

        private void OnFeatures(CapsInfo capsInfo, IList<string> features)
        {
            // Duplicates are harmless here, since the store's inserts skip rows that already
            // exist.
            _discoveryDataAccess.RecordFeatures(capsInfo, features);
        }

        public bool HasFeature(IInterlocutorResource interlocutorResource, string uri)
        {
            Client client = ModelContext.GetClientByContact(interlocutorResource.Interlocutor);
            // Built the same way as in OnPresence, so the keys match.
            string from = interlocutorResource.Jid.ToString();
            var capsKey = new CapsSource(client, from);
            CapsInfo capsInfo;
            // Without caps for this resource the answer is false, and the store is not queried.
            if(!_presentCaps.TryGetValue(capsKey, out capsInfo))
            {
                return false;
            }
            return _discoveryDataAccess.HasFeature(capsInfo ,uri);
        }

        private static IModelContext ModelContext
        {
            get
            {
                return AppServices.Get<IModelContext>();
            }
        }
        #endregion
    }
}
