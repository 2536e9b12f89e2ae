/*
 * Contracts for building controls, supplying resource dictionaries and reading the active theme,
 * with a window manager that owns one theme manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VSTalk.Engine.Core.EnvironmentManagers.UI
{
    public interface IControlBuilder
    {
        Type ControlType { get; }
        Type ContextType { get; }
        UserControl Create();
    }

    public interface IResourceStore
    {
        IList<ResourceDictionary> GetActualResources();
    }

    public interface IWindowManager
    {
        IThemeManager ThemeManager { get; }
    }

    public interface IThemeManager
    {
        ThemeMode ActiveTheme { get; }
    }

    public enum ThemeMode
    {
        Light,
        Dark
    }

    public class WindowManager : IWindowManager
    {
        public WindowManager()
        {
            // Created once, so every reader of ThemeManager shares the same instance.
            ThemeManager = new ThemeManager();
        }

        public IThemeManager ThemeManager { get; private set; }
    }

    public class ThemeManager : IThemeManager
    {
        /// <summary>
        /// Defaults to Light, the enum's first value, until something sets it.
        /// </summary>
        public ThemeMode ActiveTheme { get; set; }
    }
}
