// Starts the app the way the phone does: the application, then its main activity. Each line of
// standard input is a scan, handed to the Honeywell reader and to the camera; when input ends the
// activity is paused and destroyed.
using Android.Runtime;
using veldeTia.NewClient;

var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
application.OnCreate();

// Scans are read once MainActivity has chosen a reader and MainPage listens to it.
var scannerSet = new ManualResetEventSlim();
App.ScannerSet += (_, _) => scannerSet.Set();
var activity = new MainActivity();
activity.Launch();
scannerSet.Wait();

string line;
while ((line = Console.ReadLine()) != null)
{
    Honeywell.AIDC.CrossPlatform.BarcodeReader.Scan(line);
    ZXing.Net.Maui.Controls.CameraBarcodeReaderView.Detect(line);
}

activity.PerformPause();
activity.PerformDestroy();
