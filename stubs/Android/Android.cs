// Stands in for the Android API (Mono.Android) and AndroidX's FileProvider, which cannot be had on
// net10.0: only the members this app calls, working on this machine's file system.

namespace Java.Lang
{
	/// <summary>
	/// Imitates only the Android and AndroidX members this app calls, keeping Context folders on
	/// this machine's file system. Where it differs from Android: Dispose frees nothing, while the
	/// real Java.Lang.Object releases its JNI reference. The package name also comes from the
	/// application's assembly, not from a manifest.
	/// </summary>
	public class Object : IDisposable {
		public void Dispose() {
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) {
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object {
		public File(string path) {
			AbsolutePath = Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }

		public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

		/// <summary>
		/// Creates missing parent folders and returns true when the folder already exists.
		/// java.io.File.mkdir creates only the last folder and returns false in both of those
		/// cases.
		/// </summary>
		public bool Mkdir() => Directory.CreateDirectory(AbsolutePath).Exists;

		/// <summary>
		/// Nothing is checked here. Java throws for a prefix shorter than three characters and uses
		/// .tmp when the suffix is null; neither happens in this stub.
		/// </summary>
		public static File CreateTempFile(string prefix, string suffix, File directory) {
			var path = Path.Combine(directory.AbsolutePath, prefix + Random.Shared.NextInt64() + suffix);
			System.IO.File.Create(path).Dispose();
			return new File(path);
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer }

	public sealed class GeneratedEnumAttribute : Attribute { }

	public static class ResourceIdManager {
		// Resource ids are constants here: there is nothing to update.
		public static void UpdateIdValues() {
		}
	}
}

namespace _Microsoft.Android.Resource.Designer
{
	public class ResourceConstant { }
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }

	public static class Environment {
		public const string DirectoryPictures = "Pictures";
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object {
		private readonly string text;

		private Uri(string text) {
			this.text = text;
		}

		public static Uri Parse(string uriString) => new(uriString);

		public override string ToString() => text;
	}
}

namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object { }
}

namespace Android.Provider
{
	public static class MediaStore {
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

	/// <summary>The device's installed apps: its camera app answers image capture.</summary>
	public class PackageManager : Java.Lang.Object {
		internal ComponentName ResolveActivity(Intent intent) =>
			intent.Action == Android.Provider.MediaStore.ActionImageCapture ? new ComponentName("com.android.camera", "Camera") : null;
	}
}

namespace Android.Content
{
	public record ComponentName(string PackageName, string ClassName);

	public abstract class Context : Java.Lang.Object {
		/// <summary>The app's data folder; ANDROID_APP_DATA moves it.</summary>
		internal static string DataDir => System.Environment.GetEnvironmentVariable("ANDROID_APP_DATA") ??
			Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Android.App.Application.Context.PackageName);

		public Context ApplicationContext => Android.App.Application.Context;

		public string PackageName => ApplicationContext.GetType().Assembly.GetName().Name.ToLowerInvariant();

		public Android.Content.PM.PackageManager PackageManager { get; } = new();

		public Java.IO.File GetExternalFilesDir(string type) => new(Path.Combine(DataDir, "files", type ?? ""));
	}

	public class Intent : Java.Lang.Object {
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

		public Intent(string action = null) {
			Action = action;
		}

		public string Action { get; }
		public string Type { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string DataString => Data?.ToString();
		public List<string> Categories { get; } = new();
		public Dictionary<string, object> Extras { get; } = new();

		public Intent PutExtra(string name, object value) {
			Extras[name] = value;
			return this;
		}

		public Intent AddCategory(string category) {
			Categories.Add(category);
			return this;
		}

		/// <summary>
		/// Type and Data are kept apart here, whereas Android's setType clears any data and setData
		/// clears any type.
		/// </summary>
		public Intent SetType(string type) {
			Type = type;
			return this;
		}

		public Intent SetData(Android.Net.Uri data) {
			Data = data;
			return this;
		}

		public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => pm.ResolveActivity(this);
	}
}

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute {
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Application : Android.Content.Context {
		public Application() {
			Context = this;
		}

		public static Android.Content.Context Context { get; private set; }

		public virtual void OnCreate() {
		}
	}

	public class Activity : Android.Content.Context {
		/// <summary>What StartActivityForResult last started, for the host to answer.</summary>
		public Android.Content.Intent StartedIntent { get; private set; }
		public int StartedRequestCode { get; private set; }

		public void StartActivityForResult(Android.Content.Intent intent, int requestCode) {
			StartedIntent = intent;
			StartedRequestCode = requestCode;
			Console.WriteLine($"activity: started {intent.Action} for request {requestCode}");
		}

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) {
		}

		protected virtual void OnResume() {
		}

		protected virtual void OnPause() {
		}

		protected virtual void OnDestroy() {
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) {
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class FileProvider {
		/// <summary>content://authority/ and the file's path under the app's external files folder.</summary>
		public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) {
			var path = Path.GetRelativePath(context.GetExternalFilesDir(null).AbsolutePath, file.AbsolutePath);
			return Android.Net.Uri.Parse($"content://{authority}/{path.Replace('\\', '/')}");
		}
	}
}

// Imported by the app's files; nothing in them is used.
namespace Android.Graphics { }
namespace Android.Nfc { }
namespace Android.Views { }
namespace Java.Net { }
namespace Java.Util { }
