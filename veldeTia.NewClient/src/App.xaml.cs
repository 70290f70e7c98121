using veldeTia.NewClient.Devices.BarcodeReader;
using Microsoft.Maui.ApplicationModel;

namespace veldeTia.NewClient;

public partial class App : Application
{
    /// <summary>
    /// Raised once MainActivity has chosen a reader. BarcodeReader stays null until then.
    /// </summary>
    public static event EventHandler ScannerSet;
    public static event EventHandler SettingsChanged;
    
    public static IBarcodeReader BarcodeReader { get; set; }
    public static string ClientVersion => AppInfo.Current.VersionString;

    private MainPage mainPage;

    public App()
    {
        InitializeComponent();

        mainPage = new MainPage();
        // The NavigationPage wrapper lets MainPage push the settings and camera pages.
        MainPage = new NavigationPage(mainPage); // Set the main page to the NavigationPage
    }

    protected override void OnStart()
    {
        // Handle when your app starts
    }

    protected override void OnSleep()
    {
        // Handle when your app sleeps
    }

    protected override void OnResume()
    {
        // Handle when your app resumes
    }

    /// <summary>
    /// This goes back in the web view's history, not the navigation stack.
    /// </summary>
    public void Back() => mainPage.Back();

    internal static void RaiseSettingsChanged() => SettingsChanged?.Invoke(null, EventArgs.Empty);
    internal static void RaiseScannerSet() => ScannerSet?.Invoke(null, EventArgs.Empty);
}
