/*
 * A custom XMPP element with tag "xaml" in its own namespace. Content is stored as the text of a
 * child element named "content", not as an XML attribute.
 */
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.Base;
namespace VSTalk.Engine.Core.ExtElement
{
    public class XamlBody : Element
    {
        public const string TAG = "xaml";
        public const string NAMESPACE = "http://vstalk.codeplex.com/xaml";
        private const string CONTENT_ATTR = "content";
        
        public XamlBody()
        {
            // Setting the tag and namespace here makes every new instance match the registration
            // in ExtElementFactory.
            TagName = TAG;
            Namespace = NAMESPACE;
        }

        public string Content
        {
            get { return GetTag(CONTENT_ATTR); }
            set { SetTag(CONTENT_ATTR, value); }
        }
    }
}
