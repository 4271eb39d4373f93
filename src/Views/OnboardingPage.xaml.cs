/*
 * Shows onboarding until Get Started is clicked. The click stores the onboarding flag as true and
 * asks the main window, received as the navigation parameter, to show the current welcome page.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MergeMate.Services;

namespace MergeMate.Views;

public sealed partial class OnboardingPage : Page
{
    private MainWindow? _mainWindow;

    public OnboardingPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        _mainWindow = e.Parameter as MainWindow;
    }

    private void GetStarted_Click(object sender, RoutedEventArgs e)
    {
        UserSettings.Set(UserSettings.KeyOnboarding, true);
        _mainWindow?.NavigateToCurrentWelcome();
    }
}
