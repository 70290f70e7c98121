/*
 * Boots the app through Phone, or as a separate example.dll process, and checks the first page and
 * the web app address built from the saved Server and Identity. They also check how loads,
 * failures and retries show up on screen. Web view results appear as "webview: address result"
 * lines. The tests wait for those lines, because loading goes on after the Phone constructor
 * returns.
 */
using System.Diagnostics;

namespace veldeTia.NewClient.Tests;

public class StartTests
{
    [Fact]
    public void FirstStartOpensSettingsUnderTheVersionLabel()
    {
        // With no saved server the app opens SettingsPage on top of MainPage, whose label shows
        // the assembly version.
        using var phone = new Phone();
        Assert.IsType<SettingsPage>(phone.Navigation.CurrentPage);
        Assert.Equal($"veldeTia Logistics | {typeof(App).Assembly.GetName().Version}",
            phone.MainPage.FindByName<Label>("AboutLabel").Text);
    }

    [Fact]
    public void SavedSettingsLoadTheWebAppNowAndAtTheNextStart()
    {
        using var server = new WebServer();
        string dataDir;
        using (var phone = new Phone())
        {
            dataDir = phone.DataDir;
            var settings = (SettingsPage)phone.Navigation.CurrentPage;
            var save = settings.FindByName<Button>("SaveButton");
            // The editors are taken in visual tree order: the first holds the server, the second
            // the identity.
            var editors = ((IVisualTreeElement)settings).GetVisualTreeDescendants().OfType<Editor>().ToArray();
            // Save is disabled before any edit, enabled once both fields change, and disabled
            // again after saving.
            Assert.False(save.IsEnabled);
            phone.UI(() =>
            {
                editors[0].Text = server.Url;
                editors[1].Text = "user1";
            });
            Assert.True(save.IsEnabled);
            phone.UI(save.SendClicked);
            var qrCode = settings.FindByName<ZXing.Net.Maui.Controls.BarcodeGeneratorView>("QrCodeImage");
            // The QR code carries sd2nc:server|identity, the same form ScannerTests scans to fill
            // in settings.
            Assert.Equal($"sd2nc:{server.Url}|user1", qrCode.Value);
            Assert.Equal(ZXing.Net.Maui.BarcodeFormat.QrCode, qrCode.Format);
            Assert.Equal(server.Url, Preferences.Default.Get<string>("Server", null));
            Assert.False(save.IsEnabled);
            phone.Shows($"webview: {server.Url}/user1 Success");
        }
        // Reusing the data folder imitates a restart: saved preferences lead straight to MainPage
        // and the web app.
        using var next = new Phone(dataDir: dataDir);
        Assert.IsType<MainPage>(next.Navigation.CurrentPage);
        next.Shows($"webview: {server.Url}/user1 Success");
    }

    [Theory]
    [InlineData("host.example", "user2", "https://host.example/user2")]
    [InlineData("http://host.example/", "user2", "http://host.example/user2")]
    [InlineData("http://host.example", "", "http://host.example")]
    public void WebAppAddressIsBuiltFromServerAndIdentity(string server, string identity, string address)
    {
        using var phone = new Phone(server, identity);
        Assert.Equal(address, ((UrlWebViewSource)phone.MainPage.FindByName<WebView>("WebView").Source).Url);
    }

    [Fact]
    public void WithNoNetworkUpNavigationIsCancelled()
    {
        using var server = new WebServer();
        var dataDir = Directory.CreateTempSubdirectory().FullName;
        new Microsoft.Maui.FilePreferences(Path.Combine(dataDir, "preferences.json")).Set("Server", server.Url);
        // unshare -n starts example.dll in a new network namespace with no interfaces up, so the
        // app must cancel navigation.
        var start = new ProcessStartInfo("unshare", ["-n", "dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll")])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["ANDROID_APP_DATA"] = dataDir;
        using var example = Process.Start(start);
        example.StandardInput.Close();
        // ReadToEnd returns only once the process closes its standard output.
        Assert.Contains($"webview: {server.Url} Cancel", example.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void FailedLoadIsRetriedUntilTheServerAnswers()
    {
        // Nothing listens on this port yet, so the first load fails; once a server binds the same
        // port, a retry succeeds.
        var port = WebServer.FreePort();
        using var phone = new Phone($"http://127.0.0.1:{port}", "user3");
        phone.Shows($"webview: http://127.0.0.1:{port}/user3 Failure");
        using var server = new WebServer(port);
        phone.Shows($"webview: http://127.0.0.1:{port}/user3 Success");
    }

    [Fact]
    public void BackGoesBackInTheWebViewHistory()
    {
        using var server = new WebServer();
        using var phone = new Phone(server.Url, "first");
        phone.Shows($"webview: {server.Url}/first Success");
        // Saving a new identity loads the second address; Back steps the web view back, so the
        // first address's Success line appears twice, giving three parts after Split.
        phone.UI(() => new SettingsViewModel { Identity = "second" }.SaveCommand.Execute(null));
        phone.Shows($"webview: {server.Url}/second Success");
        phone.UI(((App)Application.Current).Back);
        Phone.WaitUntil(() => phone.Screen.Split($"webview: {server.Url}/first Success").Length == 3);
    }
}
