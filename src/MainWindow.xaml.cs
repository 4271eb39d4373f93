/*
 * Hosts the app's only window. It sizes the window, draws a custom title bar, applies the saved
 * theme, and swaps pages in ContentFrame to move between the onboarding, welcome, diff, merge and
 * settings screens. Launch state from App.AppState picks the first page: git tool mode hides the
 * mode switcher and loads files straight into DiffVM or MergeVM. Otherwise onboarding shows until
 * its setting is stored as true. Each navigation passes this window as the page parameter, and
 * _currentMode decides which welcome page opens. The two view models live for the window's
 * lifetime and are reset only when the user switches mode.
 */
using System.Reflection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using MergeMate.Models;
using MergeMate.Services;
using MergeMate.Views;

namespace MergeMate;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Decides which welcome page the welcome navigations open. Starts as Diff and is overwritten
    /// from the launch arguments in git tool mode.
    /// </summary>
    private AppMode _currentMode = AppMode.Diff;

    // ViewModels persist across view switches so navigation does not lose state.
    internal readonly ViewModels.DiffViewModel  DiffVM  = new();
    internal readonly ViewModels.MergeViewModel MergeVM = new();

    public MainWindow()
    {
        InitializeComponent();
        AppWindow.Resize(new Windows.Graphics.SizeInt32(1100, 700));

        // Window icon (title bar + taskbar).
        AppWindow.SetIcon("Assets/AppIcon.ico");

        // With content extended into the title bar, SetTitleBar makes TitleBarGrid the drag
        // region. The caption buttons stay system-drawn, which is why their colors are set
        // separately in UpdateCaptionButtonColors.
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarGrid);

        // The width reserved for the caption buttons can change with the presenter and with the
        // window size, so the spacer is recomputed on both events.
        AppWindow.Changed += (_, args) =>
        {
            if (args.DidPresenterChange)
                UpdateTitleBarRightInset();
        };
        SizeChanged += (_, _) => UpdateTitleBarRightInset();

        // Runs after InitializeComponent because ApplyTheme needs Content to already be the loaded
        // root element.
        ApplySavedTheme();

        // Git tool mode is checked before onboarding, so a first run launched by git still opens
        // the diff or merge directly.
        if (App.AppState.IsGitToolMode)
            ApplyLaunchArguments();
        else if (IsFirstRun())
            ContentFrame.Navigate(typeof(OnboardingPage), this, new SuppressNavigationTransitionInfo());
        else
            NavigateToCurrentWelcome();
    }

    private void UpdateTitleBarRightInset()
    {
        // RightInset is in physical pixels while XAML widths are in effective pixels. For example,
        // a 138 px inset at scale 1.5 gives a spacer 92 wide. Before Content has a XamlRoot, the
        // scale falls back to 1.0.
        var rs = Content?.XamlRoot?.RasterizationScale ?? 1.0;
        TitleBarRightInset.Width = AppWindow.TitleBar.RightInset / rs;
    }

    // Title-bar caption-button glyph color for the given theme.
    // White in Dark mode, black in Light; in System mode it follows the OS theme.
    internal void UpdateCaptionButtonColors(ElementTheme theme)
    {
        // Default means follow the system, and only in that case is the OS background color
        // consulted.
        bool dark = theme == ElementTheme.Dark || (theme == ElementTheme.Default && IsSystemDark());
        var tb = AppWindow.TitleBar;
        // Transparent button backgrounds let the custom title bar content show through behind the
        // caption buttons.
        tb.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
        tb.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
        if (dark)
        {
            tb.ButtonForegroundColor = Microsoft.UI.Colors.White;
            tb.ButtonHoverForegroundColor = Microsoft.UI.Colors.White;
            tb.ButtonPressedForegroundColor = Microsoft.UI.Colors.White;
            tb.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(255, 110, 110, 110);
            // Hover and pressed backgrounds are translucent white on dark and translucent black on
            // light, with pressed more opaque than hover.
            tb.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(51, 255, 255, 255);
            tb.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(85, 255, 255, 255);
        }
        else
        {
            tb.ButtonForegroundColor = Microsoft.UI.Colors.Black;
            tb.ButtonHoverForegroundColor = Microsoft.UI.Colors.Black;
            tb.ButtonPressedForegroundColor = Microsoft.UI.Colors.Black;
            tb.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(255, 140, 140, 140);
            tb.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(34, 0, 0, 0);
            tb.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(68, 0, 0, 0);
        }
    }

    /// <summary>True when the OS is using its dark theme.</summary>
    private static bool IsSystemDark()
    {
        var c = new Windows.UI.ViewManagement.UISettings()
            .GetColorValue(Windows.UI.ViewManagement.UIColorType.Background);
        // Only the red channel of the OS background is tested: R=0 counts as dark, while R=128 and
        // above, such as 255, counts as light.
        return c.R < 128;
    }

    private void ApplyLaunchArguments()
    {
        var state = App.AppState;
        if (!state.IsGitToolMode) return;

        // Hides mode switching so the user stays on the files that git supplied.
        ModeSwitcher.Visibility = Visibility.Collapsed;

        switch (state.Mode)
        {
            case LaunchMode.GitDiff:
                _currentMode      = AppMode.Diff;
                // Missing paths become empty strings rather than null before the load command
                // starts.
                DiffVM.LeftPath   = state.DiffLocalPath  ?? string.Empty;
                DiffVM.RightPath  = state.DiffRemotePath ?? string.Empty;
                // The load is started without being awaited, so navigation to DiffPage happens
                // while it may still be running.
                DiffVM.LoadDiffCommand.ExecuteAsync(null);
                ContentFrame.Navigate(typeof(DiffPage), this, new SuppressNavigationTransitionInfo());
                break;

            case LaunchMode.GitMerge:
                _currentMode        = AppMode.Merge;
                MergeVM.FilePath    = state.MergeMergedPath ?? string.Empty;
                MergeVM.ExitAfterSave = true;
                MergeVM.LoadFileCommand.ExecuteAsync(null);
                ContentFrame.Navigate(typeof(MergePage), this, new SuppressNavigationTransitionInfo());
                break;
        }
    }

    public void NavigateToCurrentWelcome()
    {
        // In git tool mode there is no welcome page to return to, so this does nothing and the
        // diff or merge page stays.
        if (App.AppState.IsGitToolMode) return;
        if (_currentMode == AppMode.Diff)
            ContentFrame.Navigate(typeof(WelcomePage), this, new SuppressNavigationTransitionInfo());
        else
            ContentFrame.Navigate(typeof(MergeWelcomePage), this, new SuppressNavigationTransitionInfo());
    }

    public void NavigateToDiff() => ContentFrame.Navigate(typeof(DiffPage), this, new SuppressNavigationTransitionInfo());
    public void NavigateToMerge() => ContentFrame.Navigate(typeof(MergePage), this, new SuppressNavigationTransitionInfo());
    /// <summary>
    /// Unlike NavigateToCurrentWelcome, this has no git tool mode check.
    /// </summary>
    public void NavigateToWelcome()
    {
        if (_currentMode == AppMode.Diff)
            ContentFrame.Navigate(typeof(WelcomePage), this, new SuppressNavigationTransitionInfo());
        else
            ContentFrame.Navigate(typeof(MergeWelcomePage), this, new SuppressNavigationTransitionInfo());
    }

    /// <summary>
    /// A missing setting reads as false, so a fresh install counts as a first run until the
    /// onboarding key is stored as true.
    /// </summary>
    private static bool IsFirstRun() => !UserSettings.GetBool(UserSettings.KeyOnboarding, false);

    private void ApplySavedTheme()
    {
        // "Light" and "Dark" map directly. "System" or any unrecognised value falls through to
        // Default, which follows the OS.
        var saved = UserSettings.GetString(UserSettings.KeyAppTheme, "System");
        ApplyTheme(saved switch
        {
            "Light" => ElementTheme.Light,
            "Dark"  => ElementTheme.Dark,
            _       => ElementTheme.Default,
        });
    }

    internal void ApplyTheme(ElementTheme theme)
    {
        // If Content is not a FrameworkElement, the theme request is skipped but the caption
        // colors are still updated.
        if (Content is FrameworkElement fe) fe.RequestedTheme = theme;
        // Caption buttons are drawn by the system title bar and do not follow RequestedTheme,
        // hence the separate update.
        UpdateCaptionButtonColors(theme);
    }

    private void OnModeChecked(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton rb) return;
        // A tag of "Merge" selects Merge; any other tag, including a missing one, selects Diff.
        var newMode = rb.Tag?.ToString() == "Merge" ? AppMode.Merge : AppMode.Diff;
        // Rechecking the active mode exits here, so the view models keep their loaded state.
        if (newMode == _currentMode) return;
        _currentMode = newMode;
        // Both view models are cleared on a real mode change, so content loaded in the previous
        // mode does not reappear.
        DiffVM.Reset();
        MergeVM.Reset();
        NavigateToCurrentWelcome();
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
        => ContentFrame.Navigate(typeof(SettingsPage), this, new SuppressNavigationTransitionInfo());

    public void NavigateBackFromSettings()
    {
        // Returns to the page that opened settings. With no back history, it falls back to the
        // welcome page for the current mode.
        if (ContentFrame.CanGoBack) ContentFrame.GoBack(new SuppressNavigationTransitionInfo());
        else NavigateToCurrentWelcome();
    }

    private async void About_Click(object sender, RoutedEventArgs e)
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        string versionText = version is not null
            ? $"Version {version.Major}.{version.Minor}.{version.Build}"
            : "Version 1.0";

        var theme = Microsoft.UI.Xaml.Application.Current.Resources;
        var stack = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center };
        stack.Children.Add(new Image
        {
            Width = 72, Height = 72,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = new BitmapImage(new Uri("ms-appx:///Assets/AppIcon.png")),
        });
        stack.Children.Add(new TextBlock
        {
            Text = versionText, FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)theme["GutterTextBrush"],
        });
        stack.Children.Add(new TextBlock
        {
            Text = "Fast, friendly diff and merge tool.", FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)theme["GutterTextBrush"],
        });
        // The hyperlink's content is a horizontal stack of two text blocks, so the label and the
        // link text can use different brushes.
        var link = new HyperlinkButton
        {
            NavigateUri = new Uri("https://studio.example"),
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(0), FontSize = 12,
        };
        var linkStack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        linkStack.Children.Add(new TextBlock
            { Text = "A project by", Foreground = (Microsoft.UI.Xaml.Media.Brush)theme["GutterTextBrush"] });
        linkStack.Children.Add(new TextBlock
            { Text = "studio.example", Foreground = (Microsoft.UI.Xaml.Media.Brush)theme["ResolveButtonBrush"] });
        link.Content = linkStack;
        stack.Children.Add(link);
        // The year is read from the local clock each time the dialog opens.
        stack.Children.Add(new TextBlock
        {
            Text = $"© {DateTime.Now.Year} studio.example", FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)theme["GutterTextBrush"],
        });

        // Setting XamlRoot ties the dialog to this window's content tree so it knows where to
        // appear.
        var dlg = new ContentDialog
        {
            Title = "MergeMate",
            Content = stack,
            CloseButtonText = "Close",
            XamlRoot = Content.XamlRoot,
        };
        await dlg.ShowAsync();
    }
}
