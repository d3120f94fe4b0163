// Stand-in for the phone: launches the app as Android does, shows it, and plays the user, WebView, gallery, camera and RD service.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Webkit;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;

public class Program : SynchronizationContext, IValueCallback, GeolocationPermissions.ICallback
{
    readonly BlockingCollection<Action> queue = new();
    int busy;
    Activity activity;
    Intent shown;
    Android.Webkit.WebView web;

    public static void Main()
    {
        var phone = new Program();
        SetSynchronizationContext(phone);
        phone.Launch();
        for (string line; (line = Console.ReadLine()) != null; phone.Pump())
        {
            var words = line.Split(' ', 2);
            phone.Run(words[0], words.Length > 1 ? words[1] : "");
        }
    }

    // The main thread: a command waits for the app unless the app waits for the user.
    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
    public override void OperationStarted() => busy++;
    public override void OperationCompleted() => busy--;

    /// <summary>
    /// Unlike a looper, the queue is drained only between console commands, and it blocks while
    /// async operations are open and no permission dialog waits.
    /// </summary>
    void Pump()
    {
        while (queue.TryTake(out var work, busy > 0 && activity.PermissionDialog == null ? -1 : 0)) work();
        if (activity.Started.Intent != shown)
            Console.WriteLine($"Started for result {activity.Started.RequestCode}: {(shown = activity.Started.Intent).Action} {shown.GetStringExtra("PID_OPTIONS")}");
        if (activity.PermissionDialog is var (permissions, _))
            Console.WriteLine("Permission dialog: " + string.Join(", ", permissions));
    }

    public void Launch()
    {
        // Picks the first type in the app's assembly marked MainLauncher and creates it by
        // reflection, where Android starts the launcher activity named in the manifest.
        activity = (Activity)Activator.CreateInstance(typeof(App2.App).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        activity.PerformCreate();
        Show(Xamarin.Forms.Application.Current.MainPage, "");
    }

    void Show(VisualElement element, string indent)
    {
        Console.WriteLine(indent + element.GetType().Name + (element is Page page ? $" \"{page.Title}\"" : "") + (element.GetValue(Xamarin.Forms.WebView.SourceProperty) is UrlWebViewSource source ? " " + source.Url : ""));
        if (Xamarin.Forms.Platform.Android.Platform.GetRenderer(element) is Xamarin.Forms.Platform.Android.WebViewRenderer renderer)
            Console.WriteLine($"{indent}  native WebView settings {JsonConvert.SerializeObject((web = renderer.Control).Settings, new StringEnumConverter())}, chrome client {web.WebChromeClient?.GetType().Name}");
        foreach (VisualElement child in ((IElementController)element).LogicalChildren) Show(child, indent + "  ");
    }

    void Run(string command, string arg)
    {
        switch (command)
        {
            case "kyc":
                var page = Xamarin.Forms.Application.Current.MainPage;
                Find<Entry>(page).Text = arg;
                ((IButtonController)Find<Button>(page)).SendClicked();
                break;
            case "rd": Answer(arg.StartsWith("cancel") ? Result.Canceled : Result.Ok, Capture(arg)); break;
            case "file": web.WebChromeClient.OnShowFileChooser(web, this, null); break;
            case "gallery": Answer(Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(arg)) }); break;
            case "photo":
                var output = ((Intent[])shown.Extras[Intent.ExtraInitialIntents])[0].Extras[Android.Provider.MediaStore.ExtraOutput];
                // Writes four fixed bytes to the output path the app asked for, where a camera app
                // would save the photo.
                System.IO.File.WriteAllBytes(new Uri(output.ToString()).LocalPath, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                Answer(Result.Ok, null);
                break;
            case "cancel": Answer(Result.Canceled, null); break;
            case "camera": web.WebChromeClient.OnPermissionRequest(new CameraRequest()); break;
            case "grant": Context.Granted.Add("android.permission." + arg.ToUpperInvariant()); break;
            case "location": web.WebChromeClient.OnGeolocationPermissionsShowPrompt(arg, this); break;
            case "allow":
            case "deny":
                var (permissions, requestCode) = activity.PermissionDialog.Value;
                activity.PermissionDialog = null;
                if (command == "allow") Context.Granted.UnionWith(permissions);
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => command == "allow" ? Permission.Granted : Permission.Denied).ToArray());
                break;
            default: Console.WriteLine("Unknown command: " + command); break;
        }
    }

    static T Find<T>(Element element) where T : Element => element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);

    void Answer(Result resultCode, Intent data)
    {
        var requestCode = activity.Started.RequestCode;
        activity.Started = default;
        shown = null;
        activity.DispatchActivityResult(requestCode, resultCode, data);
    }

    // The RD service: a PID block for the PID_OPTIONS asked, one of a poor capture, or Canceled with an error.
    Intent Capture(string answer)
    {
        if (answer.StartsWith("cancel"))
            return new Intent().PutExtra("Error", answer.Substring(6).Trim());
        var opts = XElement.Parse(shown.GetStringExtra("PID_OPTIONS")).Element("Opts");
        // The quality figures are fixed for each answer rather than measured.
        var resp = answer == "poor" ? "730\" errInfo=\"Poor quality capture\" nmPoints=\"9\" qScore=\"21" : "0\" errInfo=\"Capture Success\" nmPoints=\"38\" qScore=\"78";
        return new Intent().PutExtra("PID_DATA", $"<PidData><Resp errCode=\"{resp}\" fCount=\"{opts.Attribute("fCount").Value}\" fType=\"{opts.Attribute("fType").Value}\" />"
            + $"<DeviceInfo dpId=\"LAUNCHER\" rdsId=\"LAUNCHER.RD\" rdsVer=\"1.0\" mi=\"STANDIN\" mc=\"{Random(48)}\" dc=\"{Guid.NewGuid()}\" />"
            + $"<Skey ci=\"{DateTime.Today.AddYears(1):yyyyMMdd}\">{Random(256)}</Skey><Hmac>{Random(48)}</Hmac><Data type=\"X\">{Random(96)}</Data></PidData>");
    }

    static string Random(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes));

    public void OnReceiveValue(object value) => Console.WriteLine("Page received: " + (value is Android.Net.Uri[] uris ? $"[{string.Join<Android.Net.Uri>(", ", uris)}]" : "null"));
    public void Invoke(string origin, bool allow, bool retain) => Console.WriteLine($"Geolocation callback: ({origin}, {allow}, {retain})");

    class CameraRequest : PermissionRequest
    {
        public override string[] GetResources() => new[] { ResourceVideoCapture };
        public override void Grant(string[] resources) => Console.WriteLine("Camera request granted: " + string.Join(", ", resources));
        public override void Deny() => Console.WriteLine("Camera request denied");
    }
}
