/*
 * Fields of a fingerprint capture result, serialized by field name into the KYC request.
 */
namespace App2
{
    public class CaptureResponse
    {
        public string ci, dc, dpID, errCode, errInfo, fCount, fType, hmac, iCount, iType, mc, mi, nmPoints, pCount, Piddata, PidDatatype, pType, qScore, rdsID, rdsVer, sessionKey;
    }
}
