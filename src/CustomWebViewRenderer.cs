/*
 * Replaces the Android renderer for Xamarin.Forms WebView. Each time an element is attached, the
 * native view gets JavaScript, DOM storage, content and file access, plugins and geolocation
 * switched on. A MyWebChromeClient built from the main activity then handles the page's file
 * chooser, camera and location prompts.
 */
using Android.Content;
using Android.Webkit;
using App2.Droid;
using App2;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(CustomWebViewRenderer))]
namespace App2.Droid
{
    public class CustomWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        private readonly Context _context;

        public CustomWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            MainActivity mainActivity;

            // The global Forms context is cast to MainActivity, so this throws
            // InvalidCastException if that context is any other activity.
            mainActivity = (MainActivity)Xamarin.Forms.Forms.Context;

            Control.Settings.JavaScriptEnabled = true;

            Control.Settings.DomStorageEnabled = true;
            Control.Settings.AllowContentAccess = true;
            // File URLs may not read other files or other origins, while general file access stays
            // enabled on the next line.
            Control.Settings.AllowUniversalAccessFromFileURLs = false;
            Control.Settings.AllowFileAccessFromFileURLs = false;
            Control.Settings.AllowFileAccess = true;
            Control.Settings.SetPluginState(WebSettings.PluginState.On);
            Control.Settings.SetGeolocationEnabled(true);

            MyWebChromeClient wc = new MyWebChromeClient(mainActivity);

            Control.SetWebChromeClient(wc);
        }
    }
}
