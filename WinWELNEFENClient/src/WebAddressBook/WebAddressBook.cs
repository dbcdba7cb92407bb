/*
 * Synchronises the user's contacts with a remote address book web API over HTTPS. AddNewContact,
 * EditContact and DeleteContact each build a URL from UserSettings.AddressBookServerURL and
 * UserSettings.MDN, attach Basic credentials made of the MDN and the login token, replace the
 * process-wide Basic authentication module with CustomBasic, then send one request and retry up to
 * three times. GetAddressBook downloads either every contact or only the changes since a given
 * time, and keeps asking while the server answers 202. Its LastUpdateDateTime output is the string
 * a later call passes back as modifiedSince. The public methods log failures through Logger
 * instead of throwing them, so callers learn the outcome from a bool or from the result's status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.IO;
using System.Net.Cache;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Models;
using System.Runtime.Serialization.Json;
using WinWELNEFENClient.Provisioning;

namespace WinWELNEFENClient.WebAddressBook
{
    /// <summary>
    /// A static class with no fields. Every value that carries over between calls lives in
    /// UserSettings or in the AuthenticationManager registration that the public methods change.
    /// </summary>
    public class WebAddressBook
    {
        /// <summary>
        /// Sends a GET and returns the body. On WebException it logs the error and returns an empty
        /// string, so callers cannot tell an empty body from a failure. Other exceptions propagate.
        /// </summary>
        private static string ExecuteGET_API(WebRequest request)
        {
            try
            {
                // The method is set here, so callers only need to build the request.
                request.Method = "GET";
                // ensure the response is NOT cached
                HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.BypassCache);
                request.CachePolicy = noCachePolicy;

                // GetResponse sends the request and blocks until the reply headers arrive. An
                // error status throws WebException into the catch below, so reaching the next line
                // means the framework accepted the reply.
                WebResponse webResponse = request.GetResponse();

                Stream responseStream = webResponse.GetResponseStream();
                // With no encoding argument, StreamReader decodes the body as UTF-8 unless it
                // starts with a byte order mark. The charset in the reply's Content-Type is not
                // consulted.
                StreamReader readStream = new StreamReader(responseStream);

                string sJSONResponse = "";
                sJSONResponse = readStream.ReadToEnd();
                // The whole body comes back as one string. A reply with no body gives the same
                // empty string as the failure path, as the summary notes.
                return sJSONResponse.ToString();

            }
            catch (WebException webEx)
            {
                // The error response is disposed by this using block, so its stream can be read
                // only inside it.
                using (WebResponse response = webEx.Response)
                {
                    // The builder gathers the status line and the error body, so both go into a
                    // single log entry.
                    var builder = new StringBuilder();

                    if (response != null)
                    {
                        
                        // The cast assumes an HTTP(S) request. A response of another kind would
                        // throw InvalidCastException out of the catch.
                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        // StatusCode is written as its enum name. For example, a 404 reply logs
                        // "Error code:NotFound", followed by the server's error text on the next
                        // line.
                        builder.AppendLine("Error code:" + httpResponse.StatusCode);

                        using (Stream data = response.GetResponseStream())
                            using (var reader = new StreamReader(data))
                            {
                                // The error body is read in full. When it is empty, ReadToEnd
                                // returns "", and the entry holds only the status line.
                                string text = reader.ReadToEnd();
                                builder.AppendLine(text);
                            }

                        

                        // This entry is written for every error reply, whether or not its status
                        // appears in the chain below.
                        Logger.Log(new LogEntry(builder.ToString()));

                        // Every listed status logs the same line. A status not listed gets only
                        // the body log above.
                        if (httpResponse.StatusCode == HttpStatusCode.MultipleChoices)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                            
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.BadGateway)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Conflict)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.ExpectationFailed)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.GatewayTimeout)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Gone)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.HttpVersionNotSupported)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.LengthRequired)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.MethodNotAllowed)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.MovedPermanently)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NonAuthoritativeInformation)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NotAcceptable)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NotFound) 
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NotImplemented)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.PartialContent)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.RequestUriTooLong)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.SwitchingProtocols)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.UnsupportedMediaType)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Unused)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.UseProxy)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                    }
                    else
                    {
                        // A WebException with no response means nothing came back from the server
                        // at all, for example a DNS, connection or timeout failure.
                        Logger.Log(new LogEntry("Could not connect to server. Please check internet connection."));
                    }
                }
            }
            // This line is reached only after the catch has run, because the success path returns
            // from inside the try.
            return string.Empty;
        }

        /// <summary>
        /// Same contract as ExecuteGET_API, but the method is set to POST. Any body must already
        /// have been written by the caller.
        /// </summary>
        private static string ExecutePOST_API(WebRequest request)
        {
            try
            {
                request.Method = "POST";
                // ensure the response is NOT cached
                HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.BypassCache);
                request.CachePolicy = noCachePolicy;

                // The request goes out as whatever the caller configured, with the POST method and
                // the cache bypass set just above.
                WebResponse webResponse = request.GetResponse();

                Stream responseStream = webResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(responseStream);

                string sJSONResponse = "";
                sJSONResponse = readStream.ReadToEnd();
                // The body is read the same way as in ExecuteGET_API and returned whole.
                return sJSONResponse.ToString();

            }
            catch (WebException webEx)
            {
                // The catch mirrors ExecuteGET_API. It logs the status and body, adds one "Http
                // Error" line for each listed status, or logs the connection message when no
                // response exists.
                using (WebResponse response = webEx.Response)
                {
                    var builder = new StringBuilder();

                    if (response != null)
                    {

                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        builder.AppendLine("Error code:" + httpResponse.StatusCode);

                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            builder.AppendLine(text);
                        }



                        Logger.Log(new LogEntry(builder.ToString()));

                        if (httpResponse.StatusCode == HttpStatusCode.MultipleChoices)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));

                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.BadGateway)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Conflict)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.ExpectationFailed)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.GatewayTimeout)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Gone)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.HttpVersionNotSupported)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.LengthRequired)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.MethodNotAllowed)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.MovedPermanently)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NonAuthoritativeInformation)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NotAcceptable)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.NotImplemented)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.PartialContent)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.RequestUriTooLong)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.SwitchingProtocols)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.UnsupportedMediaType)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Unused)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.UseProxy)
                        {
                            Logger.Log(new LogEntry("Http Error : " + httpResponse.StatusDescription));
                        }
                    }
                    else
                    {
                        // No response came back, so there is no status or body to log. Only this
                        // fixed message is written.
                        Logger.Log(new LogEntry("Could not connect to server. Please check internet connection."));
                    }
                }
            }
            return string.Empty;
        }


        

        /// <summary>
        /// T must have a public parameterless constructor. The instance exists only to supply the
        /// type to the serializer and is then replaced.
        /// </summary>
        private static T Deserialize<T>(string json)
        {
            // Creating the instance only lets obj.GetType() name the type for the serializer.
            // ReadObject then replaces it with a newly read object.
            T obj = Activator.CreateInstance<T>();
            // The bytes are UTF-16. DataContractJsonSerializer detects UTF-16 input, so the
            // encoding here and what the reader expects stay consistent.
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            ms.Position = 0;
            // The serializer is built for T's data contract, so the JSON member names must match
            // T's serialized members.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            // ReadObject throws SerializationException on malformed JSON or on JSON that does not
            // fit T. Nothing here catches it, so the caller receives it and Close is skipped.
            obj = (T)serializer.ReadObject(ms);
            ms.Close();
            return obj;
        }

        /// <summary>
        /// Same as Deserialize, but the JSON must be a top-level array. Each element is read as T.
        /// </summary>
        private static List<T> DeserializeArray<T>(string json)
        {
            // This empty list only names List<T> for the serializer. The list returned is the one
            // ReadObject builds.
            List<T> obj = Activator.CreateInstance<List<T>>();
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            ms.Position = 0;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            // Each array element is read as T. An input of "[]" gives an empty list with Count 0.
            obj = (List<T>)serializer.ReadObject(ms);
            ms.Close();
            return obj;
        }


        /// <summary>
        /// Posts a new contact, without an id, to the user's contacts collection. Returns true only
        /// if the server's status description is "ACCEPTED".
        /// </summary>
        public static bool AddNewContact(WebContact contact)
        {
            // retVal turns true only on an ACCEPTED reply. Every other outcome, including every
            // exception path, returns false.
            bool retVal = false;

            try
            {
                // Three attempts at most, with a 10 s pause after every attempt that did not set
                // Success.
                int retryCount = 3;

                // Success means "stop retrying", not "contact added". FAIL, VBLOCK and SUSPENDED
                // set it without touching retVal.
                bool Success = false;
                // The post-decrement tests the old value. With retryCount at 3, the values 3, 2
                // and 1 pass and 0 ends the loop, so the body runs at most three times.
                while (retryCount-- > 0)
                {

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    // With AddressBookServerURL "host" and MDN "123", sb holds
                    // "host/addressbook_webapi/v1/addressbook/123/contacts". The ToString result
                    // is discarded, and sb itself is read below.
                    sb.AppendFormat("{0}/addressbook_webapi/v1/addressbook/{1}/contacts", UserSettings.AddressBookServerURL, UserSettings.MDN).ToString();


                    Uri address_book_url = new Uri("https://" + sb.ToString());
                    Logger.Log(new LogEntry(sb.ToString()));

                    // The cast holds because the URI scheme is https, for which WebRequest.Create
                    // returns an HttpWebRequest.
                    HttpWebRequest newContactRequest = (HttpWebRequest)WebRequest.Create(address_book_url);

                    var proxyRet = WebRequest.GetSystemWebProxy();
                    var proxy = new WebProxy();
                    proxy.Credentials = proxyRet.Credentials;
                    proxy.Address = proxyRet.GetProxy(address_book_url);

                    // The declared charset matches the StreamWriter below, which writes UTF-8 when
                    // no encoding is given.
                    newContactRequest.ContentType = "application/json; charset=UTF-8";
                    newContactRequest.Method = "POST";

                    // A fresh cache is built on each attempt, so a change to
                    // UserSettings.LoginToken between attempts is used on the next one.
                    CredentialCache cache = new CredentialCache();
                    cache.Add(address_book_url, "Basic", new NetworkCredential(UserSettings.MDN, UserSettings.LoginToken));

                    newContactRequest.Credentials = cache;

                    // Same process-wide replacement of Basic authentication as in GetAddressBook,
                    // repeated on every attempt.
                    CustomBasic basic = new CustomBasic();
                    AuthenticationManager.Unregister("Basic");
                    AuthenticationManager.Register(basic);

                    // Blank or whitespace names are sent as "" rather than null. This changes the
                    // caller's contact object too.
                    if (string.IsNullOrWhiteSpace(contact.firstName))
                        contact.firstName = "";

                    if (string.IsNullOrWhiteSpace(contact.lastName))
                        contact.lastName = "";

                    try
                    {
                        // GetRequestStream opens the connection. A network failure here throws
                        // WebException into the inner catch, so it counts as a failed attempt and
                        // is retried after the pause.
                        using (StreamWriter writer = new StreamWriter(newContactRequest.GetRequestStream()))
                        {
                            // The body is serialized from a NewWebContact holding only the names,
                            // mobiles and the two phone fields, so no other field of contact, such
                            // as its id, is copied. JavaScriptSerializer writes a null field as
                            // JSON null.
                            string sContactToAdd = new JavaScriptSerializer().Serialize(new NewWebContact
                            {
                                firstName = contact.firstName,
                                lastName = contact.lastName,
                                mobiles = contact.mobiles,
                                telHome = contact.telHome,
                                telWork = contact.telWork
                            });
                            writer.Write(sContactToAdd);
                            writer.Flush();
                            // The body has to be complete and the request stream closed before
                            // GetResponse is called, or the request cannot be sent.
                            writer.Close();

                            // HttpWebRequest.ToString gives only the type name. This entry records
                            // that a request was made, and the next line logs the body that was
                            // sent.
                            Logger.Log(new LogEntry("Addressbook Add Request : " + newContactRequest.ToString()));
                            Logger.Log(new LogEntry("Added contact : " + sContactToAdd));

                            // Reaching this line means GetResponse returned a reply instead of
                            // throwing. The reply's reason phrase decides the outcome.
                            HttpWebResponse addNewContactResponse = (HttpWebResponse)newContactRequest.GetResponse();
                            Logger.Log(new LogEntry("Added response : " + addNewContactResponse.ToString() + "For : " + sContactToAdd));
                            if (addNewContactResponse != null)
                            {
                                // StatusDescription is the reason phrase from the status line, not
                                // the body. For example, a status line of "HTTP/1.1 200 ACCEPTED"
                                // gives "ACCEPTED".
                                Logger.Log(new LogEntry(addNewContactResponse.StatusDescription));
                                // StatusDescription is compared case-insensitively. Only
                                // "ACCEPTED" reports success to the caller.
                                if (addNewContactResponse.StatusDescription.ToUpper() == "ACCEPTED")
                                {
                                    retVal = true;
                                    Success = true;
                                }
                                else if (addNewContactResponse.StatusDescription.ToUpper() == "FAIL" || addNewContactResponse.StatusDescription.ToUpper() == "VBLOCK" || addNewContactResponse.StatusDescription.ToUpper() == "SUSPENDED")
                                {
                                    Success = true;
                                }
                                else if (addNewContactResponse.StatusDescription.ToUpper() == "ERROR")
                                {
                                    Success = false;
                                }
                                // Closing the reply frees its connection before the next attempt
                                // or the return.
                                addNewContactResponse.Close();
                            }
                        }
                    }
                    catch (WebException webEx)
                    {
                        // Only the message and stack trace are logged. The error response carried
                        // by webEx is not read here, so its status and body are absent from this
                        // entry.
                        Logger.Log(new LogEntry("Error while syncing New contact to address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
                        Success = false;
                    }
                    if (Success)
                    {
                        break;
                    }
                    else
                    {
                        // The pause also follows the third failed attempt, so a call that fails
                        // every time takes at least 30 s plus request time.
                        System.Threading.Thread.Sleep(10 * 1000);
                    }
                }
            }
            catch (WebException webEx)
            {
                // Reached only by a WebException that escapes the loop, which ends all further
                // attempts. Its status and body are logged the same way as in ExecuteGET_API.
                using (WebResponse response = webEx.Response)
                {
                    var builder = new StringBuilder();

                    if (response != null)
                    {

                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        builder.AppendLine("Error code:" + httpResponse.StatusCode);

                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            builder.AppendLine(text);
                        }

                        string msg = httpResponse.StatusCode.ToString();

                        Logger.Log(new LogEntry(builder.ToString()));
                    }
                }
                Logger.Log(new LogEntry("Error while Saving new contact to address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
            }
            catch (Exception e)
            {
                // Any other exception also ends the loop and returns false. For example, a null
                // contact fails when contact.firstName is read.
                Logger.Log(new LogEntry("Error while Saving new contact to  address book:" + e.Message + " Stack Trace :" + e.StackTrace));
            }
            return retVal;
        }

        /// <summary>
        /// Puts the full contact to its own URL. A null contact, or one with a blank id, returns
        /// false without any request.
        /// </summary>
        public static bool EditContact(EditWebContact contact)
        {
            bool retVal = false;
            if (contact == null)
            {
                return retVal;
            }

            // A whitespace-only id counts as blank. Otherwise the id is placed into the path
            // exactly as given: an id "abc" gives a URL ending in "/contacts/abc".
            if (string.IsNullOrWhiteSpace(contact.id))
            {
                return retVal;
            }

            try
            {
                // Three attempts at most, counted down the same way as in AddNewContact, with the
                // same 10 s pause after each attempt that did not set Success.
                int retryCount = 3;

                bool Success = false;
                while (retryCount-- > 0)
                {

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    // The id appears in both the path and the JSON body. Both come from the same
                    // contact.id.
                    sb.AppendFormat("{0}/addressbook_webapi/v1/addressbook/{1}/contacts/{2}"
                        , UserSettings.AddressBookServerURL
                        , UserSettings.MDN
                        , contact.id).ToString();


                    Uri address_book_url = new Uri("https://" + sb.ToString());

                    Logger.Log(new LogEntry("Edit Contact : " 
                                                        + contact.firstName + " " 
                                                        + contact.lastName
                                                        + " URL: " + sb.ToString()));

                    HttpWebRequest editContactRequest = (HttpWebRequest)WebRequest.Create(address_book_url);

                    var proxyRet = WebRequest.GetSystemWebProxy();
                    var proxy = new WebProxy();
                    proxy.Credentials = proxyRet.Credentials;
                    proxy.Address = proxyRet.GetProxy(address_book_url);

                    editContactRequest.ContentType = "application/json; charset=UTF-8";
                    // The method has to be set before GetRequestStream is called below, because an
                    // HttpWebRequest cannot change its method once the request has started.
                    editContactRequest.Method = "PUT";

                    CredentialCache cache = new CredentialCache();
                    cache.Add(address_book_url, "Basic", new NetworkCredential(UserSettings.MDN, UserSettings.LoginToken));

                    editContactRequest.Credentials = cache;

                    CustomBasic basic = new CustomBasic();
                    AuthenticationManager.Unregister("Basic");
                    AuthenticationManager.Register(basic);

                    // The same blank-name rule as in AddNewContact. It also writes "" back into
                    // the caller's EditWebContact.
                    if (string.IsNullOrWhiteSpace(contact.firstName))
                        contact.firstName = "";

                    if (string.IsNullOrWhiteSpace(contact.lastName))
                        contact.lastName = "";

                    try
                    {
                        using (StreamWriter writer = new StreamWriter(editContactRequest.GetRequestStream()))
                        {
                            // A fresh EditWebContact is serialized instead of contact itself, so
                            // the body carries only these six fields. Any other member keeps its
                            // default value.
                            string sContactToAdd = new JavaScriptSerializer().Serialize(new EditWebContact
                            {
                                firstName = contact.firstName,
                                lastName = contact.lastName,
                                id = contact.id,
                                mobiles = contact.mobiles,
                                telHome = contact.telHome,
                                telWork = contact.telWork
                            });
                            // The JSON is logged before sending, so the log keeps each attempt's
                            // body even when that attempt fails.
                            Logger.Log(new LogEntry(sContactToAdd));
                            writer.Write(sContactToAdd);
                            writer.Flush();
                            writer.Close();

                            HttpWebResponse editContactResponse = (HttpWebResponse)editContactRequest.GetResponse();
                            if (editContactResponse != null)
                            {
                                Logger.Log(new LogEntry(editContactResponse.StatusDescription));
                                // Same outcome rules as AddNewContact. "ACCEPTED" returns true;
                                // FAIL, VBLOCK and SUSPENDED stop retrying with false; anything
                                // else is retried.
                                if (editContactResponse.StatusDescription.ToUpper() == "ACCEPTED")
                                {
                                    retVal = true;
                                    Success = true;
                                }
                                else if (editContactResponse.StatusDescription.ToUpper() == "FAIL" || editContactResponse.StatusDescription.ToUpper() == "VBLOCK" || editContactResponse.StatusDescription.ToUpper() == "SUSPENDED")
                                {
                                    Success = true;
                                }
                                else if (editContactResponse.StatusDescription.ToUpper() == "ERROR")
                                {
                                    Success = false;
                                }
                                editContactResponse.Close();
                            }
                        }
                    }
                    catch (WebException webEx)
                    {
                        // A WebException from opening the request stream or from GetResponse lands
                        // here. The attempt counts as failed and is retried after the pause.
                        Logger.Log(new LogEntry("Error while syncing Edited contact to address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
                        Success = false;
                    }
                    if (Success)
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10 * 1000);
                    }
                }
            }
            catch (WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    var builder = new StringBuilder();

                    if (response != null)
                    {

                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        builder.AppendLine("Error code:" + httpResponse.StatusCode);

                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            builder.AppendLine(text);
                        }

                        string msg = httpResponse.StatusCode.ToString();

                        Logger.Log(new LogEntry(builder.ToString()));
                    }
                }
                // Reached only when a WebException escapes the retry loop. No further attempts
                // follow, and false is returned.
                Logger.Log(new LogEntry("Error while Syncing edited contact to address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
            }
            catch (Exception e)
            {
                // Any non-web exception also ends the loop at once and returns false.
                Logger.Log(new LogEntry("Error while Saving edited contact to  address book:" + e.Message + " Stack Trace :" + e.StackTrace));
            }
            return retVal;
        }

        /// <summary>
        /// Deletes a contact by id. A null contact, or one with a blank id, returns false without
        /// any request. The names are used only for the log line.
        /// </summary>
        public static bool DeleteContact(WebContact contact)
        {
            bool retVal = false;
            if (contact == null)
            {
                return retVal;
            }

            if (string.IsNullOrWhiteSpace(contact.id))
            {
                return retVal;
            }

            try
            {
                // Three attempts at most, counted down as in AddNewContact.
                int retryCount = 3;

                bool Success = false;
                while (retryCount-- > 0)
                {

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    sb.AppendFormat("{0}/addressbook_webapi/v1/addressbook/{1}/contacts/{2}"
                        , UserSettings.AddressBookServerURL
                        , UserSettings.MDN
                        , contact.id).ToString();


                    Uri address_book_url = new Uri("https://" + sb.ToString());

                    // Unlike add and edit, this method does not replace blank names. A null name
                    // is concatenated as an empty string, so the log line still forms.
                    Logger.Log(new LogEntry("DeleteContact : "  
                                                        + contact.firstName + " " 
                                                        + contact.lastName + "" 
                                                        + " URL: " + sb.ToString()));

                    // Despite its name, this request deletes. Its URL ends with the contact id
                    // checked above.
                    HttpWebRequest addNewContactRequest = (HttpWebRequest)WebRequest.Create(address_book_url);

                    var proxyRet = WebRequest.GetSystemWebProxy();
                    var proxy = new WebProxy();
                    proxy.Credentials = proxyRet.Credentials;
                    proxy.Address = proxyRet.GetProxy(address_book_url);

                    // Only a header is set here. No request body is written before GetResponse.
                    addNewContactRequest.ContentType = "application/json; charset=UTF-8";
                    addNewContactRequest.Method = "DELETE";

                    CredentialCache cache = new CredentialCache();
                    cache.Add(address_book_url, "Basic", new NetworkCredential(UserSettings.MDN, UserSettings.LoginToken));

                    addNewContactRequest.Credentials = cache;

                    CustomBasic basic = new CustomBasic();
                    AuthenticationManager.Unregister("Basic");
                    AuthenticationManager.Register(basic);

                    // DELETE sends no body, so GetResponse is called without writing to the
                    // request stream.
                    try
                    {
                        HttpWebResponse addNewContactResponse = (HttpWebResponse)addNewContactRequest.GetResponse();
                        if (addNewContactResponse != null)
                        {
                            Logger.Log(new LogEntry(addNewContactResponse.StatusDescription));
                            // Same outcome rules as AddNewContact. "ACCEPTED" returns true; FAIL,
                            // VBLOCK and SUSPENDED stop retrying with false; anything else is
                            // retried.
                            if (addNewContactResponse.StatusDescription.ToUpper() == "ACCEPTED")
                            {
                                retVal = true;
                                Success = true;
                            }
                            else if (addNewContactResponse.StatusDescription.ToUpper() == "FAIL" || addNewContactResponse.StatusDescription.ToUpper() == "VBLOCK" || addNewContactResponse.StatusDescription.ToUpper() == "SUSPENDED")
                            {
                                Success = true;
                            }
                            else if (addNewContactResponse.StatusDescription.ToUpper() == "ERROR")
                            {
                                Success = false;
                            }
                            addNewContactResponse.Close();
                        }
                    }
                    catch (WebException webEx)
                    {
                        // A failed DELETE is retried like the other calls. Another attempt on an
                        // id the server has already removed would get whatever reply the server
                        // gives for a missing contact.
                        Logger.Log(new LogEntry("Error while syncing deleted contact to address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
                        Success = false;
                    }
                    if (Success)
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10 * 1000);
                    }
                }
            }
            catch (WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    var builder = new StringBuilder();

                    if (response != null)
                    {

                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        builder.AppendLine("Error code:" + httpResponse.StatusCode);

                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            builder.AppendLine(text);
                        }

                        string msg = httpResponse.StatusCode.ToString();

                        Logger.Log(new LogEntry(builder.ToString()));
                    }
                }
                Logger.Log(new LogEntry("Error while syncing deleted contact to address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry("Error while syncing deleted contact to address book:" + e.Message + " Stack Trace :" + e.StackTrace));
            }
            return retVal;
        }

        /// <summary>
        /// Downloads the address book. An empty modifiedSince fetches all contacts; otherwise only
        /// changes since that time are fetched. Never throws: failures are logged and show up in
        /// status.
        /// </summary>
        public static WebAddressBookResult GetAddressBook(string modifiedSince)
        {
            // The same result object is returned on every path. Its fields keep their defaults
            // unless a reply or a WebException sets them.
            WebAddressBookResult retVal = new WebAddressBookResult();
            try
            {
                // A trace for a non-empty modifiedSince: attempt 1 sends
                // changesonly=true&forceReload=true. If that gets 202, attempts 2 to 12 send only
                // changesonly=true.
                bool reloadContactCache = true;
                // The pre-increment tests the new value. The values 1 to 12 pass and 13 ends the
                // loop, so there are at most twelve attempts.
                int retryCount = 0;

                // Up to 12 attempts. Each 202 Accepted reply costs a 15 s wait, so a server that
                // keeps answering 202 holds this thread for about 12 × 15 = 180 s before the loop
                // gives up.
                while (++retryCount <= 12)
                {
                    Logger.Log(new LogEntry("GetAddressBook: RetryCount=" + retryCount));
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // An empty or null modifiedSince always means a full import, whatever
                    // reloadContactCache holds. No If-Modified-Since header is sent in that case.
                    if (string.IsNullOrEmpty(modifiedSince))
                    {
                        Logger.Log(new LogEntry("Import all contacts"));
                        // With host "host" and MDN "123", this gives
                        // "host/addressbook_webapi/v1/addressbook/123?loadImages=all", with no
                        // changesonly parameter.
                        sb.AppendFormat("{0}/addressbook_webapi/v1/addressbook/{1}?loadImages=all", UserSettings.AddressBookServerURL, UserSettings.MDN).ToString();
                    }
                    else if (reloadContactCache)
                    {
                        Logger.Log(new LogEntry("Force reload of contacts into the cache"));
                        // Format slots {2} and {3} both receive the literal "true". The query is
                        // therefore changesonly=true&forceReload=true&loadImages=all.
                        sb.AppendFormat("{0}/addressbook_webapi/v1/addressbook/{1}?changesonly={2}&forceReload={3}&loadImages=all", UserSettings.AddressBookServerURL, UserSettings.MDN, "true", "true").ToString();
                    }
                    else
                    {
                        Logger.Log(new LogEntry("Import contacts changed since the last modified time, without the forceReload=true param"));
                        sb.AppendFormat("{0}/addressbook_webapi/v1/addressbook/{1}?changesonly={2}&loadImages=all", UserSettings.AddressBookServerURL, UserSettings.MDN, "true").ToString();
                    }


                    Uri address_book_url = new Uri("https://" + sb.ToString());

                    Logger.Log(new LogEntry(address_book_url.ToString()));

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address_book_url);
                    request.ContentType = "application/json";
                    // Redirects are followed inside GetResponse. The status recorded below is the
                    // status of the final reply.
                    request.AllowAutoRedirect = true;


                    // If-Modified-Since is set only for a delta sync. DateTime.Parse reads
                    // modifiedSince using the current culture. A string it cannot read throws
                    // FormatException before any request is sent, which the general catch logs,
                    // leaving status at its default.
                    if (!string.IsNullOrEmpty(modifiedSince))
                        request.IfModifiedSince = DateTime.Parse(modifiedSince);


                    // The credential is keyed by this URL's prefix with scheme "Basic", so it is
                    // offered only for requests under this address with that scheme. The user name
                    // is the MDN and the password is the login token.
                    CredentialCache cache = new CredentialCache();
                    cache.Add(address_book_url, "Basic", new NetworkCredential(UserSettings.MDN, UserSettings.LoginToken));

                    request.Credentials = cache;

                    // AuthenticationManager is process-wide. Unregistering "Basic" and registering
                    // CustomBasic changes Basic authentication for every WebRequest in the
                    // AppDomain, not just this one, and it is repeated on every attempt.
                    CustomBasic basic = new CustomBasic();
                    AuthenticationManager.Unregister("Basic");
                    AuthenticationManager.Register(basic);

                    // ensure the response is NOT cached
                    HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.BypassCache);
                    // BypassCache makes every attempt reach the server. Otherwise a polling retry
                    // after 202 could be answered from a local cache.
                    request.CachePolicy = noCachePolicy;

                    Logger.Log(new LogEntry("Addressbook sync Request : " + request.ToString()));
                    // Non-2xx replies, including 304 Not Modified, make GetResponse throw
                    // WebException. The catch below then records that status name in
                    // retVal.status.
                    var httpWebResponse = request.GetResponse() as HttpWebResponse;
                    // For an https request the response is an HttpWebResponse, so the as-cast
                    // gives a usable reference here.
                    Stream responseStream = httpWebResponse.GetResponseStream();
                    StreamReader readStream = new StreamReader(responseStream);
                    // The whole body, including any images requested through loadImages=all, is
                    // held in memory as one string.
                    string sJSONResponse = readStream.ReadToEnd();
                    // Closing the body frees the connection; an unclosed one holds it, and the
                    // requests after two such hang until they time out.
                    readStream.Close();
                    Logger.Log(new LogEntry(sJSONResponse));
                    // An empty body skips deserialization, so contacts keeps its default. The HTTP
                    // status is still recorded below.
                    if (!string.IsNullOrEmpty(sJSONResponse))
                    {
                        var serializer = new JavaScriptSerializer();
                        // The default limit of 2,097,152 characters would make large replies fail.
                        // This matters especially since every URL asks for loadImages=all.
                        serializer.MaxJsonLength = Int32.MaxValue;
                        // A body that is not valid JSON for WebAddressBookResult throws here. The
                        // general catch logs it, and status stays at its default because it is
                        // assigned only after this step.
                        WebAddressBookResult addressbookReturn = serializer
                                                                    .Deserialize<WebAddressBookResult>(sJSONResponse);
                        // Only contacts are copied from the body. Status and last-update time are
                        // taken from the HTTP response instead.
                        if (addressbookReturn != null)
                        {
                            retVal.contacts = addressbookReturn.contacts;
                        }
                    }
                    // StatusCode.ToString gives the enum name. For example, 200 gives "OK", 202
                    // gives "Accepted" and 204 gives "NoContent".
                    retVal.status = httpWebResponse.StatusCode.ToString();
                    // The status is compared against HttpStatusCode enum names, so the strings
                    // must match them exactly ("Accepted", "OK").
                    if (retVal.status == "Accepted") //202
                    {
                        Logger.Log(new LogEntry("Status: Accepted"));
                        // 202 means the server is still preparing the contacts. The loop waits and
                        // asks again rather than treating the reply as final.
                        int retryAfterSeconds = 15;
                        System.Threading.Thread.Sleep(retryAfterSeconds * 1000);
                        // Only the first delta request carries forceReload=true. Later attempts
                        // poll the cache that this first request asked the server to rebuild, so
                        // they must not trigger another rebuild.
                        reloadContactCache = false;
                        // If the twelfth attempt also returns 202, the loop ends with status
                        // "Accepted", and contacts holds whatever the last 202 body carried,
                        // possibly nothing.
                        continue;
                    }
                    // A 2xx reply other than 200 or 202, such as 204, skips this block but still
                    // ends the loop, leaving LastUpdateDateTime unset.
                    if (retVal.status == "OK")
                    {
                        Logger.Log(new LogEntry("Status: OK"));
                        // LastModified is read from the reply's Last-Modified header as a
                        // DateTime. The format line below then turns it into text.
                        var lastupdatedTime = httpWebResponse.LastModified;
                        // This format is what a later call passes back as modifiedSince. It must
                        // stay parseable by the DateTime.Parse above; for example "2014-09-09
                        // 13:05:00" round-trips.
                        retVal.LastUpdateDateTime = lastupdatedTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    Logger.Log(new LogEntry("Addressbook sync Result : " + retVal.ToString()));
                    // Any reply other than 202 ends the loop after this pass. Only a 202 leads to
                    // another attempt.
                    break;
                }




            }
            catch (WebException webEx)
            {
                // This catch sits outside the while loop, so a WebException on any attempt stops
                // the polling at once instead of retrying.
                using (WebResponse response = webEx.Response)
                {
                    var builder = new StringBuilder();

                    if (response != null)
                    {

                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        builder.AppendLine("Error code:" + httpResponse.StatusCode);

                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            builder.AppendLine(text);
                        }

                        // Callers can tell, for example, "NotModified" or "Unauthorized" apart
                        // from a reply that succeeded.
                        retVal.status = httpResponse.StatusCode.ToString();

                        Logger.Log(new LogEntry(builder.ToString()));
                    }
                }
                // webEx.Message adds the framework's own description, such as the protocol error
                // text, which the status line above does not include.
                Logger.Log(new LogEntry("Error while loading address book:" + webEx.Message + " Stack Trace :" + webEx.StackTrace));
            }
            catch (Exception e)
            {
                // Other failures, such as an unreadable modifiedSince or a body that cannot be
                // deserialized, are logged here and leave status unset.
                Logger.Log(new LogEntry("Error while loading address book:" + e.Message + " Stack Trace :" + e.StackTrace));
            }
            return retVal;
        }

        // *** FOR TESTING ONLY ***
        public static string ReadJasonFromFile()
        {
            // Returns the file's whole text. The empty catch below turns every failure, such as a
            // missing file or directory, into an empty-string result.
            try
            {
                string realPathToSampleFile = @"C:\Users\devuser\Desktop\WELNEFEN ios msb screens\new spec 09-09-2014\ab.txt";

                // StreamReader picks the encoding from a byte order mark if one is present, and
                // otherwise reads the file as UTF-8.
                using (StreamReader reader = new StreamReader(realPathToSampleFile))
                {
                    string content = reader.ReadToEnd();
                    return content;
                }
            }
            catch (Exception ex) { }

            return string.Empty;
        }

    }
}
