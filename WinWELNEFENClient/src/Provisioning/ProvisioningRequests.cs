/*
 * Wraps calls to a provisioning web service. Each public method builds an https GET URL from
 * UserSettings.ProvisionURL plus query parameters and logs it, passing secret fields through
 * MaskSecrets. It then sends the request through ExecuteAPI and turns the JSON reply into a
 * ProvisioningResult, a list of them, or the raw string. ExecuteAPI returns an empty string after
 * a WebException, and the callers treat that empty text in different ways. GetLoginPINToken writes
 * UserSettings.LoginToken, which WELNEFENUserQuery, WELNEFENProvisioning and AssistantQuery read
 * in place of their loginToken argument, so the PIN login has to succeed before those calls. Each
 * public method catches exceptions inside its body and logs them rather than rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Utilities;
using WinWELNEFENDataLibrary.Utilities;
using System.Windows;
using System.Net;

using System.Runtime.Serialization.Json;
using WinWELNEFENCommon.Helpers;

namespace WinWELNEFENClient.Provisioning
{
    /// <summary>
    /// All members are static, so the class holds no per-instance state.
    /// </summary>
    public class ProvisioningRequests
    {
        //While doing the PIN verification, if there is some wrong other junk PIN also entered which is extra than 6 digit, then the mouse has to clicked on OK button. So to avoid multile popups
        //while continuously clicking replay process button, we have to create a Flag
        public static bool IsMessageBoxDisplaying = false;


        /// <summary>
        /// Forces the request to GET and returns the whole response body as text. A WebException
        /// that carries a response is logged with its status code and body, reported to the user in
        /// a message box, and turns into an empty return. A WebException with no response attached
        /// falls straight to the same empty return. Any other exception type is not caught here and
        /// reaches the calling method's own catch.
        /// </summary>
        static string ExecuteAPI(System.Net.WebRequest request)
        {
            
                //Perform the Initial WebRequest type, GET command type
                request.Method = "GET";
                // BypassCache sends every call to the server, so two identical requests each get a
                // fresh reply rather than a cached one.
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.BypassCache);
                System.IO.Stream dataStream;
                System.Net.WebResponse response;
            try
            {
                //Get the Data Stream for the response obtained
                response = request.GetResponse();

                dataStream = response.GetResponseStream();

                //Process the WebRequest 
                System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
                string jsonResponse = String.Empty;

                // StreamReader uses its default UTF-8 decoding with byte-order-mark detection,
                // whatever charset the server declares.
                jsonResponse = reader.ReadToEnd();

                return jsonResponse.ToString();
            }
            catch (WebException webEx)
            {
                // webEx.Response is null when the failure happened before any HTTP reply arrived;
                // then nothing is logged or shown and control falls to the empty return.
                System.Net.WebResponse errorResponse = webEx.Response;
                try
                {
                    StringBuilder sbHttpErrorLog = new StringBuilder();
                    if (errorResponse != null)
                    {
                        // The cast holds because every request in this class is built from an
                        // https URI, which WebRequest.Create turns into an HTTP request. A
                        // non-HTTP response would throw InvalidCastException out of this method,
                        // after the finally block has disposed it.
                        System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)errorResponse;
                        sbHttpErrorLog.AppendLine("Error code:" + httpResponse.StatusCode);
                        // The server's error body is written to the log next to the status code;
                        // the using block closes that stream once it has been read.
                        using (System.IO.Stream dataErrorStream = errorResponse.GetResponseStream())
                        {

                            System.IO.StreamReader reader = new System.IO.StreamReader(dataErrorStream);
                            string responseError = reader.ReadToEnd();
                            sbHttpErrorLog.AppendLine(responseError);
                        }
                        // This entry is written for every error response, before the per-status
                        // chain below adds anything.
                        Logger.Log(new LogEntry(sbHttpErrorLog.ToString()));

                        // Each branch of this chain writes the same "Http Error" line with the
                        // status description. Its only effect is to add that line for the listed
                        // codes; a code not listed gets no second line. Control then reaches the
                        // same message box in every case.
                        if (httpResponse.StatusCode == System.Net.HttpStatusCode.MultipleChoices)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.BadGateway)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.ExpectationFailed)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Gone)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.HttpVersionNotSupported)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.LengthRequired)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.MovedPermanently)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.MovedPermanently)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.MultipleChoices)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NoContent)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NonAuthoritativeInformation)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotAcceptable)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotImplemented)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.PartialContent)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.RequestTimeout)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.RequestUriTooLong)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.SwitchingProtocols)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.UnsupportedMediaType)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unused)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == System.Net.HttpStatusCode.UseProxy)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }

                        // Shown for every error response regardless of its status code, after the
                        // logging above.
                        ShowServerError();
                    }
                }
                finally
                {
                    // The finally block disposes the error response even when the cast or the
                    // reading of its body throws.
                    if (errorResponse != null)
                    {
                        ((IDisposable)errorResponse).Dispose();
                    }
                }
            }
            
                // Reached after any caught WebException, with or without a response; callers read
                // the empty string as "no reply".
                return String.Empty;
        }

        /// <summary>
        /// ExecuteAPI's message box, in a method of its own so that ExecuteAPI names no WPF type
        /// and runs where WPF is absent too (the tests, under Mono).
        /// </summary>
        static void ShowServerError()
        {
            // MessageBox.Show blocks until the user closes it, so ExecuteAPI and the provisioning
            // call that invoked it wait on the user.
            System.Windows.MessageBox.Show("Server request could not be processed at the moment. Please try again.", "Message+");
        }

        /// <summary>
        /// Replaces the value that follows a loginToken or pin key with four asterisks, in both
        /// query-string and JSON form, so logs do not record it. The key must start at a word
        /// boundary and match case exactly, and the value runs up to the next &amp;, quote, comma,
        /// closing brace or whitespace. For example, "mdn=5&amp;pin=123456&amp;deviceId=d1" becomes
        /// "mdn=5&amp;pin=****&amp;deviceId=d1", and "loginToken":"abc" becomes
        /// "loginToken":"****". Null or empty input comes back unchanged.
        /// </summary>
        private static string MaskSecrets(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }
            // The path segment "loginPINToken?" is left alone because "PIN" differs in case from
            // "pin" and "loginToken" is not followed there by = or :.
            return Regex.Replace(text, "(\\b(?:loginToken|pin)\"?\\s*[=:]\\s*\"?)[^&\",}\\s]*", "$1****");
        }

        /// <summary>
        /// Parses JSON into a T with DataContractJsonSerializer. The instance from
        /// Activator.CreateInstance only supplies the runtime type for the serializer and is then
        /// replaced; it requires T to have a public parameterless constructor. Empty or malformed
        /// JSON makes ReadObject throw, and each caller relies on its own catch for that.
        /// </summary>
        private static T Deserialize<T>(string json)
        {
            T obj = Activator.CreateInstance<T>();
            // The text is turned into UTF-16 little-endian bytes, an encoding the serializer's
            // JSON reader accepts from a stream.
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            ms.Position = 0;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            obj = (T)serializer.ReadObject(ms);
            ms.Close();
            return obj;
        }

        /// <summary>
        /// Same as Deserialize, but reads a JSON array into a List&lt;T&gt;. For example, "[]"
        /// yields an empty list and a two-object array yields a two-element list. Empty text throws
        /// in ReadObject.
        /// </summary>
        private static List<T> DeserializeArray<T>(string json)
        {
            List<T> obj = Activator.CreateInstance<List<T>>();
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            ms.Position = 0;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            obj = (List<T>)serializer.ReadObject(ms);
            ms.Close();
            return obj;
        }

        /// <summary>
        /// Asks the server to generate a PIN for this PC as a non-primary device named
        /// computerName. The mdn argument does not reach the URL; UserSettings.MDN does.
        /// computerName is inserted as given, without encoding, so it must not contain characters
        /// such as &amp; or #. The method returns the deserialized reply, null when ExecuteAPI
        /// returns empty, or the default ProvisioningResult created below if anything throws, so
        /// callers have to handle all three.
        /// </summary>
        public static ProvisioningResult GeneratePIN(string mdn, string computerName)
        {
            ProvisioningResult provisioningResult = new ProvisioningResult();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/generatePIN?mdn={1}&isPrimary=false&deviceName={2}&deviceType=PC", UserSettings.ProvisionURL, UserSettings.MDN, computerName).ToString();
                Logger.Log(new LogEntry(formatedURL));
                //Assign the url to an uri
                Uri myUri = new Uri("https://" + sbURL);
                //Perform the webrequest for the same
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                //This request creates a web proxy object
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                //Execute the request
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of GeneratePIN Request:" + jsonResponse));
                //Compare the response obtained for a valid record
                if (!String.IsNullOrEmpty(jsonResponse))
                {
                    //If the response is valid and not empty, deserialize and assign it to the provisioning result
                    provisioningResult = Deserialize<ProvisioningResult>(jsonResponse);
                }
                else
                {
                    //If valid responses are not obtained, set the provisioningResult to null
                    provisioningResult = null;
                    Logger.Log(new LogEntry("Response from server for GeneratePIN is Null."));
                }
            }
            catch (Exception ex)
            {
                // If Deserialize or an earlier step throws, provisioningResult still holds the
                // fresh default instance, and that is what the method returns.
                Logger.Log(new LogEntry("Error in GeneratePIN." + ex.Message + "Stack Trace :" + ex.StackTrace));
            }
            return provisioningResult;
        }

        //Set the setting to verify that PIN
        public static ProvisioningResult GetLoginPINToken(string mdn, string pin, string deviceId)
        {
            // Verifies the PIN and stores the returned loginToken in UserSettings.LoginToken for
            // later calls. Only the pin argument reaches the URL; the mdn and device id come from
            // UserSettings.MDN and UserSettings.DeviceID. The default result created here is
            // returned if the request or deserialization throws.
            ProvisioningResult provisioningResult = new ProvisioningResult();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                // The PIN travels in the query string, so the URL is logged through MaskSecrets
                // and "pin=123456" appears as "pin=****".
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/loginPINToken?mdn={1}&pin={2}&deviceId={3}", UserSettings.ProvisionURL, UserSettings.MDN, pin, UserSettings.DeviceID).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));
                //Assign the url to an uri
                Uri myUri = new Uri("https://" + sbURL);
                //Perform the webrequest for the same
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                //Execute the request
                string jsonResponse = ExecuteAPI(request);
                
                // The reply is masked as well, since the login token is read from it.
                Logger.Log(new LogEntry("Result of GetLoginPINToken Request:" + MaskSecrets(jsonResponse)));
                //Compare the response obtained for a valid record
                if (!String.IsNullOrEmpty(jsonResponse))
                {
                    //If the response is valid and not empty, deserialize and assign it to the provisioning result
                    provisioningResult = Deserialize<ProvisioningResult>(jsonResponse);
                }
                else
                {
                    //If valid responses are not obtained, set the provisioningResult to null
                    provisioningResult = null;
                    Logger.Log(new LogEntry("Response from server for GetLoginPINToken is Null"));
                }
                // WELNEFENUserQuery, WELNEFENProvisioning and AssistantQuery later read this
                // value. On an empty reply, provisioningResult is null at this point, so this line
                // throws NullReferenceException. The catch then logs it, UserSettings.LoginToken
                // keeps its earlier value, and the method returns null.
                UserSettings.LoginToken = provisioningResult.loginToken;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in GetLoginPINToken:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResult;
        }

        /// <summary>
        /// Returns the raw JSON reply text without deserializing it. An empty string means
        /// ExecuteAPI handled a WebException or the server sent nothing; the initial empty string
        /// is also returned if anything throws. Both arguments are passed over in favour of
        /// UserSettings.MDN and UserSettings.LoginToken, so GetLoginPINToken must have set the
        /// token first.
        /// </summary>
        public static string WELNEFENUserQuery(string mdn, string loginToken)
        {
            string jsonResponse = String.Empty;
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/welnefen_user_query?mdn={1}&loginToken={2}", UserSettings.ProvisionURL, UserSettings.MDN, UserSettings.LoginToken).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));
                //Parse the URI and send a WebRequest containing the URi to call the webservice provided
                Uri myUri = new Uri("https://" + sbURL);
                //Perform webrequest for the same
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of WELNEFENUserQuery Request:" + jsonResponse));
                //Compare the response obtained obtained for a valid record
                if (String.IsNullOrEmpty(jsonResponse))
                {
                    Logger.Log(new LogEntry("Response from server for WELNEFENUserQuery is Null"));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in WELNEFENUserQuery:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return jsonResponse;
        }

        /// <summary>
        /// Like WELNEFENUserQuery, builds the URL from UserSettings.MDN and UserSettings.LoginToken
        /// rather than its arguments, but deserializes the reply into a list. The reply is wrapped
        /// in brackets first: a single object "{...}" becomes "[{...}]", a one-element list, and an
        /// empty reply becomes "[]", an empty list.
        /// </summary>
        public static List<ProvisioningResult> WELNEFENProvisioning(string mdn, string loginToken)
        {
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/welnefenProvisioning?mdn={1}&loginToken={2}", UserSettings.ProvisionURL, UserSettings.MDN, UserSettings.LoginToken).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                //Parse URI and send the webrequest for the same
                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                
                //Execute the webrequest to get the response
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of WELNEFENProvisioning Request:" + jsonResponse));
                // Deserialization runs before the empty check below, so that check only logs; an
                // empty reply has already produced an empty list by then.
                provisioningResultList = DeserializeArray<ProvisioningResult>(string.Format("[{0}]", jsonResponse));
                //Compare the response obtained for a valid record
                if (String.IsNullOrEmpty(jsonResponse))
                {
                    Logger.Log(new LogEntry("Response from server for WELNEFENProvisioning is Null"));
                }
            }
            catch (Exception ex)
            {
                // The log text names WELNEFENUserQuery, so failures of this call appear under that
                // label.
                Logger.Log(new LogEntry("Error in WELNEFENUserQuery:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// The URL takes MDN and LoginToken from UserSettings, not from the arguments. The reply is
        /// bracket-wrapped the same way as in WELNEFENProvisioning.
        /// </summary>
        public static List<ProvisioningResult> AssistantQuery(string mdn, string loginToken)
        {
            // The result is an empty list both when the reply is empty (deserialized from "[]")
            // and when anything throws, so callers cannot tell those cases apart from the return
            // value.
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/AssistantQuery?mdn={1}&loginToken={2}", UserSettings.ProvisionURL, UserSettings.MDN, UserSettings.LoginToken).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of AssistantQuery Request:" + jsonResponse));
                //Deserialize the response and assing it to list
                provisioningResultList = DeserializeArray<ProvisioningResult>(string.Format("[{0}]", jsonResponse));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in AssistantQuery:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// Turns on an automatic reply with the given message until the given end date. Unlike the
        /// query methods above, it puts its own mdn and loginToken arguments in the URL. The
        /// message is URL-encoded, while the end date is only normalised. A null autoReplyEndDate
        /// throws at the first Replace, and the catch returns the empty list.
        /// </summary>
        public static List<ProvisioningResult> AutoReply(string mdn, string loginToken, string autoReplyMsg, string autoReplyEndDate)
        {
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                // Both "-" and "," become "/", so "a-b,c" is sent as "a/b/c".
                autoReplyEndDate = autoReplyEndDate.Replace("-", "/");
                autoReplyEndDate = autoReplyEndDate.Replace(",", "/");
                // HttpUtility.UrlEncode turns a space into "+" and "&" into "%26", so the message
                // cannot split the query string.
                autoReplyMsg = System.Web.HttpUtility.UrlEncode(autoReplyMsg);
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/AssistantAutoReply?mdn={1}&loginToken={2}&autoReplyMsg={3}&autoReplyEndDate={4}", UserSettings.ProvisionURL, mdn, loginToken, autoReplyMsg, autoReplyEndDate).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of AutoReply Request:" + jsonResponse));
                // Uses the same bracket wrapping as WELNEFENProvisioning, so an empty reply yields
                // an empty list.
                provisioningResultList = DeserializeArray<ProvisioningResult>(string.Format("[{0}]", jsonResponse));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while Auto reply enabling:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// Turns the automatic reply off, using its own mdn and loginToken arguments. Unlike
        /// AutoReply, the reply is deserialized as it comes, so it must already be a JSON array. An
        /// empty reply makes ReadObject throw, the catch logs it, and the initial empty list is
        /// returned.
        /// </summary>
        public static List<ProvisioningResult> AutoReplyDisable(string mdn, string loginToken)
        {
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/v2/AssistantAutoReplyDisable?mdn={1}&loginToken={2}", UserSettings.ProvisionURL, mdn, loginToken).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of AutoReplyDisable Request:" + jsonResponse));
                provisioningResultList = DeserializeArray<ProvisioningResult>(jsonResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error while Auto reply disabling:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// Fetches the devices linked to the account from services/linkedDevices, outside the v2
        /// path. The reply is read directly as a JSON array of ProvisioningResult. An empty reply
        /// throws inside DeserializeArray, and the method then returns its initial empty list, the
        /// same result as a server reply of "[]".
        /// </summary>
        public static List<ProvisioningResult> GetSecondaryDevices(string mdn, string loginToken)
        {
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/linkedDevices?mdn={1}&loginToken={2}", UserSettings.ProvisionURL, mdn, loginToken).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                
                string jsonResponse = ExecuteAPI(request);
                Logger.Log(new LogEntry("Result of GetSecondaryDevices Request:" + jsonResponse));

                provisioningResultList = DeserializeArray<ProvisioningResult>(jsonResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in GetSecondaryDevices:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// Calls removeDevice with the given deviceId in the query; RemoveSecondaryDevices calls
        /// the same endpoint without that parameter.
        /// </summary>
        public static List<ProvisioningResult> RemoveSingleDevice(string mdn, string loginToken, string deviceId)
        {
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                // deviceId goes into the query string as given, without encoding.
                string formatedURL = sbURL.AppendFormat("{0}/services/removeDevice?mdn={1}&loginToken={2}&deviceId={3}", UserSettings.ProvisionURL, mdn, loginToken, deviceId).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri); 
                
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of RemoveSingleDevice Request:" + jsonResponse));
                provisioningResultList = DeserializeArray<ProvisioningResult>(jsonResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in RemoveSingleDevice:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// Sends the same request as RemoveSingleDevice minus the deviceId parameter. The reply
        /// must be a JSON array; an empty or failed reply gives an empty list.
        /// </summary>
        public static List<ProvisioningResult> RemoveSecondaryDevices(string mdn, string loginToken)
        {
            List<ProvisioningResult> provisioningResultList = new List<ProvisioningResult>();
            try
            {
                StringBuilder sbURL = new StringBuilder();
                string formatedURL = sbURL.AppendFormat("{0}/services/removeDevice?mdn={1}&loginToken={2}", UserSettings.ProvisionURL, mdn, loginToken).ToString();
                Logger.Log(new LogEntry(MaskSecrets(formatedURL)));

                Uri myUri = new Uri("https://" + sbURL);
                System.Net.WebRequest request = System.Net.WebRequest.Create(myUri);
                System.Net.IWebProxy systemWebProxyOriginal = System.Net.WebRequest.GetSystemWebProxy();
                System.Net.WebProxy webProxy = new System.Net.WebProxy();
                webProxy.Credentials = systemWebProxyOriginal.Credentials;
                webProxy.Address = systemWebProxyOriginal.GetProxy(myUri);
                
                string jsonResponse = ExecuteAPI(request);
                
                Logger.Log(new LogEntry("Result of RemoveSecondaryDevices Request:" + jsonResponse));
                provisioningResultList = DeserializeArray<ProvisioningResult>(jsonResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in RemoveSecondaryDevices:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResultList;
        }

        /// <summary>
        /// Queries the public checkUpdate endpoint, which takes no mdn or loginToken, about the
        /// given build. It sets its own User-Agent and makes none of the proxy lookups the other
        /// methods make. There is no empty-reply check, so an empty reply from ExecuteAPI makes
        /// Deserialize throw, and the method returns the default ProvisioningResult created here
        /// rather than null.
        /// </summary>
        public static ProvisioningResult CheckUpdate(string buildNumber)
        {
            ProvisioningResult provisioningResult = new ProvisioningResult();
            try
            {
                // The build number is quoted and then URL-encoded, so "123" becomes "%22123%22".
                string buildNum = System.Web.HttpUtility.UrlEncode("\"" + buildNumber + "\"");
                StringBuilder sbURL = new StringBuilder();
                sbURL.AppendFormat("{0}/services/public/v2/checkUpdate?build={1}", UserSettings.ProvisionURL, buildNum);
                Uri myUri = new Uri("https://" + sbURL);
                Logger.Log(new LogEntry(sbURL.ToString()));
                // The as-cast yields an HttpWebRequest because the Uri is https; a null here would
                // surface as NullReferenceException on the next use and be caught.
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(myUri) as System.Net.HttpWebRequest;
                // With buildNumber "123", this gives "Messages-Settings;WD;%22123%22;
                // MessagesSettingApp".
                string userAgent = "Messages-Settings;WD;" + buildNum + "; MessagesSettingApp";
                if (request.Headers == null)
                {
                    request.Headers = new System.Net.WebHeaderCollection();
                }

                request.UserAgent = userAgent;
                string jsonResponse = ExecuteAPI(request);
                // The reply is logged before parsing, so it is on record even when Deserialize
                // fails.
                Logger.Log(new LogEntry(jsonResponse));
                provisioningResult = Deserialize<ProvisioningResult>(jsonResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("Error in CheckUpdate:" + ex.Message + " Stack Trace :" + ex.StackTrace));
            }
            return provisioningResult;
        }


    }
}
