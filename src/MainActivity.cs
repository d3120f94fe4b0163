/*
 * Hosts the Forms app as its launcher activity and routes the results of the activities it starts.
 * When a web page opens a file chooser, MyWebChromeClient stores the page's callback in a static
 * field and launches a gallery or camera chooser under PHOTO_REQUEST; OnActivityResult then hands
 * the picked URI, or the prepared camera file URI, back to that callback. An "allowFingerPrint"
 * message carries a JSON string, which is stored before a capture intent is started under
 * fingerprintstatus. The XML that comes back is converted to JSON, merged into the stored object
 * and posted, and the outcome is shown as an alert.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using System;
using Android.Content;
using AndroidX.AppCompat.App;
using Android.Webkit;
using Android.Provider;
using Android.Widget;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using App2.Droid;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace App2.Droid
{
    [Activity(Label = "Cyteria", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity 
        {

         /// <summary>
         /// Request code for the file-chooser launch; OnActivityResult matches on it.
         /// </summary>
         public static int PHOTO_REQUEST = 10023;
         /// <summary>
         /// Pending file-chooser callback, set by MyWebChromeClient.OnShowFileChooser and reset to
         /// null after each delivery, so one chooser is never answered twice.
         /// </summary>
         public static  IValueCallback mUploadCallbackAboveL;
        /// <summary>
        /// File URI the camera is asked to write to; it is reported to the chooser callback when a
        /// PHOTO_REQUEST result arrives without a data URI.
        /// </summary>
        public static Android.Net.Uri imageUri;
        /// <summary>
        /// Set in OnCreate; MyWebChromeClient starts its chooser through this instance.
        /// </summary>
        public static MainActivity Instance;


        public static IValueCallback mUploadMessage;
        public static int FILECHOOSER_RESULTCODE = 1;
        /// <summary>
        /// Request code for the capture activity; it is also excluded from the generic file-pick
        /// branch of OnActivityResult.
        /// </summary>
        public static int fingerprintstatus = 1001;

        /// <summary>
        /// One-shot handler set by StartActivity; it is invoked for the next result of any request
        /// code and then cleared.
        /// </summary>
        System.Action<int, Result, Intent> resultCallbackvalue;




        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forces light mode before the base class creates any views.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            base.OnCreate(savedInstanceState);

            // Set before LoadApplication so that pages and renderers created while the app loads
            // can reach this activity.
            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);


            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The payload from AEPSKYC is passed on unparsed; authenticate_api later deserializes
            // it as AepsBIOMATRICKYC.
            MessagingCenter.Subscribe<AEPSKYC, string>(this, "allowFingerPrint" , (obj, item) => 
            {
               allowFingerPrint(item.ToString());
            });

           

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
          // Essentials completes its pending permission requests from these results, so they must
          // be forwarded before the base call.
          Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

          base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        }


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            // The registered callback sees every result first, and the built-in handling below
            // still runs afterwards.
            resultCallbackvalue?.Invoke(requestCode, resultCode, intent);
            resultCallbackvalue = null;
           // A successful result that carries a data URI, from any request other than the capture,
           // is treated as a file pick, such as a gallery selection under PHOTO_REQUEST. A camera
           // shot returns no data and falls through to the PHOTO_REQUEST branch instead.
           if( resultCode == Result.Ok && requestCode != fingerprintstatus && intent?.Data != null)
            {

                // With no pending chooser callback, the picked URI is dropped.
                if (intent != null && intent.Data != null && mUploadCallbackAboveL == null)
                {

                    return;

                }

                Android.Net.Uri dataUri = null;



                if (intent != null && resultCode == Result.Ok)
                {
                    dataUri = intent.Data;


                }


                mUploadCallbackAboveL.OnReceiveValue(new Android.Net.Uri[] { dataUri });

                mUploadCallbackAboveL = null;


            }else if(requestCode == PHOTO_REQUEST)
            {
                // Reached for a PHOTO_REQUEST that was cancelled or returned no data URI; the
                // helper reports either the camera file or null.
                if (mUploadCallbackAboveL != null)
                {
                    onActivityResultAboveL(requestCode, resultCode, intent);
                }


            }
            else if(requestCode==fingerprintstatus)
            {
                if (resultCode == Result.Ok)
                {
                    // The capture app returns its result as an XML string in the PID_DATA extra.
                    String result = intent.GetStringExtra("PID_DATA");
                    Toast.MakeText(this , "Success", ToastLength.Long).Show();
                    XmlDocument xmlDoc = new XmlDocument();
                    // With a null resolver, LoadXml does not fetch external DTDs or entities.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(result);
                   // SerializeXmlNode turns attributes into "@name" keys and element text into
                   // "#text" keys; authenticate_api strips these markers before reading fields.
                   var content = JsonConvert.SerializeXmlNode(xmlDoc);
                    authenticate_api(content);
                }
                else
                {
                    // On failure the capture app may still send an Error extra; a missing intent
                    // shows only the message prefix.
                    if (intent != null)
                    {
                        String errMsg = intent.GetStringExtra("Error");
                        Toast.MakeText(this, "Fingerprint capture failed: " +errMsg  , ToastLength.Long).Show();

                    }
                    else
                    {
                        Toast.MakeText(this, "Fingerprint capture failed: " , ToastLength.Long).Show();


                    }

                }
            }
        }

        /// <summary>
        /// JSON payload from the last "allowFingerPrint" message. It is kept until the capture
        /// result arrives, when authenticate_api deserializes it and attaches the capture data.
        /// </summary>
        public string userfingerdata = "";


        void allowFingerPrint(string data)
        {
            userfingerdata = data;
            // Implicit intent action. If no installed app handles it, StartActivityForResult
            // throws ActivityNotFoundException, which the catch below shows as a toast.
            string PACKAGE_RDSERVICE = "in.gov.uidai.rdservice.fp.CAPTURE";
            try
            {
                // Capture options XML, sent unchanged as the PID_OPTIONS extra.
                string PID_OPTIONS = "<PidOptions ver=\"1.0\">" + " " + "<Opts fCount=\"1\" fType=\"2\" iCount=\"0\" pCount=\"0\" format=\"0\" pidVer=\"2.0\" timeout=\"10000\" wadh=\"E0jzJ/P8UopUHAieZn8CKqS4WPMi5ZSYXgfnlfkWjrc=\" posh=\"UNKNOWN\" env=\"P\" />" + " " + "<CustOpts><Param name=\"mantrakey\" value=\"\" /></CustOpts>" + " " + "</PidOptions>";



                Intent intents = new Intent(PACKAGE_RDSERVICE);
                intents.PutExtra("PID_OPTIONS", PID_OPTIONS);
                StartActivityForResult(intents, fingerprintstatus);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }

        }



        /// <summary>
        /// Because the method is async void, callers cannot await it or observe its failures, so
        /// every exception is caught here and shown as an alert.
        /// </summary>
        public async void authenticate_api(string json)
        {
            try
            {
                var session = new MySession();

                var captureResponse = new CaptureResponse();



                // Stripping the markers turns keys such as "@ci" and "#text" into "ci" and "text",
                // which are the names the lookups below use.
                json = json.Replace("@", "").Replace("#", "");


                JObject o = JObject.Parse(json);

                // These lookups use plain indexers, so a missing node gives null and the chained
                // access throws, landing in the catch. Lookups written with ?. instead yield null
                // when the key is absent.
                captureResponse.ci = o["PidData"]["Skey"]["ci"].ToString();
                captureResponse.dc = o["PidData"]["DeviceInfo"]["dc"].ToString();
                captureResponse.dpID = o["PidData"]["DeviceInfo"]["dpId"].ToString();
                captureResponse.errCode = o["PidData"]["Resp"]["errCode"].ToString();
                captureResponse.errInfo = o["PidData"]["Resp"]["errInfo"].ToString();
                captureResponse.fCount = o["PidData"]["Resp"]["fCount"].ToString();
                captureResponse.fType = o["PidData"]["Resp"]["fType"].ToString();
                captureResponse.hmac = o["PidData"]["Hmac"].ToString();
                captureResponse.iCount = o["PidData"]["Resp"]["iCount"]?.ToString();
                captureResponse.iType = o["PidData"]["Resp"]["iType"]?.ToString();
                captureResponse.mc = o["PidData"]["DeviceInfo"]["mc"].ToString();
                captureResponse.mi = o["PidData"]["DeviceInfo"]["mi"].ToString();
                captureResponse.nmPoints = o["PidData"]["Resp"]["nmPoints"].ToString();
                captureResponse.pCount = o["PidData"]["Resp"]["pCount"]?.ToString();
                captureResponse.Piddata = o["PidData"]["Data"]["text"].ToString();
                captureResponse.PidDatatype = o["PidData"]["Data"]["type"].ToString();
                captureResponse.pType = o["PidData"]["Resp"]["pType"]?.ToString();
                captureResponse.qScore = o["PidData"]["Resp"]["qScore"].ToString();
                captureResponse.rdsID = o["PidData"]["DeviceInfo"]["rdsId"].ToString();
                captureResponse.rdsVer = o["PidData"]["DeviceInfo"]["rdsVer"].ToString();
                captureResponse.sessionKey = o["PidData"]["Skey"]["text"].ToString();



                // The stored message JSON supplies the request body; the capture data is attached
                // as captureResponse before the body is posted to session.aepsurl.
                var aepmdata = JsonConvert.DeserializeObject<AepsBIOMATRICKYC>(userfingerdata);

                aepmdata.captureResponse = captureResponse;

                string result = await APIController.CallAPI_POSTMethod(session.aepsurl, JsonConvert.SerializeObject(aepmdata));

                JObject response = JObject.Parse(result);




                // Only the TXN and ERR status codes are handled; any other code ends without an
                // alert. For TXN, data.status is parsed as a boolean to choose between the Success
                // and Failed titles, with data.message as the text.
                if (response["statuscode"].ToString() == "TXN")
                {
                    if (response["data"] != null)
                    {

                        if (Convert.ToBoolean(response["data"]["status"].ToString()))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success !", response["data"]["message"].ToString(), "OK");


                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Failed !", response["data"]["message"].ToString(), "OK");




                        }
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Failed !", null, "OK");

                    }
                }
                if (response["statuscode"].ToString() == "ERR")
                {
                    // For ERR, the whole data token is shown as the message.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error !", response["data"].ToString(), "OK");

                }


            }

            catch (Exception e)
            {
                // Any parse, network or missing-key error ends here.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception !", e.Message, "OK");


            }

        }


        /// <summary>
        /// Called only for PHOTO_REQUEST. On Ok it reports the camera output URI set in
        /// OnShowFileChooser; otherwise it passes null, which tells the web view the pick was
        /// cancelled.
        /// </summary>
        void onActivityResultAboveL(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != PHOTO_REQUEST || mUploadCallbackAboveL == null)
            {

                return;

            }

            

                Android.Net.Uri[] dataUris = null;



                if (resultCode == Result.Ok )
                   {
                    dataUris = new Android.Net.Uri[] { imageUri };
                    }




                mUploadCallbackAboveL.OnReceiveValue(dataUris);
                    // Cleared so that each chooser gets exactly one answer.
                    mUploadCallbackAboveL = null;
        }



        /// <summary>
        /// Only the latest registration is kept, so starting a second request before the first
        /// result arrives replaces the earlier callback.
        /// </summary>
        public void StartActivity(Intent intent, int requestCode, System.Action<int, Result, Intent> resultCallback)
        {
            resultCallbackvalue = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

    }




    /// <summary>
    /// Answers the web view's file chooser, camera and geolocation prompts, sharing state with
    /// MainActivity through its static fields.
    /// </summary>
    public class MyWebChromeClient : WebChromeClient
    {
        private Activity mActivity;
        public MyWebChromeClient(Activity activity)
        {
            mActivity = activity;
        }
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
        {
            // Stored before launching so that OnActivityResult can answer it once a result
            // arrives.
            MainActivity.mUploadCallbackAboveL = filePathCallback;

            Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            // The camera target is a new file under Pictures/MyAppFolder in public external
            // storage; the current tick count in the name gives each capture a distinct file.
            Java.IO.File imageStorageDir = new Java.IO.File(
              Android.OS.Environment.GetExternalStoragePublicDirectory(
                  Android.OS.Environment.DirectoryPictures)
              , "MyAppFolder");
            if (!imageStorageDir.Exists())
            {
                imageStorageDir.Mkdirs();
            }
            Java.IO.File file = new Java.IO.File(imageStorageDir + Java.IO.File.Separator + "IMG_"
              + DateTime.Now.Ticks.ToString() + ".jpg");
            MainActivity.imageUri = Android.Net.Uri.FromFile(file);
            Intent intentCamera = new Intent(MediaStore.ActionImageCapture);
            intentCamera.PutExtra(MediaStore.ExtraOutput, MainActivity.imageUri);
            intentCamera.PutExtra("android.intent.extras.CAMERA_FACING" , 1 );
            Intent intentGal = new Intent(Intent.ActionGetContent);
            intentGal.AddCategory(Intent.CategoryOpenable);
            intentGal.SetType("image/*");
            // The chooser's main option is a gallery pick of images, with the camera intent added
            // as an extra initial option, so both paths end under PHOTO_REQUEST.
            Intent chooser = Intent.CreateChooser(intentGal, "Choose image");
            chooser.PutExtra(Intent.ExtraInitialIntents, new Intent[] { intentCamera });
         
            MainActivity.Instance.StartActivityForResult(chooser, MainActivity.PHOTO_REQUEST);
            // Returning true tells the web view that the callback will be invoked later.
            return true;
        }

        [Android.Annotation.TargetApi(21)]
        public override void OnPermissionRequest(PermissionRequest request)
        {
            // Only the first video-capture resource is decided here: the request is granted when
            // the app already holds camera permission and denied otherwise. A grant covers video
            // capture alone, even if other resources were asked for, and requests without video
            // capture go to the base handler.
            foreach (var res in request.GetResources())
            {

                if (res.Equals(PermissionRequest.ResourceVideoCapture, StringComparison.OrdinalIgnoreCase))
                {
                    // Camera permission is only checked here, never requested.
                    PermissionStatus permissionCheck = Permissions.CheckStatusAsync<Permissions.Camera>().Result;

                    if (permissionCheck != PermissionStatus.Granted)
                    {
                        request.Deny();
                        return;
                    }
                    else
                    {
                        request.Grant(new string[] { PermissionRequest.ResourceVideoCapture });
                        return;
                    }
                }
            }

            base.OnPermissionRequest(request);
        }

        /// <summary>
        /// Returns Granted at once if already held. Otherwise it asks the user, except on iOS after
        /// a denial, where the current status is returned as is.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }


            Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            return status;
        }


        /// <summary>
        /// After the permission flow, the page's origin is given location access only when the app
        /// holds it; false as the last argument means the choice is not retained.
        /// </summary>
        public override async void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            var check = await CheckAndRequestLocationPermission();

            base.OnGeolocationPermissionsShowPrompt(origin, callback);
            callback.Invoke(origin, check == PermissionStatus.Granted, false);
        }

    }
}
