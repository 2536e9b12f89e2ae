/*
 * Builds the list of resource dictionaries used to style the extension's UI. The list holds
 * MahApps.Metro colours, fonts, controls, the blue accent and the animated tab control, plus the
 * extension's button style. A dark or light base theme is chosen from the active theme and comes
 * last. Every call builds new dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace VSTalk.Engine.Core.EnvironmentManagers.UI
{
    public class ResourceStore : IResourceStore
    {
        /// <summary>
        /// Resolved from AppServices on every access, so the theme in effect at call time decides
        /// the base dictionary.
        /// </summary>
        private static IWindowManager WindowManager
        {
            get { return AppServices.Get<IWindowManager>(); }
        }

        private static IThemeManager ThemeManager
        {
            get { return WindowManager.ThemeManager; }
        }

        public IList<ResourceDictionary> GetActualResources()
        {
            var resources = new List<ResourceDictionary>();
            List<string> paths =
                new List<string>()
                {
                    "pack://application:,,,/MahApps.Metro;component/Styles/Colours.xaml",
                    "pack://application:,,,/MahApps.Metro;component/Styles/Fonts.xaml",
                    "pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml",
                    "pack://application:,,,/MahApps.Metro;component/Styles/Accents/Blue.xaml",
                    "pack://application:,,,/MahApps.Metro;component/Styles/Controls.AnimatedTabControl.xaml",
                    "pack://application:,,,/VSTalk.Extension;component/Styles/ButtonStyle.xaml",
                    
                };
            // Any theme other than Dark gets the light base.
            if (ThemeManager.ActiveTheme == ThemeMode.Dark)
            {
                paths.Add("pack://application:,,,/MahApps.Metro;component/Styles/Accents/BaseDark.xaml");
            }
            else
            {
                paths.Add("pack://application:,,,/MahApps.Metro;component/Styles/Accents/BaseLight.xaml");
            }
            foreach (var path in paths)
            {

                // Setting Source loads the XAML at that pack URI immediately, so an assembly or
                // path that cannot be found throws here.
                var resource = new ResourceDictionary() {Source = new Uri(path)};
                resources.Add(resource);
            }
            return resources;
        }
}
}
