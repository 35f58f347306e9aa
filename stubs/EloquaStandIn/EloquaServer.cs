/*
 * Stand-in for Eloqua's REST API, kept in memory, for the calls the provider's client makes:
 * sign-in check (/id), contact fields, contacts created, updated, read and searched, and form
 * posts (/e/f2). Every call but the form post needs basic authentication as Company\User:Password
 * and answers 401 otherwise. It listens on 127.0.0.1 only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace EloquaStandIn
{
    public class EloquaServer
    {
        private static readonly string[] SearchedFields = { "emailAddress", "firstName", "lastName", "accountName" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _authorization;
        private readonly string _companyName;
        private readonly string _userName;
        private readonly Dictionary<int, JObject> _contacts = new Dictionary<int, JObject>();
        private readonly JArray _fields = new JArray();
        private int _lastContactId;

        public EloquaServer(int port, string companyName, string userName, string password)
        {
            _companyName = companyName;
            _userName = userName;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{companyName}\\{userName}:{password}"));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            var id = 100001;
            // The contact fields are always these eleven, with ids from 100001 upwards in this
            // order and only Date Created read-only; a real Eloqua instance lists the fields set
            // up in it.
            foreach (var field in new[] { "Email Address", "First Name", "Last Name", "Company", "Zip or Postal Code", "State or Province", "Salesperson", "Title", "City", "Business Phone", "Date Created" })
            {
                _fields.Add(new JObject
                {
                    ["type"] = "ContactField",
                    ["id"] = (id++).ToString(),
                    ["name"] = field,
                    ["internalName"] = "C_" + field.Replace(" ", "_"),
                    ["isReadOnly"] = field == "Date Created" ? "true" : "false"
                });
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    var context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            int status;
            string body;
            try
            {
                lock (_contacts)
                {
                    status = Handle(context.Request, out body);
                }
            }
            catch (Exception ex)
            {
                status = 400;
                body = ex.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("{") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Handle(HttpListenerRequest request, out string body)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var content = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (request.HttpMethod == "POST" && path == "/e/f2")
            {
                var form = HttpUtility.ParseQueryString(content);
                body = $"Form {form["elqFormName"]} received with {form.Count} fields.";
                return 200;
            }
            if (request.Headers["Authorization"] != _authorization)
            {
                body = "Not authenticated.";
                return 401;
            }
            var contact = Regex.Match(path, @"^/API/REST/1\.0/data/contact/(\d+)$");
            var route = request.HttpMethod + " " + (contact.Success ? "/API/REST/1.0/data/contact/{id}" : path);
            switch (route)
            {
                case "GET /id":
                    body = new JObject
                    {
                        ["site"] = new JObject { ["name"] = _companyName },
                        ["user"] = new JObject { ["username"] = _userName },
                        ["urls"] = new JObject { ["base"] = request.Url.GetLeftPart(UriPartial.Authority) }
                    }.ToString();
                    return 200;
                case "GET /API/REST/1.0/assets/contact/fields":
                    // Any page and count sent with this request are ignored and all fields come
                    // back as one page; Eloqua pages this list by those parameters.
                    body = Page(_fields.Cast<JObject>().ToList(), 1, _fields.Count);
                    return 200;
                case "POST /API/REST/1.0/data/contact":
                    var created = new JObject { ["type"] = "Contact", ["id"] = (++_lastContactId).ToString(), ["fieldValues"] = new JArray() };
                    _contacts[_lastContactId] = Merge(created, JObject.Parse(content));
                    body = created.ToString();
                    return 201;
                case "PUT /API/REST/1.0/data/contact/{id}":
                case "GET /API/REST/1.0/data/contact/{id}":
                    if (!_contacts.TryGetValue(int.Parse(contact.Groups[1].Value), out var stored))
                    {
                        body = "There was no contact with that id.";
                        return 404;
                    }
                    body = (request.HttpMethod == "PUT" ? Merge(stored, JObject.Parse(content)) : stored).ToString();
                    return 200;
                case "GET /API/REST/1.0/data/contacts":
                    var page = int.Parse(request.QueryString["page"] ?? "1");
                    var count = int.Parse(request.QueryString["count"] ?? "100");
                    var pattern = new Regex("^" + Regex.Escape(request.QueryString["search"] ?? "*").Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
                    var found = _contacts.Values.Where(c => SearchedFields.Any(f => pattern.IsMatch((string)c[f] ?? string.Empty))).ToList();
                    body = Page(found, page, count);
                    return 200;
                default:
                    body = $"No resource at {request.HttpMethod} {path}.";
                    return 404;
            }
        }

        /// <summary>
        /// Copies the sent fields onto the stored contact; field values are kept by field id, and
        /// values without a field id are left out.
        /// </summary>
        private static JObject Merge(JObject stored, JObject sent)
        {
            foreach (var property in sent.Properties().Where(p => p.Name != "id" && p.Name != "type" && p.Name != "fieldValues"))
            {
                stored[property.Name] = property.Value;
            }
            var values = (JArray)stored["fieldValues"];
            foreach (var value in (sent["fieldValues"] as JArray ?? new JArray()).Where(v => v["id"] != null))
            {
                values.Where(v => (string)v["id"] == (string)value["id"]).ToList().ForEach(v => v.Remove());
                values.Add(new JObject { ["type"] = "FieldValue", ["id"] = (string)value["id"], ["value"] = value["value"] });
            }
            return stored;
        }

        private static string Page(List<JObject> elements, int page, int count)
        {
            return new JObject
            {
                ["elements"] = new JArray(elements.Skip((page - 1) * count).Take(count)),
                ["page"] = page,
                ["pageSize"] = count,
                ["total"] = elements.Count
            }.ToString();
        }
    }
}
