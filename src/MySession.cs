/*
 * Holds the KYC service URL, taken from AEPS_URL or a local default.
 */
using System;

namespace App2
{
    public class MySession
    {
        public string aepsurl = Environment.GetEnvironmentVariable("AEPS_URL") ?? "http://127.0.0.1:5080/kyc";
    }
}
