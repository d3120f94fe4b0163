using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class JobTests
{
    static readonly string storage = Directory.CreateTempSubdirectory().FullName;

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

    [Fact]
    public void LaunchShowsBothPagesAndTheRendererSetsUpTheWebView()
    {
        Assert.Matches("ContentPage \"Web\"\n    WebView about:blank\n.*\\{\"JavaScriptEnabled\":true,\"DomStorageEnabled\":true,.*\"GeolocationEnabled\":true,\"Plugins\":\"On\"}, chrome client MyWebChromeClient\n  AEPSKYC", Launch(""));
    }
}
