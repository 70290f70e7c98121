/*
 * Supplies an Android web view renderer whose client answers every certificate error by cancelling
 * the load, so such a page is never shown.
 */
using System.Net.NetworkInformation;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Webkit;
using Java.IO;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using AWebViewClient = Android.Webkit.WebViewClient;

namespace veldeTia.NewClient;

internal class CustomRenderer : WebViewRenderer
{
    public CustomRenderer(Android.Content.Context context) : base(context) { }

    protected override AWebViewClient GetWebViewClient()
    {
        return new Client(this);
    }

    private class Client : FormsWebViewClient
    {
        public Client(WebViewRenderer renderer) : base(renderer) { }

        public override void OnReceivedSslError(global::Android.Webkit.WebView? view, global::Android.Webkit.SslErrorHandler? handler, global::Android.Net.Http.SslError? error)
        {
            // With no handler there is nothing to cancel, and the method returns without calling
            // the base handling.
            if (handler != null)
            {
                handler.Cancel();
                return;
            }
        }
    }
}
