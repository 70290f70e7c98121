// Stands in for Android's web view (Android.Webkit) and MAUI Compatibility's WebView renderer. It has
// no engine: a load fetches the URL over HTTP and reports the result to the MAUI WebView it shows;
// each URL with its result and each script is written to standard output, the screen here.
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

namespace Android.Webkit
{
	/// <summary>
	/// Imitates Android's web view without an engine. A load only fetches the URL over HTTP and
	/// reports success or failure to the MAUI WebView. Scripts are printed, never run.
	/// </summary>
	public interface IValueCallback {
		void OnReceiveValue(object value);
	}

	public class GeolocationPermissions : Java.Lang.Object {
		public interface ICallback {
			void Invoke(string origin, bool allow, bool retain);
		}
	}

	/// <summary>A page's request for device resources; Grant and Deny record the answer.</summary>
	public class PermissionRequest : Java.Lang.Object {
		public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";

		private readonly string[] resources;

		public PermissionRequest(params string[] resources) {
			this.resources = resources;
		}

		public string[] GetResources() => resources;

		public string[] Granted { get; private set; }
		public bool Denied { get; private set; }

		public void Grant(string[] resources) => Granted = resources;

		public void Deny() => Denied = true;
	}

	public class WebChromeClient : Java.Lang.Object {
		public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

		public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) {
		}

		public virtual void OnPermissionRequest(PermissionRequest request) => request.Deny();

		public class FileChooserParams : Java.Lang.Object { }
	}

	public class WebView : Java.Lang.Object, IWebViewDelegate {
		private static readonly HttpClient http = new();
		private readonly IWebView page;
		private readonly List<string> history = new();

		public WebView(Android.Content.Context context, IWebView page) {
			Context = context;
			this.page = page;
		}

		public Android.Content.Context Context { get; }
		public WebChromeClient WebChromeClient { get; private set; }
		public string Url => history.LastOrDefault();

		public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

		public void LoadUrl(string url) => Load(url, WebNavigationEvent.NewPage);

		/// <summary>
		/// Nothing is loaded or reported to the page; only the HTML is printed.
		/// </summary>
		public void LoadHtml(string html, string baseUrl) => Console.WriteLine($"webview: html {html}");

		public void Reload() {
			if (Url != null) {
				Load(Url, WebNavigationEvent.Refresh);
			}
		}

		public void GoBack() {
			if (history.Count > 1) {
				history.RemoveAt(history.Count - 1);
				Load(Url, WebNavigationEvent.Back);
			}
		}

		public void EvaluateJavascript(string script, IValueCallback resultCallback) {
			Console.WriteLine($"webview: script {script}");
			// Gets null rather than the script's result, which Android passes as a JSON string.
			resultCallback?.OnReceiveValue(null);
		}

		private async void Load(string url, WebNavigationEvent navigation) {
			if (page.Navigating(navigation, url)) {
				Console.WriteLine($"webview: {url} Cancel");
				return;
			}
			if (navigation == WebNavigationEvent.NewPage) {
				history.Add(url);
			}
			WebNavigationResult result;
			try {
				using var response = await http.GetAsync(url);
				result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
			} catch (Exception) {
				result = WebNavigationResult.Failure;
			}
			Console.WriteLine($"webview: {url} {result}");
			page.Navigated(navigation, url, result);
		}
	}

	public class WebViewClient : Java.Lang.Object {
		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) {
		}
	}

	public class SslErrorHandler : Java.Lang.Object {
		public void Cancel() {
		}
	}

	public static class WebViewHandlerExtensions {
		/// <summary>MAUI's WebViewHandler.PlatformView is an object on net10.0.</summary>
		public static void SetWebChromeClient(this object platformView, WebChromeClient client) =>
			((WebView)platformView).SetWebChromeClient(client);
	}
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	public class WebViewRenderer {
		public WebViewRenderer(global::Android.Content.Context context) {
		}

		protected virtual global::Android.Webkit.WebViewClient GetWebViewClient() => new();
	}

	public class FormsWebViewClient : global::Android.Webkit.WebViewClient {
		public FormsWebViewClient(WebViewRenderer renderer) {
		}
	}
}
