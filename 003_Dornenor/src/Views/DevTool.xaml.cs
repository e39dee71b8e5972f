using Dornenor.Views.Controls;

using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppLifecycle;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Windows.Storage;

namespace Dornenor.Views;

/// <summary>
/// Additional developer tools and configuration options that are useful for general debugging.
/// </summary>
public sealed partial class DevTool : Window
{
    const int IDI_APPLICATION = 32512;
    const int IMAGE_ICON = 1;

    public DevTool()
    {
        InitializeComponent();

        SetWindowSize();
        SetIcon();
    }

    void SetWindowSize()
    {
        AppWindow.GetFromWindowId(
            Win32Interop.GetWindowIdFromWindow(
                WinRT.Interop.WindowNative.GetWindowHandle(this)
            )
        ).Resize(
            new(400, 800)
        );
    }

    void SetIcon()
    {
        // Without title bar customization, the window keeps its default icon.
        if (!AppWindowTitleBar.IsCustomizationSupported())
        {
            return;
        }

        var icon = Utils.NativeMethods.LoadImage(
            Utils.NativeMethods.GetModuleHandle(Path.GetFileName(Environment.ProcessPath)),
            IDI_APPLICATION,
            IMAGE_ICON,
            16,
            16,
            0
        );

        AppWindow.SetIcon(Win32Interop.GetIconIdFromIcon(icon));
    }
}

/// <summary>
/// An end user control for the dev tool.
/// </summary>
public sealed partial class DevToolContent : UserControl
{
    AppConfig[] AppConfigs { get; }

    public DevToolContent()
    {
        InitializeComponent();

        // Keys with a null or empty default are never shown, so their stored overrides can't be
        // edited or cleared here.
        AppConfigs = Config.AppConfiguration.OverrideableConfigs
                .Select(key => new AppConfig(key))
                // Don't show the config if we have no default
                .Where(config => !string.IsNullOrEmpty(config.Original))
                .ToArray();
    }

    /// <summary>
    /// A config rendered on the dev tool form.
    /// </summary>
    sealed class AppConfig
    {
        /// <summary>
        /// The key as it is in the configuration AppConfiguration.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The original value as specified.
        /// </summary>
        public string? Original { get; }

        /// <summary>
        /// The new override value.
        /// </summary>
        public string? Override { get; private set; }

        /// <summary>
        /// The value this config is using.
        /// </summary>
        public string? Value => (Override ?? Original);

        /// <summary>
        /// False if the form contents currently match the original configuration.
        /// </summary>
        public bool Changed { get; private set; }

        /// <summary>
        /// The text box rendered in the form.
        /// </summary>
        public TextBox Element { get; }

        public AppConfig(string key)
        {
            Key = key;
            Original = Config.AppConfiguration.GetAsStringWithoutOverride(key);

            if (ApplicationData.Current.LocalSettings.Values.TryGetValue(Key, out var value))
            {
                // A stored value that is not a string counts as no override.
                Override = value as string;
            }

            // A stored override equal to the default is dropped and marked changed, so the next
            // Apply removes it from local settings.
            if (Original == Override)
            {
                // Forget a matching override
                Changed = true;
                Override = null;
            }

            Element = new TextBox
            {
                Name = Key,
                Header = Key,
                Text = Value,
                Margin = new(0, 6, 0, 6)
            };
        }

        /// <summary>
        /// Restore the default configuration for this config in the dev tool.
        /// </summary>
        public void Reset()
        {
            var initial = Value;

            Override = null;
            // Compares effective values, so resetting a field that already uses its default leaves
            // it unchanged.
            Changed = (Value != initial);
            Element.Text = Value;
        }

        /// <summary>
        /// Apply the configuration changes to the app configuration.
        /// </summary>
        public void Apply()
        {
            // This must run first so edits typed into the text box are what gets stored.
            Update();

            if (!Changed)
            {
                // Nothing to apply
                return;
            }

            if (Override == null)
            {
                // Remove Override
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey(Key))
                {
                    ApplicationData.Current.LocalSettings.Values.Remove(Key);
                }
                return;
            }

            // Apply Override
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey(Key))
            {
                ApplicationData.Current.LocalSettings.Values[Key] = Override;
            }
            else
            {
                // Add would throw if the key already existed, which is why this branch is
                // separate.
                ApplicationData.Current.LocalSettings.Values.Add(Key, Override);
            }
        }

        void Update()
        {
            var value = Element.Text;
            // While Override is null the text can't match it, so an unedited default still reaches
            // Apply, which then only removes any stored key.
            if (Override == value)
            {
                // Nothing to update
                return;
            }

            Override = value;
            Changed = true;

            if (Original == Override)
            {
                // Forget a matching override
                Override = null;
            }
        }
    }

    void RenderForm(object sender, RoutedEventArgs e)
    {
        // Insert the configurations into the form
        Debug.Assert(AppConfigs.Length > 0);
        foreach (var config in AppConfigs)
        {
            // Insert just before the "Modify" section, which has two children
            var index = Form.Children.Count - 2;
            Form.Children.Insert(index, config.Element);
        }
    }

    void Submit(object sender, RoutedEventArgs e)
    {
        foreach (var config in AppConfigs)
        {
            config.Apply();
        }
        // Overrides are only written to local settings; the restart is what applies them.
        AppInstance.Restart(string.Empty);
    }

    void Reset(object sender, RoutedEventArgs e)
    {
        foreach (var config in AppConfigs)
        {
            config.Reset();
        }
    }
}
