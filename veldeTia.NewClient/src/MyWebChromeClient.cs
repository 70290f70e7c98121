/*
 * Handles WebView requests for file input, geolocation and camera capture on Android. When a page
 * opens a file input, the camera permission is requested first, then a chooser is built that
 * combines an image picker with a camera capture into a fresh temp file. The pending WebView
 * callback and the photo path are stored in static fields on MainActivity, and the chooser is
 * started with request code 13. Geolocation prompts trigger a location permission request, and
 * video capture requests are answered from the app's camera permission.
 */
using System.Threading.Tasks;

using Android.Graphics;
using Android.Webkit;

using AndroidX.Core.Content;

using Java.IO;
using Java.Util;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Android.Content;
using static Android.Webkit.WebView;
using Android.Provider;

namespace veldeTia.NewClient
{
	using System;
	using Android.OS;
	using Microsoft.Maui.ApplicationModel;
	using Microsoft.Maui.Dispatching;

	class MyWebChromeClient : MauiWebChromeClient
	{
		public MyWebChromeClient(IWebViewHandler handler) : base(handler) {
			Console.WriteLine("Elvis");
		}

		public override bool OnShowFileChooser(Android.Webkit.WebView webView, Android.Webkit.IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams) {
			// The continuation runs once the permission task completes, whether permission was
			// granted, refused or the check failed. Returning true tells the WebView that the
			// callback will be answered later.
			RequestCameraPermission().ContinueWith(_ => {
				// An earlier pending callback is answered with null before being replaced, because
				// the WebView expects each callback to receive a value; otherwise the earlier file
				// input would stay waiting.
				MainActivity.ImagePathCallBack?.OnReceiveValue(null);
				MainActivity.ImagePathCallBack = null;
				MainActivity.ImagePathCallBack = filePathCallback;

				var takePictureIntent = new Intent(MediaStore.ActionImageCapture);

				// Ensure that there's a camera activity to handle the intent
				if (takePictureIntent.ResolveActivity(webView.Context.PackageManager) != null) {
					// Create the File where the photo should go
					Java.IO.File photoFile = CreateImageFile();
					takePictureIntent.PutExtra("CameraImagePath", photoFile?.AbsolutePath);

					// Continue only if the File was successfully created
					if (photoFile != null) {
						MainActivity.CameraImagePath = photoFile.AbsolutePath;
						// "output" is the MediaStore output key; the camera app writes the full
						// image to the content URI from the FileProvider whose authority is the
						// package name plus ".provider".
						takePictureIntent.PutExtra("output",
							FileProvider.GetUriForFile(Platform.AppContext,
								string.Concat(Platform.AppContext.ApplicationContext.PackageName, ".provider"),
								photoFile));
					} else {
						// If no file could be created, the camera option is dropped, so only the
						// picker remains.
						takePictureIntent = null;
					}
				}
				var contentSelectionIntent = new Intent(Intent.ActionGetContent);
				contentSelectionIntent.AddCategory(Intent.CategoryOpenable);
				contentSelectionIntent.SetType("image/*");

				Intent[] intentArray;
				if (takePictureIntent != null) {
					intentArray = new Intent[] { takePictureIntent };
				} else {
					intentArray = Array.Empty<Intent>();
				}

				var chooserIntent = new Intent(Intent.ActionChooser);
				chooserIntent.PutExtra(Intent.ExtraIntent, contentSelectionIntent);
				chooserIntent.PutExtra(Intent.ExtraTitle, "Select Photo");
				// The camera capture is shown beside the content picker; with an empty array the
				// chooser offers only picking an existing image.
				chooserIntent.PutExtra(Intent.ExtraInitialIntents, intentArray);
				try {
					Platform.CurrentActivity.StartActivityForResult(chooserIntent, 13);
				} catch (Exception ex) {
					Console.WriteLine(ex);
					MainActivity.ImagePathCallBack?.OnReceiveValue(null);
					MainActivity.ImagePathCallBack = null;
				}
			});
			return true;
		}

		/// <summary>
		/// Creates the file in the app's external pictures directory, creating that directory if
		/// missing. The name is "JPEG_" plus the current ticks; CreateTempFile adds its own unique
		/// part and the ".jpg" suffix.
		/// </summary>
		private Java.IO.File CreateImageFile() {
			var date = DateTime.Now;
			var timeStamp = "JPEG_" + date.Ticks + "_";
			Java.IO.File storageDir = Platform.AppContext.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
			if (!storageDir.Exists()) {
				storageDir.Mkdir();
			}

			return Java.IO.File.CreateTempFile(timeStamp, ".jpg", storageDir);
		}

		private async Task GpsPermission() {
			var locationPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
			if (locationPermission != PermissionStatus.Granted) {
				await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
			}
		}

		private async Task RequestCameraPermission() {
			var cameraPermission = await Permissions.CheckStatusAsync<Permissions.Camera>();
			if (cameraPermission != PermissionStatus.Granted) {
				await Permissions.RequestAsync<Permissions.Camera>();
			}
		}

		/// <summary>
		/// The location permission request runs on the dispatcher. Afterwards the origin is allowed
		/// whatever the user answered, and passing false for retain means the WebView does not
		/// remember the decision.
		/// </summary>
		public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) {
			Dispatcher
				.GetForCurrentThread()
				.DispatchAsync(async () => {
					await GpsPermission();
					callback.Invoke(origin, true, false);
				});
		}

		/// <summary>
		/// Only video capture is decided here. The first matching resource settles the whole
		/// request: every requested resource is granted when the camera permission is held,
		/// otherwise the request is denied. The permission check is waited on synchronously.
		/// Requests without video capture go to the base class.
		/// </summary>
		public override void OnPermissionRequest(PermissionRequest request) {
			foreach (var per in request.GetResources()) {
				if (per.Equals(PermissionRequest.ResourceVideoCapture, StringComparison.OrdinalIgnoreCase)) {
					// Check if the app has already been granted the CAMERA permission
					var access = Permissions.CheckStatusAsync<Permissions.Camera>().Result;
					if (access != PermissionStatus.Granted) {
						request.Deny();
					} else {
						request.Grant(request.GetResources());
					}

					return;
				}
			}

			base.OnPermissionRequest(request);
		}
	}
}
