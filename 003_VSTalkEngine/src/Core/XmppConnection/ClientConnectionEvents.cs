using System;
using agsXMPP;
using VSTalk.Engine.Core.Notifications;
using VSTalk.Logger;

namespace VSTalk.Engine.Core.XmppConnection
{
    public partial class ClientConnection
    {
        private static XmlHandler _onReadHandler;
        private static XmlHandler _onWriteHadnler;
        public event EventHandler OnStopListen;

        private static void OnReadXML(object sender, string xml)
        {
            string msg = string.Format("RECV: {0}", xml);
            _log.Info(msg);
        }

        private static void OnWriteXML(object sender, string xml)
        {
            string msg = string.Format("SEND: {0}", xml);
            _log.Info(msg);
        }
    }
}
