// Stand-in for WPF's PresentationFramework, which Mono does not have: a dynamic assembly of that
// name with an empty System.Windows.ResourceDictionary, so that the engine's ResourceStore can be
// created when the tests start the engine. No view or window is ever made in the tests.
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace VSTalk.Tests
{
    public static class WpfStandIn
    {
        private static Assembly _presentationFramework;

        public static void Install()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    if (new AssemblyName(args.Name).Name != "PresentationFramework") return null;
                    if (_presentationFramework != null) return _presentationFramework;
                    var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                    assembly.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.ResourceDictionary", TypeAttributes.Public).CreateType();
                    return _presentationFramework = assembly;
                };
        }
    }
}
