// Stand-in for Mono.Android, AndroidX.AppCompat, Xamarin.Forms.Platform.Android, Xamarin.Essentials and ZXing on Android: what src/ calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Android.App
{
    public class ActivityAttribute : Attribute { public string Label, Icon, Theme; public bool MainLauncher; public Content.PM.ConfigChanges ConfigurationChanges; }
    public enum Result { Canceled = 0, Ok = -1 }
    public class Activity : Context
    {
        public (Intent Intent, int RequestCode) Started;
        public (string[] Permissions, int RequestCode)? PermissionDialog;
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
        /// <summary>
        /// Only records the intent and request code; real Android starts the activity and later
        /// calls OnActivityResult, which here waits for DispatchActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Started = (intent, requestCode);
        /// <summary>
        /// Only records the request; Android shows a system dialog and then calls
        /// OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => PermissionDialog = (permissions, requestCode);
        public void PerformCreate() => OnCreate(null);
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.Content
{
    /// <summary>
    /// Granted exists only in this stub: it holds the granted permission names, which Android keeps
    /// in the system.
    /// </summary>
    public class Context { public static readonly HashSet<string> Granted = new(); }
    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT", CategoryOpenable = "android.intent.category.OPENABLE", ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public Intent(string action = null) { Action = action; }
        public string Action { get; }
        public Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public readonly List<string> Categories = new();
        public readonly Dictionary<string, object> Extras = new();
        public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.GetValueOrDefault(name) as string;
        public void AddCategory(string category) => Categories.Add(category);
        public void SetType(string type) => Type = type;
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra("android.intent.extra.TITLE", title);
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }
    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Runtime { public class GeneratedEnumAttribute : Attribute { } }
namespace Android.Annotation { public class TargetApiAttribute : Attribute { public TargetApiAttribute(int value) { } } }
namespace Android.Provider { public static class MediaStore { public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output"; } }

namespace Android.OS
{
    public class Bundle { }
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        /// <summary>
        /// Returns a folder under EXTERNAL_STORAGE, or under the temp folder plus sdcard, instead
        /// of the device's shared storage.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? System.IO.Path.GetTempPath() + "sdcard"), type);
    }
}

namespace Android.Net
{
    public class Uri { string uri; public static Uri FromFile(Java.IO.File file) => new Uri { uri = new System.Uri(file.AbsolutePath).AbsoluteUri }; public override string ToString() => uri; }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }
    /// <summary>
    /// Show writes the text to the console, and MakeText ignores the context and duration; Android
    /// draws a toast on screen.
    /// </summary>
    public class Toast { string text; public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text }; public void Show() => Console.WriteLine("Toast: " + text); }
}

namespace Android.Webkit
{
    public interface IValueCallback { void OnReceiveValue(object value); }
    public abstract class PermissionRequest { public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE"; public abstract string[] GetResources(); public abstract void Grant(string[] resources); public abstract void Deny(); }
    public class GeolocationPermissions { public interface ICallback { void Invoke(string origin, bool allow, bool retain); } }
    public class WebChromeClient
    {
        public class FileChooserParams { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
        public virtual void OnPermissionRequest(PermissionRequest request) => request.Deny();
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
    }
    public class WebSettings
    {
        public enum PluginState { On, OnDemand, Off }
        public bool JavaScriptEnabled, DomStorageEnabled, AllowContentAccess = true, AllowUniversalAccessFromFileURLs, AllowFileAccessFromFileURLs, AllowFileAccess, GeolocationEnabled;
        public PluginState Plugins = PluginState.Off;
        public void SetPluginState(PluginState state) => Plugins = state;
        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;
    }
    public class WebView { public readonly WebSettings Settings = new(); public WebChromeClient WebChromeClient; public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client; }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
    public static class AppCompatDelegate { public const int ModeNightNo = 1; public static int DefaultNightMode; }
}

namespace Java.IO
{
    public class File
    {
        public static readonly string Separator = System.IO.Path.DirectorySeparatorChar.ToString();
        readonly string path;
        public File(string path) { this.path = path; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.path, child)) { }
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public bool Exists() => System.IO.Path.Exists(path);
        /// <summary>
        /// Returns true whenever the folder exists afterward, unlike Java, where mkdirs returns
        /// false if the folder already existed.
        /// </summary>
        public bool Mkdirs() => System.IO.Directory.CreateDirectory(path).Exists;
        public override string ToString() => path;
    }
}

namespace Xamarin.Forms
{
    public class ExportRendererAttribute : HandlerAttribute { public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { } }

    public static class Forms
    {
        public static Context Context;

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Services.main = SynchronizationContext.Current;
            Device.PlatformServices = DispatchProxy.Create<IPlatformServices, Services>();
            DependencyService.RegisterSingleton(DispatchProxy.Create<ISystemResourcesProvider, Services>());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        // What the Forms core asks of the platform here.
        class Services : DispatchProxy
        {
            internal static SynchronizationContext main;
            /// <summary>
            /// Only these platform members work; any other throws NotSupportedException, and the
            /// platform and theme are fixed at Android and Light.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "BeginInvokeOnMainThread" => Post((Action)args[0]),
                "GetAssemblies" => AppDomain.CurrentDomain.GetAssemblies(),
                "get_RuntimePlatform" => Device.Android,
                "get_RequestedTheme" => OSAppTheme.Light,
                "GetSystemResources" => new ResourceDictionary(),
                _ => throw new NotSupportedException(method.Name)
            };
            static object Post(Action action) { main.Post(_ => action(), null); return null; }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable { void SetElement(VisualElement element); }
    public class ElementChangedEventArgs<TElement> : EventArgs { }

    public static class Platform
    {
        internal static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new();
        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.GetValueOrDefault(element);
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected void LoadApplication(Application application)
        {
            // Alerts are printed and answered with false at once, instead of being shown as
            // dialogs.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => { Console.WriteLine($"Alert: {alert.Title} {alert.Message} [{alert.Cancel}]"); alert.SetResult(false); });
            Render(application.MainPage);
        }

        void Render(VisualElement element)
        {
            element.IsPlatformEnabled = true;
            if (Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, this) is IVisualElementRenderer renderer)
                (Platform.renderers[element] = renderer).SetElement(element);
            foreach (VisualElement child in ((IElementController)element).LogicalChildren) Render(child);
        }
    }

    public class WebViewRenderer : IVisualElementRenderer
    {
        public WebViewRenderer(Context context) { }
        public global::Android.Webkit.WebView Control { get; private set; }
        /// <summary>
        /// Each call makes a new native WebView, and the event args carry no old or new element,
        /// unlike Xamarin.Forms.
        /// </summary>
        public void SetElement(VisualElement element) { Control = new global::Android.Webkit.WebView(); OnElementChanged(new ElementChangedEventArgs<WebView>()); }
        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }
    }
}

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Granted }
    public enum DevicePlatform { Android, iOS }
    public static class DeviceInfo { public static DevicePlatform Platform => DevicePlatform.Android; }

    public static class Platform
    {
        internal static Android.App.Activity activity;
        internal static TaskCompletionSource<bool> request;
        public static void Init(Android.App.Activity activity, Bundle bundle) => Platform.activity = activity;
        /// <summary>
        /// Ignores its arguments and only completes the pending request, if there is one.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) => request?.TrySetResult(true);
    }

    public static class Permissions
    {
        public class Camera { }
        public class LocationWhenInUse { }
        public class StorageWrite { }
        static string Name<T>() => "android.permission." + (typeof(T) == typeof(Camera) ? "CAMERA" : typeof(T) == typeof(StorageWrite) ? "WRITE_EXTERNAL_STORAGE" : "ACCESS_FINE_LOCATION");
        public static Task<PermissionStatus> CheckStatusAsync<T>() => Task.FromResult(Context.Granted.Contains(Name<T>()) ? PermissionStatus.Granted : PermissionStatus.Denied);
        public static bool ShouldShowRationale<T>() => false;

        public static async Task<PermissionStatus> RequestAsync<T>()
        {
            if (await CheckStatusAsync<T>() == PermissionStatus.Granted)
                return PermissionStatus.Granted;
            Platform.request = new TaskCompletionSource<bool>();
            Platform.activity.RequestPermissions(new[] { Name<T>() }, 0);
            await Platform.request.Task;
            return await CheckStatusAsync<T>();
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android { public static class Platform { public static void Init() { } } }
