namespace QuateVio;

/// <summary>
/// The main application class for the QuateVio app.
/// Handles resource loading.
/// Automatically loads XAML styles and sets up shell-based navigation structure.
/// </summary>
public partial class App : Application
{
    public App()
    {
        // Must run before AppShell is created, so the merged colour and style resources exist for
        // its lookups.
        InitializeComponent();
        
        // Create and set the app's main page as an AppShell
        // Provides navigation structure and consistent layout across the app
        MainPage = new AppShell();
    }
}
