/*
 * Shows a camera view that looks for one-dimensional barcodes, allowing rotated codes and several
 * per frame. It writes each detected format and value to the console.
 */
using Microsoft.Maui.Controls.Xaml;
using ZXing.Net.Maui;

namespace veldeTia.NewClient;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CameraScanPage : ContentPage
{
	public CameraScanPage()
	{
		InitializeComponent();
		
		cameraBarcodeReaderView.Options = new BarcodeReaderOptions
		{
			Formats = BarcodeFormats.OneDimensional,
			AutoRotate = true,
            Multiple = true
		};
	}

    protected void BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        // Because Multiple is set, one detection event can carry several results.
        foreach (var barcode in e.Results)
            Console.WriteLine($"Barcodes: {barcode.Format} -> {barcode.Value}");
    }
}
