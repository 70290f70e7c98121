using Microsoft.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;

namespace veldeTia.NewClient;

/// <summary>
/// Builds the MAUI app with App as its root, registers the ZXing barcode reader controls used by
/// the camera scan page, and adds two Open Sans font files under alias names.
/// </summary>
public static class MauiProgram
{
    public static Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseBarcodeReader()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        return builder.Build();
    }
}
