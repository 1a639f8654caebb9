/*
 * Downloads a signed announcement token for a language, checks its RSA signature, and returns the
 * title of the greeting that is active now, or an empty string. GetGreeting calls
 * GetGreetingFromServer, which builds the address from the web API region, a debug marker file and
 * the language code, then passes the response body to Decrypt. Decrypt builds the shared RSA key
 * and validation parameters on its first call and returns the AnnouncementData claim as JSON text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Storage;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace TaldeNo.Managers
{
    public class GreetingManager
    {

        /// <summary>
        /// Placeholders: {0} is the region suffix, {1} is Debug or Release, and {2} is the language
        /// code. GetGreetingFromServer fills them in.
        /// </summary>
        private static readonly string ServerUrl = @"https://updates{0}.example/pub/APService/Notebook/Promotion/{1}/Announcement/Announcement_{2}.jwt";
        /// <summary>
        /// When a file with this name exists in the app's local folder, the Debug folder on the
        /// server is used instead of Release.
        /// </summary>
        private static readonly string DebugFileName = "Greeting_debug.txt";

        private static readonly string XML_PUB_KEY = @"<RSAKeyValue><Modulus>z+i1gK+nmRd73YOCkdC22G6Edo6jy4uQaV6se8f6k8bK/K9wskxfutK/Z7pX4lGGn/992c3gYuo6HPjSFjp+xGuIpRVZwzjCrt0pXfD/ybEp2QEcoZLG0vVWEroHyv9kKd4eFPuVEP1W/416LPFBiF1CZc/m+3Y+nsZBV7/+GsjyjKlssOkaimU5mxFK5GuEPNHuMwkUr/3B/dD6mXZIy0ykkh8qC45owv3y9hMBy23xNSTK7d7rqQMa8NVpX6S5WaDz2iiz0XABteA+S/O2vDvj12fBEa1t4EztD6lCeaefLIAq/La+mNiWbr9yy9oRrvL1l3CXrA1vUMmYTRXwVQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Both are created on the first Decrypt call and reused by every later call.
        /// </summary>
        private static RSACryptoServiceProvider RSA;
        private static TokenValidationParameters ValidationParameters;

        public static string GetGreeting(string languageCode)
        {
            string result = "";
            try
            {
                string announcementJson = GetGreetingFromServer(languageCode);
                if (announcementJson != null)
                {
                    JArray data = JsonConvert.DeserializeObject<JArray>(announcementJson);
                    for (var i = 0; i < data.Count; i++)
                    {
                        string category = (string)data[i]["Category"];
                        // The first Greeting entry whose date window contains the current local
                        // time wins, and both bounds are exclusive. Dates are parsed with en-US
                        // rules, so the user's locale does not change how they are read. Example:
                        // an entry whose EndDate equals the current time is skipped.
                        if (category == "Greeting" &&
                            DateTime.Now > DateTime.Parse((string)data[i]["StartDate"], new CultureInfo("en-US")) &&
                            DateTime.Now < DateTime.Parse((string)data[i]["EndDate"], new CultureInfo("en-US")))
                        {
                            // Only the first element of AnnContexts is read. A missing field
                            // throws, the exception is caught below, and the result stays empty.
                            result = ((JArray)data[i]["AnnContexts"])[0]["Title"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetGreeting");
            }
            return result;
        }

        private static string GetGreetingFromServer(string languageCode)
        {
            try
            {
                string regionCode = (GlobalVariable.currentWebApiRegion == "CN") ? ".cn" : "";
                string buildFolder = File.Exists(Path.Combine(ApplicationData.Current.LocalFolder.Path, DebugFileName)) ? "Debug" : "Release";
                var webRequest = (HttpWebRequest)WebRequest.Create(string.Format(ServerUrl, regionCode, buildFolder, languageCode));
                webRequest.Method = "GET";
                // The timeout is in milliseconds, so the request gives up after ten seconds and
                // the catch below returns an empty string.
                webRequest.Timeout = 10000;

                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            string result = reader.ReadToEnd();
                            return Decrypt(result);
                        }
                    }
                    return "";
                }


            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetGreetingFromServer");
                return "";
            }
        }
        private static string Decrypt(string jwt)
        {
            if (RSA == null)
            {
                RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(XML_PUB_KEY);
            }
            if (ValidationParameters == null)
            {
                // Only the signature is enforced. Issuer, audience, lifetime and expiration are
                // not checked, so a token past its expiry time is still accepted if its signature
                // verifies.
                ValidationParameters = new TokenValidationParameters()
                {
                    RequireExpirationTime = false,
                    RequireSignedTokens = true,
                    ValidateAudience = false,
                    ValidateIssuer = false,
                    ValidateLifetime = false,
                    IssuerSigningKey = new RsaSecurityKey(RSA)
                };
            }

            SecurityToken securityToken;

            var handler = new JwtSecurityTokenHandler();
            try
            {
                handler.ValidateToken(jwt, ValidationParameters, out securityToken);
                var decodeToken = (JwtSecurityToken)securityToken;
                LogManager.Log("Valid Token Success !!", LogManager.LogLevel.Critical, "Decrypt");
                // This claim holds the announcement list, which GetGreeting parses as a JSON
                // array.
                return decodeToken.Payload["AnnouncementData"].ToString();

            }
            catch (Exception ex)
            {
                LogManager.Log($"Vaild Token Fail Exception : {ex.Message}", LogManager.LogLevel.Exception, "Decrypt");
                return "";
            }
        }
    }
}
