// Stands in for ZXing.Net.MAUI.Controls: the camera reader view and the barcode image view, with the
// properties and events the app uses. There is no camera: the host hands each code the camera sees
// to CameraBarcodeReaderView.Detect, which every view whose page is shown reports.
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
	[Flags]
	public enum BarcodeFormat {
		Codabar = 1,
		Code39 = 2,
		Code93 = 4,
		Code128 = 8,
		Ean8 = 16,
		Ean13 = 32,
		Itf = 64,
		UpcA = 128,
		UpcE = 256,
		QrCode = 512,
	}

	public static class BarcodeFormats {
		public const BarcodeFormat OneDimensional = BarcodeFormat.Codabar | BarcodeFormat.Code39 | BarcodeFormat.Code93
			| BarcodeFormat.Code128 | BarcodeFormat.Ean8 | BarcodeFormat.Ean13 | BarcodeFormat.Itf | BarcodeFormat.UpcA | BarcodeFormat.UpcE;
	}

	public class BarcodeReaderOptions {
		public BarcodeFormat Formats { get; set; }
		public bool AutoRotate { get; set; }
		public bool Multiple { get; set; }
	}

	public record BarcodeResult(string Value, BarcodeFormat Format);

	public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs {
		public BarcodeResult[] Results { get; } = results;
	}
}

namespace ZXing.Net.Maui.Controls
{
	public static class CameraViewExtensions {
		// The stand-in views need no platform handlers.
		public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
	}

	public class CameraBarcodeReaderView : View {
		private static readonly List<CameraBarcodeReaderView> shown = new();

		public BarcodeReaderOptions Options { get; set; } = new();

		public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

		/// <summary>The camera sees a code: each view on a shown page reports it, with the formats it looks for.</summary>
		public static void Detect(string value) {
			lock (shown) {
				foreach (var view in shown.ToList()) {
					view.BarcodesDetected?.Invoke(view, new([new BarcodeResult(value, view.Options.Formats)]));
				}
			}
		}

		protected override void OnPropertyChanged(string propertyName = null) {
			base.OnPropertyChanged(propertyName);
			if (propertyName != nameof(Window)) {
				return;
			}
			lock (shown) {
				shown.Remove(this);
				if (Window != null) {
					shown.Add(this);
				}
			}
		}
	}

	public class BarcodeGeneratorView : View {
		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(BarcodeGeneratorView));

		public string Value {
			get => (string)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public BarcodeFormat Format { get; set; }
		public int BarcodeMargin { get; set; }
	}
}
