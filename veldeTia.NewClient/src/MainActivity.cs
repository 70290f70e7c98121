/*
 * Runs as the launcher activity and starts barcode reader setup on a background task, preferring
 * the Honeywell reader over the camera reader. Reader enable, disable and dispose follow the
 * activity's pause, resume and destroy. It also answers a file chooser request (code 13) by
 * passing the chosen or captured image URIs to a stored web view callback, then clears that
 * callback.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using veldeTia.NewClient.Platforms.Android.Devices.BarcodeReader;

namespace veldeTia.NewClient;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
public class MainActivity : MauiAppCompatActivity
{
    public static string CameraImagePath { get; set; }
    public static Android.Webkit.IValueCallback ImagePathCallBack { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Started without awaiting so OnCreate does not block, which is why ScannerSet reaches
        // listeners off the UI thread.
        _ = Task.Run(InitScanner);
    }

    /// <summary>
    /// The Honeywell reader is preferred. An exception during init, or no reader opened (Disconnected),
    /// falls back to the camera reader, and ScannerSet is raised in every case.
    /// </summary>
    private async Task InitScanner()
    {
        try
        {
            HoneywellBarcodeReader hwReader = new HoneywellBarcodeReader(this.ApplicationContext);
            await hwReader.Init();

            // A Disconnected state means no reader opened, so App.BarcodeReader stays unset and
            // the camera fallback below applies.
            if (hwReader.State != Devices.BarcodeReader.ScannerState.Disconnected)
            {
                App.BarcodeReader = hwReader;
            }
        }
        catch (Exception)
        {
        }

        // Also reached after an exception, since the catch block leaves App.BarcodeReader unset.
        if (App.BarcodeReader == null)
        {
            App.BarcodeReader = new CameraBarcodeReader(this.ApplicationContext);
        }

        App.RaiseScannerSet();
    }

    protected override void OnPause()
    {
        base.OnPause();
        // The null check covers a pause that comes before background setup has assigned a reader.
        App.BarcodeReader?.Disable();
    }

    protected override void OnResume()
    {
        base.OnResume();
        App.BarcodeReader?.Enable();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        App.BarcodeReader?.Dispose();
    }

    protected override void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        // Results for other request codes, or with no callback waiting, are ignored.
        if (requestCode != 13 || ImagePathCallBack == null)
            return;
        // Starts empty so a cancelled or failed pick still answers the callback, with no URIs.
        global::Android.Net.Uri[] photos = [];
        if (resultCode == Result.Ok)
        {
            // A file picked in the chooser comes as the data's URI; otherwise the camera took the photo.
            if (CameraImagePath != null && data?.Data == null)
            {
                Java.IO.File file = new Java.IO.File(CameraImagePath);
                // Wraps the camera file in a content URI; the FileProvider authority is the
                // package name plus ".provider".
                photos = new[] { AndroidX.Core.Content.FileProvider.GetUriForFile(Microsoft.Maui.ApplicationModel.Platform.AppContext, Microsoft.Maui.ApplicationModel.Platform.AppContext.ApplicationContext.PackageName + ".provider", file) };
            }
            else
            {
                var URI = data?.DataString;
                if (URI != null)
                    photos = new[] { Android.Net.Uri.Parse(URI) };
            }
        }
        try
        {
            ImagePathCallBack?.OnReceiveValue(photos);
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
        // Cleared so the same callback is not answered twice by a later result.
        ImagePathCallBack = null;
    }
}
