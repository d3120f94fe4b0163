/*
 * Request body for a KYC: the Aadhaar number plus the fingerprint capture result.
 */
namespace App2
{
    public class AepsBIOMATRICKYC
    {
        public string aadhaarnumber;
        public CaptureResponse captureResponse;
    }
}
