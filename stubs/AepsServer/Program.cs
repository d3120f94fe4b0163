// Stand-in for the AEPS KYC service, on loopback: it answers each KYC from the JSON that the app posts.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var listener = new HttpListener();
listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
listener.Start();
Console.WriteLine("Listening on " + string.Join(" ", listener.Prefixes));
while (true)
{
    var context = listener.GetContext();
    var kyc = new StreamReader(context.Request.InputStream).ReadToEnd();
    var answer = JsonConvert.SerializeObject(Answer(JObject.Parse(kyc)));
    Console.WriteLine($"{kyc} -> {answer}");
    context.Response.ContentType = "application/json";
    using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(answer);
}

static object Answer(JObject kyc)
{
    var aadhaarnumber = (string)kyc["aadhaarnumber"] ?? "";
    var capture = kyc["captureResponse"] as JObject;
    if (!Regex.IsMatch(aadhaarnumber, @"^\d{12}$"))
        return new { statuscode = "ERR", data = "Aadhaar number must be 12 digits" };
    if (capture == null)
        return new { statuscode = "ERR", data = "Fingerprint capture is missing" };
    var captured = (string)capture["errCode"] == "0";
    return new { statuscode = "TXN", data = new { status = captured, message = captured ? $"KYC done for Aadhaar XXXX XXXX {aadhaarnumber[8..]}" : (string)capture["errInfo"] } };
}
