/*
 * Starts the app: at launch it passes the process's command-line arguments to the shared AppState,
 * then creates and activates the main window, which ApplyTheme forwards theme changes to.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace MergeMate
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned in OnLaunched; until then it is null despite the null! initializer.
        /// </summary>
        public static Window MainWindow { get; private set; } = null!;
        public static Models.AppState AppState { get; } = new();

        public App()
        {
            InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // Parse command-line arguments
            AppState.ParseLaunchArguments(Environment.GetCommandLineArgs());

            MainWindow = new MainWindow();
            MainWindow.Activate();
        }

        public static void ApplyTheme(ElementTheme theme)
        {
            // The type pattern also skips the call before OnLaunched has run, while MainWindow is
            // still null.
            if (MainWindow is MainWindow mw)
                mw.ApplyTheme(theme);
        }
    }
}
