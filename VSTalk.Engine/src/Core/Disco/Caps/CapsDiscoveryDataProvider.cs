/*
 * Adapts CapsInfo objects to the string-based CapsDiscoveryDA, passing node, hash and version as
 * separate arguments. Construction registers its own CapsDiscoveryDA with the IDatabaseManager
 * from AppServices, so that service must be available when an instance is created.
 */
using System;
using System.Collections.Generic;
using VSTalk.Engine.Core.Data;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public class CapsDiscoveryDataProvider : ICapsDiscoveryDataAccess
    {
        private readonly ICapsDiscoveryDA _discoveryDA = new CapsDiscoveryDA();

        public CapsDiscoveryDataProvider()
        {
            Init();
        }

        private void Init()
        {
            DatabaseManager.RegisterDA(_discoveryDA);
        }

        /// <summary>
        /// Looked up in AppServices on each access; nothing is cached.
        /// </summary>
        private static IDatabaseManager DatabaseManager
        {
            get
            {
                return AppServices.Get<IDatabaseManager>();
            }
        }

        #region ICapsDiscoveryDataAccess implemented
        public bool HasCaps( CapsInfo info)
        {
            return _discoveryDA.HasCaps(info.Node, info.Hash, info.Version);
        }

        public void RecordFeatures(CapsInfo info, IList<string> features)
        {
            // Argument order is node, hash, version, which the data class itself reorders for its
            // SQL.
            _discoveryDA.RecordFeatures(info.Node, info.Hash, info.Version, features);
        }

        public bool HasFeature(CapsInfo capsInfo, string uri)
        {
            return _discoveryDA.HasFeature(capsInfo.Node, capsInfo.Hash, capsInfo.Version, uri);
        }
        #endregion
    }
}
