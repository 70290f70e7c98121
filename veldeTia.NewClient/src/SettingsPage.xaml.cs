/*
 * Binds the settings page to its view model and sets the QR image to QR format with a margin of
 * 10.
 */
using veldeTia.NewClient.Devices.BarcodeReader;

namespace veldeTia.NewClient;

public partial class SettingsPage
{
	public SettingsPage(SettingsViewModel viewModel) {
		InitializeComponent();
		this.BindingContext = viewModel;
		QrCodeImage.Format = ZXing.Net.Maui.BarcodeFormat.QrCode;
		QrCodeImage.BarcodeMargin = 10;
	}

	/// <summary>
	/// Builds its own view model, which loads the stored preferences.
	/// </summary>
	public SettingsPage() : this(new SettingsViewModel()) {
	}
}
