/*
 * Drives the WebChromeClient that the app installs on its WebView. It covers file inputs, the
 * geolocation prompt and media permission requests, and checks what the client starts and how it
 * answers. The client finishes its work later on the main thread, so the tests poll instead of
 * asserting right away.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Uri = Android.Net.Uri;

namespace veldeTia.NewClient.Tests;

public class PageRequestTests
{
    /// <summary>
    /// Plays the page's side of a request. Chooser results (Uri arrays or null) and geolocation
    /// answers, as (origin, allow, retain) tuples, both land in Answers in arrival order.
    /// </summary>
    private sealed class Page : IValueCallback, GeolocationPermissions.ICallback
    {
        public List<object> Answers { get; } = new();

        public void OnReceiveValue(object value) => Answers.Add(value);

        public void Invoke(string origin, bool allow, bool retain) => Answers.Add((origin, allow, retain));
    }

    private const string Audio = "android.webkit.resource.AUDIO_CAPTURE";

    /// <summary>
    /// Opens the chooser on the main thread, then waits until the chooser intent is started and the
    /// app holds this page's callback. OnShowFileChooser must return true, since false tells the
    /// page that no answer will come.
    /// </summary>
    private static void ChooseFile(Phone phone, Page page)
    {
        var web = phone.WebView;
        Assert.True(phone.UI(() => web.WebChromeClient.OnShowFileChooser(web, page, new())));
        Phone.WaitUntil(() => phone.Activity.StartedIntent?.Action == Intent.ActionChooser
            && MainActivity.ImagePathCallBack == page);
    }

    private static Intent Camera(Phone phone) =>
        Assert.Single((Intent[])phone.Activity.StartedIntent.Extras[Intent.ExtraInitialIntents]);

    [Fact]
    public void FileInputTakesAPhotoAndHandsItOnOnce()
    {
        using var phone = new Phone();
        var page = new Page();
        ChooseFile(phone, page);
        Assert.Contains("permission: Camera allowed", phone.Screen);
        Assert.Equal("image/*", ((Intent)phone.Activity.StartedIntent.Extras[Intent.ExtraIntent]).Type);
        Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, Camera(phone).Action);
        Assert.Equal(13, phone.Activity.StartedRequestCode);
        var photo = Path.GetFileName(Assert.Single(Directory.GetFiles(Path.Combine(phone.DataDir, "files", "Pictures"), "*.jpg")));
        var uri = $"content://veldetia.newclient.provider/Pictures/{photo}";
        Assert.Equal(uri, Camera(phone).Extras["output"].ToString());

        // The second Ok must not answer again: the page holds a single Uri array containing the
        // photo's URI.
        phone.Activity.DispatchActivityResult(Result.Ok, null);
        phone.Activity.DispatchActivityResult(Result.Ok, null);
        Assert.Equal(uri, Assert.Single(Assert.IsType<Uri[]>(Assert.Single(page.Answers))).ToString());
    }

    [Fact]
    public void ANewFileRequestAnswersThePendingOneAndCancelHandsNoFiles()
    {
        using var phone = new Phone();
        var first = new Page();
        var second = new Page();
        ChooseFile(phone, first);
        // A chooser opened while one is pending answers the first callback with null. A cancel
        // then hands the second page an empty array.
        ChooseFile(phone, second);
        Assert.Null(Assert.Single(first.Answers));
        phone.Activity.DispatchActivityResult(Result.Canceled, null);
        Assert.Empty(Assert.IsType<Uri[]>(Assert.Single(second.Answers)));
    }

    [Fact]
    public void PickedContentIsHandedOnInsteadOfThePhoto()
    {
        using var phone = new Phone();
        var page = new Page();
        ChooseFile(phone, page);
        // An Ok result carrying data hands the picked URI on, not the photo prepared for the
        // camera.
        phone.Activity.DispatchActivityResult(Result.Ok, new Intent().SetData(Uri.Parse("content://media/external/images/7")));
        Assert.Equal("content://media/external/images/7", Assert.Single(Assert.IsType<Uri[]>(Assert.Single(page.Answers))).ToString());
    }

    [Fact]
    public void GeolocationPromptAllowsTheOriginWithoutRetaining()
    {
        using var phone = new Phone();
        var page = new Page();
        // The app asks for LocationWhenInUse and then allows the origin without retaining it. The
        // answer arrives later, so the test polls for it.
        phone.UI(() => phone.WebView.WebChromeClient.OnGeolocationPermissionsShowPrompt("https://maps.example", page));
        Phone.WaitUntil(() => page.Answers.Count == 1);
        Assert.Equal(("https://maps.example", true, false), page.Answers[0]);
        Assert.Contains("permission: LocationWhenInUse allowed", phone.Screen);
    }

    [Fact]
    public void VideoCaptureIsGrantedOnlyWithCameraPermission()
    {
        using var phone = new Phone();
        var chrome = phone.WebView.WebChromeClient;
        string[] resources = [PermissionRequest.ResourceVideoCapture, Audio];
        var before = new PermissionRequest(resources);
        // Before any camera grant, the whole request is denied.
        phone.UI(() => chrome.OnPermissionRequest(before));
        Assert.True(before.Denied);

        // ChooseFile leaves Camera granted. After that, a request naming video capture gets all
        // its resources, audio included, while a request for audio alone is still denied.
        ChooseFile(phone, new Page());
        var after = new PermissionRequest(resources);
        var audio = new PermissionRequest(Audio);
        phone.UI(() =>
        {
            chrome.OnPermissionRequest(after);
            chrome.OnPermissionRequest(audio);
        });
        Assert.Equal(resources, after.Granted);
        Assert.True(audio.Denied);
    }
}
