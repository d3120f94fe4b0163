/*
 * End-to-end tests that run the Launcher and AepsServer builds as child processes with dotnet,
 * drive the phone through its standard input, and check what it prints. Each process gets AEPS_URL
 * and an EXTERNAL_STORAGE temp folder, and that folder is shared by every test in the class.
 * Standard input is closed after the commands, so the Launcher ends and its whole output can be
 * read. The last test instead launches the app in this process and checks that an activity result
 * reaches the callback registered with its request code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using App2.Droid;
using Xunit;

public class JobTests
{
    static readonly string storage = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Runs a sibling build's dll from the test output folder, with both streams redirected so the
    /// test can type commands and read output.
    /// </summary>
    static Process Start(string program, string arguments, string aepsurl = "")
    {
        var info = new ProcessStartInfo("dotnet", $"{AppContext.BaseDirectory}{program}.dll {arguments}") { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["AEPS_URL"] = aepsurl;
        info.Environment["EXTERNAL_STORAGE"] = storage;
        return Process.Start(info);
    }

    static string Launch(string commands, string aepsurl = "")
    {
        using var phone = Start("Launcher", "", aepsurl);
        phone.StandardInput.Write(commands);
        phone.StandardInput.Close();
        return phone.StandardOutput.ReadToEnd();
    }

    /// <summary>
    /// Binding port 0 lets the OS pick an unused loopback port, which is then released for the
    /// server to take.
    /// </summary>
    static string FreeAddress()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/";
    }

    [Fact]
    public void LaunchShowsBothPagesAndTheRendererSetsUpTheWebView()
    {
        // With no commands the Launcher only prints the page tree: the web tab with about:blank,
        // its native WebView settings and chrome client, then the KYC tab.
        Assert.Matches("ContentPage \"Web\"\n    WebView about:blank\n.*\\{\"JavaScriptEnabled\":true,\"DomStorageEnabled\":true,.*\"GeolocationEnabled\":true,\"Plugins\":\"On\"}, chrome client MyWebChromeClient\n  AEPSKYC", Launch(""));
    }

    [Theory]
    [InlineData("123456789012", "ok", "Toast: Success\nAlert: Success ! KYC done for Aadhaar XXXX XXXX 9012 [OK]", "{\"aadhaarnumber\":\"123456789012\",\"captureResponse\":{\"ci\":")]
    [InlineData("12345678901", "ok", "Alert: Error ! Aadhaar number must be 12 digits [OK]", "{\"aadhaarnumber\":\"12345678901\"")]
    [InlineData("123456789012", "poor", "Alert: Failed ! Poor quality capture [OK]", "\"errCode\":\"730\",\"errInfo\":\"Poor quality capture\"")]
    [InlineData("123456789012", "cancel Device not ready", "Toast: Fingerprint capture failed: Device not ready\n", "")]
    [InlineData("123456789012", "ok", "Toast: Success\nAlert: Exception ! Connection refused", "", false)]
    public void KycShowsTheServiceAnswer(string aadhaarnumber, string capture, string shown, string posted, bool serverUp = true)
    {
        var address = FreeAddress();
        using var server = Start("AepsServer", address);
        // Waits for the server's "Listening on" line, so the app posts only once the server
        // accepts requests.
        server.StandardOutput.ReadLine();
        if (!serverUp) { server.Kill(); server.WaitForExit(); }
        // "kyc" fills the entry and taps the button; "rd" answers the fingerprint capture as ok,
        // poor, or cancel with an error text.
        var output = Launch($"kyc {aadhaarnumber}\nrd {capture}\n", address + "kyc");
        server.Kill();
        var log = server.StandardOutput.ReadToEnd();
        Assert.Contains(shown, output);
        // The server log is empty exactly when nothing should be posted; for example, a cancelled
        // capture never reaches the server.
        Assert.Equal(posted == "", log == "");
        Assert.Contains(posted, log);
    }

    [Theory]
    [InlineData("gallery {0}/picked.jpg", "[file://{0}/picked.jpg]")]
    [InlineData("photo", "[file://{0}/Pictures/MyAppFolder/IMG_")]
    [InlineData("cancel", "null")]
    public void FileInputGetsTheGalleryFileThePhotoOrNull(string answer, string expected)
    {
        // Creates the file that the gallery case picks, so the returned URI points at something
        // real.
        File.WriteAllText(Path.Combine(storage, "picked.jpg"), "");
        var received = Regex.Match(Launch($"file\n{string.Format(answer, storage)}\n"), "Page received: (.*)").Groups[1].Value;
        Assert.StartsWith(string.Format(expected, storage), received);
        // Any URI the page receives must point at an existing file; only the cancel case may give
        // null.
        Assert.True(received == "null" || File.Exists(new Uri(received.Trim('[', ']')).LocalPath));
    }

    [Fact]
    public void CameraIsGrantedOnlyOnceTheAppHoldsItsPermission()
    {
        // The first camera request is denied because the app lacks CAMERA; after "grant camera"
        // adds android.permission.CAMERA, the second is granted.
        Assert.Contains("Camera request denied\nCamera request granted: android.webkit.resource.VIDEO_CAPTURE\n", Launch("camera\ngrant camera\ncamera\n"));
    }

    [Theory]
    [InlineData("allow", "True")]
    [InlineData("deny", "False")]
    public void LocationAnswerReachesThePage(string answer, string allowed)
    {
        // The location prompt raises a fine-location permission dialog, and the answer reaches the
        // page's geolocation callback, with retain always false.
        Assert.Contains($"Permission dialog: android.permission.ACCESS_FINE_LOCATION\nGeolocation callback: (https://page.test, {allowed}, False)", Launch($"location https://page.test\n{answer}\n"));
    }

    [Fact]
    public void StartActivityHandsTheResultToItsCallback()
    {
        // Creates and starts the main launcher activity in this test process before it is used.
        new Program().Launch();
        var data = new Intent();
        object received = null;
        MainActivity.Instance.StartActivity(new Intent("pick"), 7, (requestCode, resultCode, intent) => received = (requestCode, resultCode, intent));
        MainActivity.Instance.DispatchActivityResult(7, Result.Ok, data);
        Assert.Equal((7, Result.Ok, data), received);
    }
}
