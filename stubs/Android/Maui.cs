// Stands in for MAUI's Android layer (MauiApplication, MauiAppCompatActivity, MauiWebChromeClient,
// Platform, Permissions) and for the phone that runs it: one main thread, the device services that
// Essentials reads, and handlers for the two views that need a platform here (NavigationPage, WebView).
// The host (example/, tests) calls OnCreate on the application, then Launch, PerformPause,
// PerformResume, PerformDestroy and DispatchActivityResult on the activity, as Android does.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using Android.Runtime;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
	/// <summary>
	/// Runs the MAUI app on a dedicated main thread. OnCreate installs file-backed preferences and
	/// machine-derived package, network and device info into Essentials, then builds the app on
	/// that thread. The activity's lifecycle calls each block their caller until the main thread
	/// has run them. Unlike Android, the permission prompt grants whatever is asked.
	/// </summary>
	public abstract class MauiApplication : Android.App.Application, IPlatformApplication {
		protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) {
		}

		public IServiceProvider Services { get; private set; }
		public IApplication Application { get; private set; }

		protected abstract Hosting.MauiApp CreateMauiApp();

		public override void OnCreate() {
			var looper = new MainLooper();
			DispatcherProvider.SetCurrent(looper);
			Install(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(DataDir, "preferences.json")));
			Install(typeof(AppInfo), "SetCurrent", new PackageInfo(this));
			Install(typeof(Connectivity), "SetCurrent", new NetworkState());
			Install(typeof(DeviceInfo), "SetCurrent", new Handheld());
			Permissions.Granted.Clear();
			ApplicationModel.Platform.AppContext = this;
			looper.Run(() => {
				Services = CreateMauiApp().Services;
				IPlatformApplication.Current = this;
				Application = Services.GetRequiredService<IApplication>();
			});
		}

		private static void Install(Type essentials, string method, object implementation) =>
			essentials.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [implementation]);
	}

	public class MauiAppCompatActivity : Android.App.Activity {
		private static MainLooper Looper => (MainLooper)DispatcherProvider.Current;

		/// <summary>Creates the application's window and gives its views the handlers that render them.</summary>
		protected override void OnCreate(Android.OS.Bundle savedInstanceState) {
			ApplicationModel.Platform.CurrentActivity = this;
			var app = IPlatformApplication.Current;
			var window = app.Application.CreateWindow(null);
			var context = new MauiContext(app.Services);
			foreach (var view in ((IVisualTreeElement)window).GetVisualTreeDescendants()) {
				IElementHandler handler = view switch {
					IStackNavigationView => new StackNavigationHandler(),
					IWebView => new AndroidWebViewHandler(this),
					_ => null,
				};
				if (handler != null) {
					handler.SetMauiContext(context);
					((IView)view).Handler = (IViewHandler)handler;
				}
			}
		}

		public void Launch() => Looper.Run(() => {
			OnCreate(null);
			OnResume();
		});

		public void PerformPause() => Looper.Run(OnPause);

		public void PerformResume() => Looper.Run(OnResume);

		public void PerformDestroy() => Looper.Run(OnDestroy);

		/// <summary>The started activity's answer to StartActivityForResult.</summary>
		public void DispatchActivityResult(Android.App.Result resultCode, Android.Content.Intent data) =>
			Looper.Run(() => OnActivityResult(StartedRequestCode, resultCode, data));
	}

	/// <summary>Android's main thread: posted work runs in order, and await comes back to it.</summary>
	internal sealed class MainLooper : SynchronizationContext, IDispatcherProvider, IDispatcher {
		private readonly BlockingCollection<Action> queue = new();
		private readonly Thread thread;

		public MainLooper() {
			thread = new Thread(() => {
				SetSynchronizationContext(this);
				foreach (var work in queue.GetConsumingEnumerable()) {
					try {
						work();
					} catch (Exception e) {
						Console.Error.WriteLine(e);
					}
				}
			}) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public bool IsDispatchRequired => Thread.CurrentThread != thread;

		public void Run(Action work) {
			var done = new TaskCompletionSource();
			queue.Add(() => {
				try {
					work();
					done.SetResult();
				} catch (Exception e) {
					done.SetException(e);
				}
			});
			done.Task.GetAwaiter().GetResult();
		}

		public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

		public bool Dispatch(Action action) {
			queue.Add(action);
			return true;
		}

		public bool DispatchDelayed(TimeSpan delay, Action action) {
			Task.Delay(delay).ContinueWith(_ => Dispatch(action));
			return true;
		}

		/// <summary>
		/// Timers are not available: MAUI's Android dispatcher hands out a working timer, while
		/// this one throws.
		/// </summary>
		public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

		public IDispatcher GetForCurrentThread() => this;
	}

	/// <summary>SharedPreferences: kept in a file in the app's data folder.</summary>
	internal sealed class FilePreferences(string path) : IPreferences {
		private readonly Dictionary<string, string> values = File.Exists(path)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

		/// <summary>
		/// sharedName is ignored in every member, so all names share one store, whereas MAUI keeps
		/// a separate SharedPreferences file for each shared name.
		/// </summary>
		public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey(key);

		public void Remove(string key, string sharedName = null) {
			values.Remove(key);
			Save();
		}

		public void Clear(string sharedName = null) {
			values.Clear();
			Save();
		}

		public void Set<T>(string key, T value, string sharedName = null) {
			if (value == null) {
				values.Remove(key);
			} else {
				values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			Save();
		}

		public T Get<T>(string key, T defaultValue, string sharedName = null) =>
			values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

		private void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(values));
		}
	}

	internal sealed class PackageInfo(Android.Content.Context context) : IAppInfo {
		public string PackageName => context.PackageName;
		/// <summary>
		/// Name is the package name here; on Android it is the app's label.
		/// </summary>
		public string Name => context.PackageName;
		public string VersionString => Version.ToString();
		public Version Version => typeof(PackageInfo).Assembly.GetName().Version;
		public string BuildString => Version.Build.ToString(CultureInfo.InvariantCulture);
		public AppTheme RequestedTheme => AppTheme.Unspecified;
		public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
		public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

		/// <summary>
		/// Does nothing, whereas Android opens the app's settings page.
		/// </summary>
		public void ShowSettingsUI() {
		}
	}

	/// <summary>The machine's network interfaces: any up but loopback is Internet, loopback alone Local.</summary>
	internal sealed class NetworkState : IConnectivity {
		private static NetworkInterface[] Up => NetworkInterface.GetAllNetworkInterfaces()
			.Where(i => i.OperationalStatus == OperationalStatus.Up).ToArray();

		private static bool BeyondLoopback(NetworkInterface[] up) => up.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback);

		public IEnumerable<ConnectionProfile> ConnectionProfiles => BeyondLoopback(Up) ? [ConnectionProfile.Ethernet] : [];

		public NetworkAccess NetworkAccess {
			get {
				var up = Up;
				return BeyondLoopback(up) ? NetworkAccess.Internet : up.Length > 0 ? NetworkAccess.Local : NetworkAccess.None;
			}
		}

		/// <summary>
		/// Never raised, unlike MAUI, which reports each change in network access.
		/// </summary>
		public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged {
			add { }
			remove { }
		}
	}

	internal sealed class Handheld : IDeviceInfo {
		public string Model => "handheld";
		public string Manufacturer => "unknown";
		public string Name => Environment.MachineName;
		public string VersionString => Version.ToString();
		public Version Version => Environment.OSVersion.Version;
		public DevicePlatform Platform => DevicePlatform.Android;
		public DeviceIdiom Idiom => DeviceIdiom.Phone;
		public DeviceType DeviceType => DeviceType.Physical;
	}

	/// <summary>NavigationPage's platform: a navigation finishes in the main thread's next turn, as a
	/// fragment transaction does.</summary>
	internal sealed class StackNavigationHandler() : NavigationViewHandler(Mapper, new CommandMapper<IStackNavigationView, INavigationViewHandler>(CommandMapper) {
		["RequestNavigation"] = (handler, view, request) => {
			var stack = ((NavigationRequest)request).NavigationStack;
			Console.WriteLine($"page: {stack[^1].GetType().Name}");
			DispatcherProvider.Current.GetForCurrentThread().Dispatch(() => view.NavigationFinished(stack));
		},
	}) {
		protected override object CreatePlatformView() => new();
	}

	/// <summary>WebView's platform view is the stand-in Android.Webkit.WebView; WebViewHandler's own
	/// mappings (with the app's changes to them) run first.</summary>
	internal sealed class AndroidWebViewHandler(Android.Content.Context context) : WebViewHandler(
		new PropertyMapper<IWebView, IWebViewHandler>(Mapper) {
			["Source"] = (handler, view) => view.Source?.Load(Web(handler)),
		},
		new CommandMapper<IWebView, IWebViewHandler>(CommandMapper) {
			["GoBack"] = (handler, _, _) => Web(handler).GoBack(),
			["Reload"] = (handler, _, _) => Web(handler).Reload(),
			["EvaluateJavaScriptAsync"] = (handler, _, request) => {
				var evaluation = (EvaluateJavaScriptAsyncRequest)request;
				// The script's result is always null here, whereas Android's web view returns the
				// value the script produced.
				Web(handler).EvaluateJavascript(evaluation.Script, null);
				evaluation.SetResult(null);
			},
		}) {
		private static Android.Webkit.WebView Web(IWebViewHandler handler) => (Android.Webkit.WebView)handler.PlatformView;

		protected override object CreatePlatformView() => new Android.Webkit.WebView(context, VirtualView);
	}
}

namespace Microsoft.Maui.Platform
{
	public class MauiWebChromeClient : Android.Webkit.WebChromeClient {
		public MauiWebChromeClient(IWebViewHandler handler) {
		}
	}
}

namespace Microsoft.Maui.ApplicationModel
{
	public static class Platform {
		public static Android.Content.Context AppContext { get; set; }
		public static Android.App.Activity CurrentActivity { get; set; }
	}

	/// <summary>The device's permission prompt: the user allows what is asked; grants last while the app runs.</summary>
	public static class Permissions {
		internal static readonly HashSet<Type> Granted = new();

		public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission =>
			Task.FromResult(Granted.Contains(typeof(T)) ? PermissionStatus.Granted : PermissionStatus.Denied);

		public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission {
			Console.WriteLine($"permission: {typeof(T).Name} allowed");
			Granted.Add(typeof(T));
			return CheckStatusAsync<T>();
		}

		public abstract class BasePermission { }

		public class Camera : BasePermission { }

		public class LocationWhenInUse : BasePermission { }
	}
}
