/*
 * Sends service-discovery info queries over XMPP for capability sets and raises FeaturesReceived
 * with the feature URIs from each reply. RequestFeatures adds the caps to a pending set and maps a
 * fresh request id to them; OnIq matches replies by that id, clears both entries, and for a reply
 * without error and with a query extracts the feature vars. StartListen must run first, on the
 * thread whose dispatcher should handle replies, because it creates the wrapped IQ handler and the
 * client-removal subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.disco;
using log4net;
using VSTalk.Engine.Core.Context;
using VSTalk.Engine.Core.XmppConnection;
using VSTalk.Logger;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public partial class CapsDiscoveryNetAccess : ICapsDiscoveryNetAccess, IListener
    {
        static readonly ILog _log = LoggerFactory.Create(typeof(CapsDiscoveryNetAccess));

        /// <summary>
        /// While equal caps are in here, further requests for them are dropped, even if they come
        /// from a different contact or account.
        /// </summary>
        private readonly HashSet<CapsInfo> _pendingRequests = new HashSet<CapsInfo>();
        private readonly IDictionary<Model.Client, XmppClientConnection> _clientConnections = new Dictionary<Model.Client, XmppClientConnection>();
        /// <summary>
        /// An entry leaves only when a result or error reply with its id arrives.
        /// </summary>
        private readonly IDictionary<string, CapsInfo> _requestIdToCapsInfo = new Dictionary<string, CapsInfo>();
        private ISubscription _clientSub;
        private IActionWrapper<object, IQ> _onIq;


        #region ICapsDiscoveryNetAccess implemented

        public void StartListen()
        {
            _clientSub = ModelContext.Clients.HandleRemoveChanges( ClientRemoved);
            // Dispatcher.CurrentDispatcher is the dispatcher of the thread calling StartListen,
            // and the wrapper is bound to it.
            _onIq = DispatcherHelper.Wrap<object, IQ>(Dispatcher.CurrentDispatcher, OnIq);
        }

        private static IModelContext ModelContext
        {
            get
            {
                return AppServices.Get<IModelContext>();
            }
        }

        private static IConnectionManager ConnectionManager
        {
            get
            {
                return AppServices.Get<IConnectionManager>();
            }
        }
        #endregion

        public void RequestFeatures(CapsSource source, CapsInfo info)
        {
            if(_pendingRequests.Contains(info))
            {
                return;
            }
            _pendingRequests.Add(info);
            XmppClientConnection connection = GetConnection(source.Client);
            // The "N" format gives 32 hex digits without hyphens, used as the IQ id that OnIq
            // matches against.
            string requestId = Guid.NewGuid().ToString("N");
            _requestIdToCapsInfo.Add(requestId, info);
            var discoInfo = new DiscoInfoIq(IqType.get);
            discoInfo.Id = requestId;
            discoInfo.From = connection.MyJID;
            discoInfo.To = new Jid(source.EntityJid);
            // With Node "n" and Version "v" the query node becomes "n#v"; if any of the three
            // values is null, no node is set and the query goes to the entity itself.
            if(info.Hash != null && info.Node != null && info.Version != null)
            {
                discoInfo.Query.Node = string.Format("{0}#{1}", info.Node, info.Version);
            }
            connection.Send(discoInfo);
        }

        private void OnIq(object sender, IQ iq)
        {
            // Ids not issued here, and any type other than result or error, are ignored; such an id
            // stays registered.
            if(!_requestIdToCapsInfo.ContainsKey(iq.Id) || (iq.Type != IqType.result && iq.Type != IqType.error))
            {
                return;
            }
            var capsInfo = _requestIdToCapsInfo[iq.Id];
            // The pending entry is cleared before the content is checked, so the caps can be asked
            // for again after an error or empty reply.
            _pendingRequests.Remove(capsInfo);
            _requestIdToCapsInfo.Remove(iq.Id);

            // An error or an empty reply raises no event, so nothing is stored and a later
            // presence with the same caps can request them again.
            if(iq.Error != null || iq.Query == null)
            {
                return;
            }
            // Only DiscoFeature children count; other query children are skipped.
            var features = iq.Query.ChildNodes.OfType<DiscoFeature>().Select(node => node.Var).ToList();
            OnFeaturesReceived(capsInfo, features);
        }

        public event Action<CapsInfo, IList<string>> FeaturesReceived;

        protected virtual void OnFeaturesReceived(CapsInfo info, IList<string> features)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            Action<CapsInfo, IList<string>> handler = FeaturesReceived;
            if (handler != null) handler(info, features);
        }
    }

}
