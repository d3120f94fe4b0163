/*
 * Page with an Aadhaar number entry and a button whose tap sends the number, serialized as JSON,
 * through MessagingCenter under the message "allowFingerPrint".
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace App2
{
    public class AEPSKYC : ContentPage
    {
        Entry aadhaarnumber = new Entry { Placeholder = "Aadhaar number" };

        public AEPSKYC()
        {
            Title = "AEPS KYC";
            var capture = new Button { Text = "Capture fingerprint" };
            // captureResponse is left null at this point.
            capture.Clicked += (s, e) => MessagingCenter.Send(this, "allowFingerPrint", JsonConvert.SerializeObject(new AepsBIOMATRICKYC { aadhaarnumber = aadhaarnumber.Text }));
            Content = new StackLayout { Children = { aadhaarnumber, capture } };
        }
    }
}
