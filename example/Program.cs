/*
 * The example host: does the CMS's part for the Eloqua provider. In an ASP.NET application domain
 * (System.Web, hosted in-process) it finds the provider by its ServiceConfiguration attribute,
 * calls Init with a ServiceConfigurationContext and makes it the active provider; an HttpListener
 * on 127.0.0.1 hands each request (method, headers with cookies, body) to ASP.NET and the answer
 * (status, headers with Set-Cookie, body) back.
 * Usage: Example.exe [PORT]   (default 8090)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.ServiceLocation;
using StructureMap;

namespace Example
{
    /// <summary>
    /// Runs in the default application domain and reaches Host, which lives in the domain
    /// CreateApplicationHost creates, through a remoting proxy.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A non-numeric argument makes int.Parse throw before the listener starts.
            var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            // The executable's own directory is the site's physical path. The returned object is a
            // proxy, so each Process call crosses the domain boundary, with arguments and results
            // marshalled.
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", AppDomain.CurrentDomain.BaseDirectory);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Example site on http://127.0.0.1:{port}/Admin.aspx (also Form.aspx, Profile.aspx, Lists.aspx)");
            // Loops until the process ends. Each accepted request goes to the thread pool, so one
            // slow page does not hold up the next GetContext.
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Bridge(host, context, port));
            }
        }

        private static void Bridge(Host host, HttpListenerContext context, int port)
        {
            var request = context.Request;
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            // Flattens the headers into a name, value, name, value array, which WorkerRequest
            // reads back in pairs. A header with several values arrives as the comma-joined string
            // that NameValueCollection returns.
            var headers = request.Headers.AllKeys.SelectMany(k => new[] { k, request.Headers[k] }).ToArray();
            // Uri.Query begins with a question mark, which is stripped so the worker request gets
            // only the query itself; for example, ?a=1 becomes a=1.
            var answer = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body.ToArray(), port, out var status, out var answerHeaders);
            var response = context.Response;
            response.StatusCode = status;
            // Content-Type and Location go through their own response properties, and
            // Content-Length is left to the listener. Every other pair is appended, so each
            // Set-Cookie entry is kept.
            for (var i = 0; i < answerHeaders.Length; i += 2)
            {
                if (answerHeaders[i] == "Content-Type") response.ContentType = answerHeaders[i + 1];
                else if (answerHeaders[i] == "Location") response.RedirectLocation = answerHeaders[i + 1];
                else if (answerHeaders[i] != "Content-Length") response.AppendHeader(answerHeaders[i], answerHeaders[i + 1]);
            }
            response.OutputStream.Write(answer, 0, answer.Length);
            response.Close();
        }
    }

    /// <summary>
    /// Lives in the ASP.NET application domain: starts the provider once and runs the requests.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// The host's container, into which the provider registered its services.
        /// </summary>
        public static IContainer Container { get; } = new Container();

        /// <summary>
        /// Runs once, when the application domain builds the host, so the provider is active before
        /// the first request.
        /// </summary>
        public Host()
        {
            // Loads every DLL in the bin folder and takes the first type whose attribute names
            // IProvider. If there is none, First throws and the host never starts.
            var provider = Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll")
                .Select(file => Assembly.Load(AssemblyName.GetAssemblyName(file)))
                .SelectMany(assembly => assembly.GetTypes())
                .First(type => type.GetCustomAttributes<ServiceConfigurationAttribute>().Any(a => a.ServiceType == typeof(IProvider)));
            var active = (IProvider)Activator.CreateInstance(provider);
            // The provider registers into the static Container, which lives only in this
            // application domain.
            active.Init(new ServiceConfigurationContext(Container));
            WorkingContext.Current.ActiveProvider = active;
        }

        /// <summary>
        /// Returning null stops the remoting lease from expiring, so Main's proxy stays usable for
        /// the life of the process.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public byte[] Process(string verb, string path, string query, string[] headers, byte[] body, int port, out int status, out string[] answerHeaders)
        {
            var request = new WorkerRequest(verb, path, query, headers, body, port);
            HttpRuntime.ProcessRequest(request);
            // EndOfRequest sets Done when ASP.NET finishes. After one minute, whatever status,
            // headers and body were captured so far are returned.
            request.Done.WaitOne(TimeSpan.FromMinutes(1));
            status = request.Status;
            answerHeaders = request.AnswerHeaders.ToArray();
            return request.Answer.ToArray();
        }
    }

    /// <summary>
    /// One request as ASP.NET sees it, with its answer captured.
    /// </summary>
    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly string _verb;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly byte[] _body;
        private readonly int _port;

        /// <summary>
        /// SimpleWorkerRequest takes the page path relative to the application root, hence the
        /// trimmed slash. Output goes to TextWriter.Null because the overrides below capture the
        /// answer.
        /// </summary>
        public WorkerRequest(string verb, string path, string query, string[] headers, byte[] body, int port)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            _verb = verb;
            // A repeated name overwrites the earlier value, and lookups ignore case.
            for (var i = 0; i < headers.Length; i += 2) _headers[headers[i]] = headers[i + 1];
            _body = body;
            _port = port;
        }

        public ManualResetEvent Done { get; } = new ManualResetEvent(false);
        /// <summary>
        /// Remains 200 unless ASP.NET calls SendStatus.
        /// </summary>
        public int Status { get; private set; } = 200;
        public List<string> AnswerHeaders { get; } = new List<string>();
        public MemoryStream Answer { get; } = new MemoryStream();

        public override string GetHttpVerbName() => _verb;
        public override string GetServerName() => "127.0.0.1";
        public override int GetLocalPort() => _port;
        /// <summary>
        /// Known headers are looked up by their standard name in the same dictionary; a header that
        /// is absent gives null.
        /// </summary>
        public override string GetKnownRequestHeader(int index) => GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) => _headers.TryGetValue(name, out var value) ? value : null;
        /// <summary>
        /// Bridge has already read the whole body, so it is reported as fully preloaded and ASP.NET
        /// never asks to read more.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() => _body;
        public override int GetPreloadedEntityBodyLength() => _body.Length;
        public override int GetTotalEntityBodyLength() => _body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override void SendStatus(int statusCode, string statusDescription) => Status = statusCode;
        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        /// <summary>
        /// Stored as flat name and value pairs, like the request headers, so repeated headers are
        /// not merged.
        /// </summary>
        public override void SendUnknownResponseHeader(string name, string value) => AnswerHeaders.AddRange(new[] { name, value });
        public override void SendResponseFromMemory(byte[] data, int length) => Answer.Write(data, 0, length);
        /// <summary>
        /// Nothing is sent here; Process returns the captured bytes only after EndOfRequest.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() => Done.Set();
    }
}
