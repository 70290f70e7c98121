/*
 * Boots the app through Phone with fake Honeywell readers named in readers, or with none, and
 * checks which BarcodeReader App picks and how scans reach the page. Honeywell scans are fed in
 * with the static HoneywellReader.Scan, and camera detections with CameraBarcodeReaderView.Detect.
 * Results are read from Phone.Screen, where web view scripts and pages print console lines.
 * HoneywellReader.Opened is used to check how readers are set up, and that they are released on
 * Dispose.
 */
using veldeTia.NewClient.Devices.BarcodeReader;
using veldeTia.NewClient.Platforms.Android.Devices.BarcodeReader;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using HoneywellReader = Honeywell.AIDC.CrossPlatform.BarcodeReader;

namespace veldeTia.NewClient.Tests;

public class ScannerTests
{
    [Fact]
    public void HoneywellReaderScansIntoThePageWhileResumed()
    {
        using var server = new WebServer();
        var phone = new Phone(server.Url, "user4", readers: "imager");
        var reader = Assert.IsType<HoneywellBarcodeReader>(App.BarcodeReader);
        Assert.Equal(ScannerState.WaitingForTrigger, reader.State);
        var device = Assert.Single(HoneywellReader.Opened);
        // The opened reader must be set to send AIM symbology prefixes and UPC-E check digits.
        Assert.Equal("AIM", device.Settings[device.SettingKeys.DataProcessorSymbologyPrefix]);
        Assert.Equal(true, device.Settings[device.SettingKeys.UpcECheckDigitTransmitEnabled]);
        // With a hardware reader the camera scan button stays hidden.
        Assert.False(phone.MainPage.FindByName<Button>("ScanButton").IsVisible);
        Assert.Contains($"{typeof(HoneywellBarcodeReader)}\nWaitingForTrigger", new SettingsViewModel().ReaderDebug.ReplaceLineEndings("\n"));

        HoneywellReader.Scan("]E05901234123457");
        phone.Shows("webview: script interopFunctions.barcodeScanned(\"]E05901234123457\");");
        HoneywellReader.Scan("a\"b\\c");
        phone.Shows(@"webview: script interopFunctions.barcodeScanned(""a\u0022b\\c"");");
        // A scan made while paused must never reach the page; after resume only the later scan
        // shows, and "paused" must be absent from the whole screen.
        phone.Activity.PerformPause();
        HoneywellReader.Scan("]E0paused");
        phone.Activity.PerformResume();
        HoneywellReader.Scan("]E0resumed");
        phone.Shows("]E0resumed");
        Assert.DoesNotContain("paused", phone.Screen);

        phone.Dispose();
        Assert.Empty(HoneywellReader.Opened);
    }

    [Fact]
    public void AReaderInUseElsewhereIsLeftOutAndTheOpenedOnesScan()
    {
        // Holding "imager" open here makes it busy, so a phone offered only "imager" falls back to
        // the camera; offered "scanner,imager", it opens the free one and its scans reach the
        // page.
        using var elsewhere = new HoneywellReader("imager", null);
        elsewhere.OpenAsync().Wait();
        using (new Phone("http://host.example", "user8", readers: "imager"))
        {
            Assert.IsType<CameraBarcodeReader>(App.BarcodeReader);
        }
        using var phone = new Phone("http://host.example", "user8", readers: "scanner,imager");
        Assert.Equal(ScannerState.WaitingForTrigger, Assert.IsType<HoneywellBarcodeReader>(App.BarcodeReader).State);
        HoneywellReader.Scan("]E0opened");
        phone.Shows("interopFunctions.barcodeScanned(\"]E0opened\");");
    }

    [Fact]
    public void SettingsCodeOpensSettingsFilledInOnce()
    {
        using var server = new WebServer();
        using var phone = new Phone(server.Url, "user5", readers: "imager");
        // A code of the form sd2nc:server|identity opens SettingsPage filled in but not saved, so
        // the stored Server is still the WebServer's address.
        HoneywellReader.Scan("]Q1sd2nc:host.example|user7");
        Phone.WaitUntil(() => phone.Navigation.CurrentPage is SettingsPage);
        var model = (SettingsViewModel)phone.Navigation.CurrentPage.BindingContext;
        Phone.WaitUntil(() => model.Identity == "user7");
        Assert.Equal("host.example", model.Server);
        Assert.Equal(server.Url, Preferences.Default.Get<string>("Server", null));

        // A second code without an identity changes only Server and keeps user7; a stack count of
        // 2 shows the settings page was not pushed again.
        HoneywellReader.Scan("]Q1sd2nc:other.example");
        Phone.WaitUntil(() => model.Server == "other.example");
        Assert.Equal("user7", model.Identity);
        Assert.Equal(2, phone.Navigation.Navigation.NavigationStack.Count);
    }

    [Fact]
    public void WithNoReaderTheCameraPageWritesDetectedCodes()
    {
        var phone = new Phone("http://host.example", "user6");
        Assert.IsType<CameraBarcodeReader>(App.BarcodeReader);
        var scan = phone.MainPage.FindByName<Button>("ScanButton");
        Assert.True(phone.UI(() => scan.IsVisible));
        // The tap must leave the main thread free: the push finishes there.
        var tapped = false;
        phone.MainPage.Dispatcher.Dispatch(() => { scan.SendClicked(); tapped = true; });
        Phone.WaitUntil(() => tapped);
        var camera = phone.Navigation.CurrentPage.FindByName<CameraBarcodeReaderView>("cameraBarcodeReaderView");
        // The camera page must look for every one-dimensional format and report several codes at
        // once.
        Assert.Equal(BarcodeFormats.OneDimensional, camera.Options.Formats);
        Assert.True(camera.Options.Multiple);
        CameraBarcodeReaderView.Detect("5901234123457");
        // The page prints each detection as "Barcodes: formats -> value".
        phone.Shows($"Barcodes: {BarcodeFormats.OneDimensional} -> 5901234123457");
        phone.Dispose();
    }
}
