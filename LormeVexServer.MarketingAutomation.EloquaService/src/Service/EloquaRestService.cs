/*
 * Wraps Eloqua's REST data and asset endpoints for the provider. Each public call builds a path,
 * and Send turns the payload into JSON, adds a basic authorization header built from the stored
 * company, user and password, and passes everything to Request. Request performs the HTTP exchange
 * and turns an error answer into an EloquaServiceException that keeps the status code. The stored
 * credentials are shared by every Send and change only in the three-argument constructor or after
 * a successful GetSystemStatus. PostForm sends to an absolute URL with no authorization, and
 * GetSystemStatus checks the credentials it is given, not the stored ones.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Interfaces;
using Newtonsoft.Json;

namespace LormeVexServer.MarketingAutomation.EloquaService.Service
{
    /// <summary>
    /// Client of Eloqua's REST API (1.0) over HTTP and JSON, signing in with basic authentication
    /// as "Company\User:Password". The base URL comes from the appSetting EloquaRestBaseUrl. An
    /// error answer from Eloqua becomes an exception that carries Eloqua's message.
    /// </summary>
    public class EloquaRestService : IEloquaService
    {
        private const string BaseUrlSetting = "EloquaRestBaseUrl";
        private const string DataPath = "/API/REST/1.0/data/";

        /// <summary>
        /// Null properties are left out of the JSON entirely, so a Contact with only some fields
        /// set sends just those fields, not nulls for the rest.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Read by Send on every call together with UserName; the default constructor leaves all
        /// three null.
        /// </summary>
        private string _companyName;
        private string _password;

        public EloquaRestService()
        {
        }

        public EloquaRestService(string companyName, string userName, string password)
        {
            _companyName = companyName;
            UserName = userName;
            _password = password;
        }

        public string UserName { get; private set; }

        /// <summary>
        /// Read again on every request, so a changed appSetting applies to the next call. The
        /// trailing slash is trimmed because every appended path starts with one, so a setting
        /// ending in a slash still yields a single slash before API.
        /// </summary>
        private static string BaseUrl => (ConfigurationManager.AppSettings[BaseUrlSetting] ?? "https://secure.eloqua.com/").TrimEnd('/');

        #region IEloquaService Members

        public Contact CreateContact(Contact contact)
        {
            return Send<Contact>("POST", DataPath + "contact", contact);
        }

        public Contact UpdateContact(Contact contact)
        {
            // The id comes from the contact itself and is also sent in the body; an unset id of 0
            // gives the path contact/0.
            return Send<Contact>("PUT", DataPath + "contact/" + contact.id, contact);
        }

        public Contact GetContact(int id)
        {
            // Only a 404 becomes null; any other error status still throws. A failure with no HTTP
            // answer, such as a timeout, propagates as a WebException.
            try
            {
                return Send<Contact>("GET", DataPath + "contact/" + id + "?depth=complete", null);
            }
            catch (EloquaServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public ContactSearchResult SearchContacts(string searchText, int page, int count)
        {
            // searchText is escaped as a single query value, so an & or = in it cannot split the
            // query. A null searchText makes EscapeDataString throw before any request is made.
            return Send<ContactSearchResult>("GET", $"{DataPath}contacts?search={Uri.EscapeDataString(searchText)}&page={page}&count={count}&depth=complete", null);
        }

        public ContactFieldsResult GetContactFields()
        {
            // Uses the assets path rather than DataPath and asks for one page of up to 1000
            // fields; no further pages are fetched.
            return Send<ContactFieldsResult>("GET", "/API/REST/1.0/assets/contact/fields?depth=complete&count=1000", null);
        }

        /// <summary>
        /// The REST API has one contact type, so its fields describe it whatever the type id.
        /// </summary>
        public List<ContactFieldDescription> DescribeContact(int contactTypeId)
        {
            // Keeps Eloqua's order, mapping Name to DisplayName and InternalName to Value.
            return GetContactFields().Elements
                .Select(f => new ContactFieldDescription { DisplayName = f.Name, Value = f.InternalName }).ToList();
        }

        public string PostForm(Dictionary<string, string> attributes, string formUrl)
        {
            var body = string.Join("&", attributes.Select(a => Uri.EscapeDataString(a.Key) + "=" + Uri.EscapeDataString(a.Value ?? string.Empty)));
            return Request("POST", formUrl, "application/x-www-form-urlencoded", body, null);
        }

        /// <summary>
        /// Asks Eloqua who the credentials belong to. A successful check signs this client in with
        /// them, so that later calls use the credentials that were checked last.
        /// </summary>
        public void GetSystemStatus(string userName, string password, string companyName)
        {
            // A refusal throws here, before the assignments below, so rejected credentials leave
            // the stored ones unchanged.
            Request("GET", BaseUrl + "/id", null, null, Authorization(companyName, userName, password));
            _companyName = companyName;
            UserName = userName;
            _password = password;
        }

        #endregion

        private T Send<T>(string method, string path, object content)
        {
            // content is null for every GET, so those requests carry no body and no Content-Type.
            var body = content == null ? null : JsonConvert.SerializeObject(content, JsonSettings);
            var answer = Request(method, BaseUrl + path, "application/json", body, Authorization(_companyName, UserName, _password));
            return JsonConvert.DeserializeObject<T>(answer);
        }

        private static string Authorization(string companyName, string userName, string password)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{companyName}\\{userName}:{password}"));
        }

        private static string Request(string method, string url, string contentType, string body, string authorization)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Only PostForm passes null, so form posts carry no Authorization header.
            if (authorization != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = authorization;
            }
            try
            {
                if (body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    request.ContentType = contentType;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                // For an error status, GetResponse throws a WebException, which the filter below
                // catches.
                using (var response = request.GetResponse())
                {
                    return ReadAll(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                // Only WebExceptions that carry an HTTP answer are translated. The error body is
                // read into the message before the response is disposed; for example, a 404 reads
                // "Eloqua answered 404 Not Found: " followed by the body.
                using (error)
                {
                    throw new EloquaServiceException(error.StatusCode, $"Eloqua answered {(int)error.StatusCode} {error.StatusDescription}: {ReadAll(error)}");
                }
            }
        }

        private static string ReadAll(WebResponse response)
        {
            // Disposing the reader also closes the response stream it wraps.
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// An error answer from Eloqua.
    /// </summary>
    public class EloquaServiceException : Exception
    {
        /// <summary>
        /// Keeps the status so callers such as GetContact can single out one code.
        /// </summary>
        public EloquaServiceException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
