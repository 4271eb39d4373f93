/*
 * Backs a settings page that reads stored preferences into its controls on navigation and writes
 * each change straight back through UserSettings. Theme changes are also applied at once, while
 * the diff font size is only stored. Git integration state comes from GitSetupService.CheckStatus,
 * and RefreshGitStatus maps it onto button text, icon and badge visibility. Setup and removal run
 * asynchronously, then refresh that state on success or show the exception message on failure.
 */
using System;
using MergeMate.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace MergeMate.Views;

public sealed partial class SettingsPage : Page
{
    /// <summary>
    /// Set from the navigation parameter, and null when that parameter is not a MainWindow, in
    /// which case the back button does nothing.
    /// </summary>
    private MainWindow? _mainWindow;

    public SettingsPage() => InitializeComponent();

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        _mainWindow = e.Parameter as MainWindow;
        LoadSettings();
    }

    /// <summary>
    /// Any stored theme tag other than "Light" or "Dark" checks the System option, matching the
    /// fallback used in OnThemeChanged.
    /// </summary>
    private void LoadSettings()
    {
        // Theme
        var tag = UserSettings.GetString(UserSettings.KeyAppTheme, "System");
        (tag switch
        {
            "Light" => ThemeLight,
            "Dark"  => ThemeDark,
            _       => ThemeSystem,
        }).IsChecked = true;

        // Falls back to 13 when no font size has been stored.
        FontSizeBox.Value = UserSettings.GetInt(UserSettings.KeyDiffFont, 13);

        ConfigPreviewText.Text = GitSetupService.ConfigPreview;

        RefreshGitStatus();
    }

    private void RefreshGitStatus()
    {
        var status = GitSetupService.CheckStatus();

        // Any status other than Installed or Outdated, including NotInstalled, offers the
        // first-time setup label.
        SetupButtonLabel.Text = status switch
        {
            GitIntegrationStatus.Installed => "Reinstall",
            GitIntegrationStatus.Outdated  => "Update CLI Helper",
            _                              => "Set Up Git Integration",
        };

        SetupButtonIcon.Glyph = status switch
        {
            GitIntegrationStatus.Installed => "\uE895", // Sync
            GitIntegrationStatus.Outdated  => "\uE895",
            _                              => "\uE73E", // Checkmark
        };

        UpToDateBadge.Visibility  = status == GitIntegrationStatus.Installed ? Visibility.Visible : Visibility.Collapsed;
        OutdatedBadge.Visibility  = status == GitIntegrationStatus.Outdated  ? Visibility.Visible : Visibility.Collapsed;
        // The remove controls show for both Installed and Outdated, so an outdated helper can
        // still be removed.
        RemoveSection.Visibility  = status != GitIntegrationStatus.NotInstalled ? Visibility.Visible : Visibility.Collapsed;
    }

    // --- Events ---

    private void BackButton_Click(object sender, RoutedEventArgs e)
        => _mainWindow?.NavigateBackFromSettings();

    private void OnThemeChanged(object sender, SelectionChangedEventArgs e)
    {
        // Events that only deselect add no items and are ignored, as is any selected item that is
        // not a RadioButton.
        if (e.AddedItems.Count == 0 || e.AddedItems[0] is not RadioButton rb) return;
        // A RadioButton with no Tag is treated as System.
        var tag = rb.Tag?.ToString() ?? "System";
        UserSettings.Set(UserSettings.KeyAppTheme, tag);
        App.ApplyTheme(tag switch
        {
            "Light" => ElementTheme.Light,
            "Dark"  => ElementTheme.Dark,
            _       => ElementTheme.Default,
        });
    }

    private void OnFontSizeChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // NumberBox reports NaN when its text is cleared, and that value is not stored.
        if (double.IsNaN(args.NewValue)) return;
        // Clamps to 9–24 and then truncates, so 30 is stored as 24 and 12.8 as 12.
        int size = (int)Math.Clamp(args.NewValue, 9, 24);
        UserSettings.Set(UserSettings.KeyDiffFont, size);
    }

    /// <summary>
    /// The button stays disabled until the finally block, so a second setup cannot start while one
    /// is running.
    /// </summary>
    private async void SetupButton_Click(object sender, RoutedEventArgs e)
    {
        SetupButton.IsEnabled = false;
        SetupSpinner.IsActive = true;
        SetupSpinner.Visibility = Visibility.Visible;
        SetupErrorLabel.Visibility = Visibility.Collapsed;
        AppliedBanner.Visibility = Visibility.Collapsed;
        try
        {
            await GitSetupService.SetupAsync();
            // The banner and status refresh happen only after SetupAsync completes without
            // throwing.
            AppliedBanner.Visibility = Visibility.Visible;
            RefreshGitStatus();
        }
        catch (Exception ex)
        {
            SetupErrorLabel.Text = ex.Message;
            SetupErrorLabel.Visibility = Visibility.Visible;
        }
        finally
        {
            SetupSpinner.IsActive = false;
            SetupSpinner.Visibility = Visibility.Collapsed;
            SetupButton.IsEnabled = true;
        }
    }

    private async void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        var confirm = new ContentDialog
        {
            Title = "Remove Git Integration?",
            Content = "This will delete the CLI helper and unset git's diff.tool and " +
                      "merge.tool — but only if they are currently set to MergeMate. " +
                      "Your other git settings will not be changed.",
            PrimaryButtonText = "Remove",
            CloseButtonText = "Cancel",
            XamlRoot = XamlRoot,
            DefaultButton = ContentDialogButton.Close,
        };

        // Any result other than Remove, such as Cancel, returns before the spinner or the service
        // call.
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;

        RemoveButton.IsEnabled = false;
        RemoveSpinner.IsActive = true;
        RemoveSpinner.Visibility = Visibility.Visible;
        RemoveErrorLabel.Visibility = Visibility.Collapsed;

        try
        {
            await GitSetupService.RemoveAsync();
            // On failure the status is not refreshed, so the page keeps showing the state from
            // before the attempt.
            RefreshGitStatus();
        }
        catch (Exception ex)
        {
            RemoveErrorLabel.Text = ex.Message;
            RemoveErrorLabel.Visibility = Visibility.Visible;
        }
        finally
        {
            RemoveSpinner.IsActive = false;
            RemoveSpinner.Visibility = Visibility.Collapsed;
            RemoveButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Only stores false under the onboarding key and changes nothing on this page.
    /// </summary>
    private void ResetOnboarding_Click(object sender, RoutedEventArgs e)
        => UserSettings.Set(UserSettings.KeyOnboarding, false);
}
