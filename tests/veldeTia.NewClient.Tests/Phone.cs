/*
 * Boots the client app inside the test process the way a fresh process on a phone would, and reads
 * what it prints to the console as the screen. Phone clears App's static state, points the app at
 * a data folder and a list of Honeywell readers through environment variables, and can write
 * Server and Identity preferences first. It then creates MainApplication and MainActivity and
 * blocks until App raises ScannerSet. All Phones share one console buffer, which is why test
 * parallelization is switched off for the assembly. WebServer is a loopback HTTP listener that
 * closes every request with an empty 200 response.
 */
using System.Reflection;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using veldeTia.NewClient;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace veldeTia.NewClient.Tests;

/// <summary>
/// Starts the app as example/ does, as a new process on a phone would: App's statics cleared, its own
/// data folder (a saved Server written there first), the given Honeywell readers connected. What the
/// app writes to the console is the screen.
/// </summary>
internal sealed class Phone : IDisposable
{
    /// <summary>
    /// Shared by every Phone in the process and never cleared, so each instance remembers its own
    /// offset into it.
    /// </summary>
    private static readonly StringWriter Output = new();
    /// <summary>
    /// Length of Output just before this app started; Screen slices from here so that earlier
    /// tests' output is left out.
    /// </summary>
    private readonly int start;

    /// <summary>
    /// Runs once, before the first Phone; the synchronized wrapper serializes writes coming from
    /// several threads into the one StringWriter.
    /// </summary>
    static Phone() => Console.SetOut(TextWriter.Synchronized(Output));

    public Phone(string server = null, string identity = null, string readers = null, string dataDir = null)
    {
        // A fresh temp folder keeps one test's preferences from reaching another; passing an
        // existing dataDir reuses saved settings to imitate a restart.
        DataDir = dataDir ?? Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("ANDROID_APP_DATA", DataDir);
        // Setting a variable to null removes it, so a Phone without readers starts with no
        // Honeywell readers.
        Environment.SetEnvironmentVariable("HONEYWELL_READERS", readers);
        App.BarcodeReader = null;
        MainActivity.ImagePathCallBack = null;
        MainActivity.CameraImagePath = null;
        // Nulling the backing fields of these private static events drops handlers subscribed
        // during earlier starts; a renamed field makes GetField return null and this throws.
        foreach (var name in new[] { "ScannerSet", "SettingsChanged" })
        {
            typeof(App).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
        // With no server, no preferences file is written, which is how the first-start case is
        // reached.
        if (server != null)
        {
            var preferences = new FilePreferences(Path.Combine(DataDir, "preferences.json"));
            preferences.Set("Server", server);
            preferences.Set("Identity", identity);
        }
        // Taken before OnCreate so everything the app writes from its start appears on Screen.
        start = Output.ToString().Length;

        new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
        var scannerSet = new ManualResetEventSlim();
        // Attached before Launch so the ScannerSet raised while launching is caught; the wait
        // gives up after 10000 ms and fails the test.
        App.ScannerSet += (_, _) => scannerSet.Set();
        Activity = new MainActivity();
        Activity.Launch();
        Assert.True(scannerSet.Wait(10000));
    }

    public string DataDir { get; }
    public MainActivity Activity { get; }
    public string Screen => Output.ToString()[start..];
    /// <summary>
    /// Assumes the first window's page is a NavigationPage; the cast throws otherwise.
    /// </summary>
    public NavigationPage Navigation => (NavigationPage)Application.Current.Windows[0].Page;
    public MainPage MainPage => (MainPage)Navigation.RootPage;
    public Android.Webkit.WebView WebView => (Android.Webkit.WebView)MainPage.FindByName<WebView>("WebView").Handler.PlatformView;

    public void UI(Action action) => ((MainLooper)DispatcherProvider.Current).Run(action);

    /// <summary>
    /// The result is read as soon as UI returns, so the action is expected to have run by then.
    /// </summary>
    public T UI<T>(Func<T> func)
    {
        T result = default;
        UI(() => { result = func(); });
        return result;
    }

    /// <summary>
    /// Polls up to 200 times at 50 ms, about 10 seconds, then checks once more: a condition that
    /// came true on the last poll passes, and one still false fails the test.
    /// </summary>
    public static void WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(condition());
    }

    /// <summary>Waits for text on the screen, then lets the main thread finish what it was doing.</summary>
    public void Shows(string text)
    {
        WaitUntil(() => Screen.Contains(text));
        // An empty action queued on the main thread returns only after the work already queued
        // there.
        UI(() => { });
    }

    public void Dispose()
    {
        // Pause comes before Destroy as in the activity lifecycle; ScannerTests expect every
        // opened reader to be released by this.
        Activity.PerformPause();
        Activity.PerformDestroy();
    }
}

/// <summary>A web app on this machine that answers every request with 200.</summary>
internal sealed class WebServer : IDisposable
{
    private readonly System.Net.HttpListener listener = new();

    public WebServer(int port = 0)
    {
        // A fixed port lets a test start the server later at an address the app is already
        // retrying.
        Port = port == 0 ? FreePort() : port;
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        // Closing the response unchanged answers with status 200 and an empty body; the loop ends
        // once the listener stops listening.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                (await listener.GetContextAsync()).Response.Close();
            }
        });
    }

    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}";

    public static int FreePort()
    {
        // Port 0 makes the OS pick a free port, which is released again by Stop so another
        // listener can bind it.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose() => listener.Close();
}
