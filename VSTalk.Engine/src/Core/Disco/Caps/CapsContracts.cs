/*
 * Contracts for entity capabilities. The service takes presences and answers whether a contact's
 * resource supports a feature URI. A store records features for each capability identity, and a
 * network side requests features and reports them through FeaturesReceived.
 */
using System;
using System.Collections.Generic;
using agsXMPP.protocol.client;
using VSTalk.Engine.Core.Data;
using VSTalk.Engine.Core.EntitySession;
using VSTalk.Model;
using VSTalk.Tools;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public interface ICapsService
    {
        void OnPresence(Client client, Presence presence);
        bool HasFeature(IInterlocutorResource interlocutorResource, string uri);
    }

    public interface ICapsDiscoveryDataAccess
    {
        bool HasCaps(CapsInfo info);
        void RecordFeatures(CapsInfo info, IList<string> features);
        bool HasFeature(CapsInfo capsInfo, string uri);
    }

    /// <summary>
    /// Extends IDataAccess, so it can be registered with IDatabaseManager.RegisterDA and receive
    /// the SQLite connection.
    /// </summary>
    public interface ICapsDiscoveryDA : IDataAccess
    {
        bool HasCaps(string node, string hash, string version);
        void RecordFeatures(string node, string hash, string version, IList<string> features);
        bool HasFeature(string node, string hash, string version, string uri);
    }

    public interface ICapsDiscoveryNetAccess : IListener
    {
        void RequestFeatures(CapsSource source, CapsInfo info);
        event Action<CapsInfo, IList<string>> FeaturesReceived;
    }
}
