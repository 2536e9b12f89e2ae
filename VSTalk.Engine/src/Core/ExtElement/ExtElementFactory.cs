/*
 * The static constructor registers XamlBody with agsXMPP's element factory, so parsed elements
 * with that tag and namespace become XamlBody instances.
 */
using agsXMPP.Factory;

namespace VSTalk.Engine.Core.ExtElement
{
    public class ExtElementFactory : IExtElementFactory
    {
        static ExtElementFactory()
        {
            ElementFactory.AddElementType(XamlBody.TAG, XamlBody.NAMESPACE, typeof(XamlBody));
            
        }
    }
}
