/*
 * Android application entry that replaces the web view handler's chrome client mapping with a
 * custom client before the MAUI app is built.
 */
using Android.Net.Http;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Microsoft.Maui.Handlers;

namespace veldeTia.NewClient;

[global::Android.App.Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
    {
        // Runs before the app is built, so each web view handler created afterwards uses the
        // modified mapping.
        CustomizeWebViewHandler();
        return MauiProgram.CreateMauiApp();
    }

    private static void CustomizeWebViewHandler()
    {
        WebViewHandler.Mapper.ModifyMapping("WebChromeClient", (handler, _, _) =>
        {
            handler.PlatformView.SetWebChromeClient(new MyWebChromeClient(handler));
        });
    }
}
