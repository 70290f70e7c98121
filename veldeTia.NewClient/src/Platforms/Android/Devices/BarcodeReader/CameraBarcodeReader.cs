/*
 * Implements the reader interface for the device camera and always shows a scan button. Its state
 * starts as Idle, and StateChanged fires only when the value actually changes. Convert turns ZXing
 * results into text with an AIM symbology prefix, matching the prefixed form the Honeywell readers
 * are configured to send.
 */
using Android.Content;
using Java.Net;
using Java.Util;
using Microsoft.Maui.Storage;
using System;
using ZXing;
using veldeTia.NewClient.Devices.BarcodeReader;

namespace veldeTia.NewClient.Platforms.Android.Devices.BarcodeReader
{
	using System;

	class CameraBarcodeReader : Java.Lang.Object, veldeTia.NewClient.Devices.BarcodeReader.IBarcodeReader
	{
		private readonly object appContext;
		private ScannerState state;

		public CameraBarcodeReader(object appContext) {
			this.appContext = appContext;
			State = ScannerState.Idle;
		}

		public string DebugInfo { get; private set; }

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			Disable();
		}

		public void Enable() {
          
		}

		public void Disable() {
          
		}

		public event EventHandler<BarcodeReadEventArgs> BarcodeRead;

		public event EventHandler<ReaderStateChangedEventArgs> StateChanged;

		public async void StartScan() {
			State = ScannerState.Idle;
		}

		/// <summary>
		/// Text that already starts with "]" is kept as is. Listed formats get an identifier
		/// prepended, so QR content "abc" becomes "]Q1abc", the form SettingsViewModel checks for.
		/// Unlisted formats are returned without a prefix.
		/// </summary>
		static string Convert(Result result) {
			if (result.Text.StartsWith("]")) {
				// Text provides an AIM symbology identifier, just use it
				return result.Text;
			}
			switch (result.BarcodeFormat) {
			case BarcodeFormat.CODE_128:
				return $"]C0{result.Text}";
			case BarcodeFormat.EAN_13:
				return $"]E0{result.Text}";
			case BarcodeFormat.QR_CODE:
				return $"]Q1{result.Text}";
			case BarcodeFormat.CODE_39:
				return $"]A0{result.Text}";
			case BarcodeFormat.EAN_8:
				return $"]E4{result.Text}";
			default:
				return result.Text;
			}
		}

		public bool ShowScanButton => true;

		public ScannerState State {
			get => state;
			private set {
				// Assigning the current value raises nothing, so StartScan while already Idle is
				// silent.
				if (Equals(state, value)) {
					return;
				}

				state = value;
				StateChanged?.Invoke(this, new ReaderStateChangedEventArgs(state));
			}
		}
	}
}
