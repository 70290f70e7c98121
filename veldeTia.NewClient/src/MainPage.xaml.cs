/*
 * Hosts a web view whose address comes from the stored server and identity preferences, opening
 * settings when no server is stored. Settings changes reload the address, and a failed navigation
 * is retried once after a second. Barcode reads with a settings prefix open the settings page, and
 * all others are passed to the page's JavaScript.
 */
using Microsoft.Maui.Networking;
using veldeTia.NewClient.Devices.BarcodeReader;

namespace veldeTia.NewClient;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
        
        AboutLabel.Text = $"veldeTia Logistics | {App.ClientVersion}";

        App.SettingsChanged += delegate(object? _, EventArgs _)
        {
            Reload();
        };

        App.ScannerSet += delegate(object? _, EventArgs _)
        {
            SetupScanner();
        };

        // Covers a reader that was assigned before this page was built; ScannerSet covers one
        // assigned later.
        SetupScanner();
        
        Reload();
        
        WebView.InputTransparent = false;
        WebView.IsEnabled = true;
        WebView.Focus();

        WebView.Navigating += delegate(object? _, WebNavigatingEventArgs e)
        {
            var current = Connectivity.NetworkAccess;

            // Navigation is cancelled only when neither local nor internet access is reported.
            if (!current.HasFlag(NetworkAccess.Local) && !current.HasFlag(NetworkAccess.Internet))
            {
                e.Cancel = true;
            }
        };
        
        WebView.Navigated += WebView_Navigated;
    }

    private void SetupScanner()
    {
        if (App.BarcodeReader == null)
        {
            return;
        }
        
        App.BarcodeReader.BarcodeRead += BarcodeReader_BarcodeRead;
        // ScannerSet is raised off the UI thread.
        Dispatcher.Dispatch(() => ScanButton.IsVisible = App.BarcodeReader.ShowScanButton);
    }

    private bool waitingToRefresh = false;
    
    private async void WebView_Navigated(object? sender, WebNavigatedEventArgs e)
    {
        // The flag keeps at most one delayed reload pending, however many failures arrive
        // meanwhile.
        if (e.Result != WebNavigationResult.Success && !waitingToRefresh) {
            waitingToRefresh = true;
            await Task.Delay(TimeSpan.FromSeconds(1))
                .ContinueWith(_ => Dispatcher.Dispatch(() =>
                {
                    WebView.Reload();
                    waitingToRefresh = false;
                }));
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        NavigationPage.SetHasNavigationBar(this, false); // Hide the native navigation bar
    }

    private void Reload()
    {
        if (Preferences.Default.ContainsKey("Server"))
        {
            string server = Preferences.Default.Get<string>("Server", null);
            if (!server.Contains("://"))
            {
                server = "https://" + server;
            }

            string identity = Preferences.Default.Get<string>("Identity", null);
            if (!string.IsNullOrWhiteSpace(identity))
            {
                if (!server.EndsWith("/"))
                {
                    server += "/";
                }

                server += identity;
            }

            WebView.Source = server;
        }
        else
        {
            OpenSettings();
        }
    }

    private void BarcodeReader_BarcodeRead(object sender, BarcodeReadEventArgs e)
    {
        // Codes with this prefix go to the settings view model; none is opened if settings is
        // already the top page.
        if (e.Data.StartsWith("]Q1sd2nc:"))
        {
            if (Navigation.NavigationStack.Last() is SettingsPage)
            {
                return;
            }
            
            Dispatcher.DispatchAsync(() => OpenSettings(vm =>
            {
                vm.BarcodeReaderOnBarcodeRead(this, e);
            }));
        }
        else
        {
            Dispatcher.Dispatch(async () =>
            {
                // JSON serialization turns the scanned data into a quoted, escaped JavaScript
                // string literal.
                await WebView.EvaluateJavaScriptAsync(
                    "interopFunctions.barcodeScanned(" + System.Text.Json.JsonSerializer.Serialize(e.Data) + ");");
            });
        }
    }

    private async Task OpenSettings(Action<SettingsViewModel> viewModelSetupAction)
    {
        SettingsViewModel viewModel = new();
        // The action may be null, as in the parameterless overload, leaving the view model as
        // constructed.
        viewModelSetupAction?.Invoke(viewModel);
        await Navigation.PushAsync(new SettingsPage(viewModel));
    }

    private async Task OpenSettings()
    {
        await OpenSettings(null);
    }

    public async void SettingsButton_OnInvoked(object sender, EventArgs e)
    {
        await OpenSettings();
    }

    private async void ScanButton_OnClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CameraScanPage());
    }

    public void Back()
    {
        WebView.GoBack();
    }
}
