using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LormeVexServer.MarketingAutomationIntegration;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeVexServer.Eloqua.Tests
{
    /// <summary>
    /// Starts the Eloqua stand-in on 127.0.0.1:8091 (the address in App.config and the example's
    /// Web.config) and stores working credentials through the provider, as the admin screen does.
    /// </summary>
    public class EloquaFixture : IDisposable
    {
        private readonly Process _standIn;

        public const string Company = "DemoCompany";
        public const string User = "demo.user";
        public const string Password = "demo-pass";

        public EloquaFixture()
        {
            _standIn = Launch("EloquaStandIn.exe", $"8091 {Company} {User} {Password}", AppDomain.CurrentDomain.BaseDirectory);
            Provider = new EloquaProvider();
            Provider.SaveSettings(new EloquaSettings { UserName = User, Password = Password, CompanyName = Company });
            WorkingContext.Current.ActiveProvider = Provider;
        }

        public EloquaProvider Provider { get; }

        /// <summary>
        /// Starts a program of this solution under Mono and waits for its first line, which it
        /// prints once it listens.
        /// </summary>
        internal static Process Launch(string program, string arguments, string folder)
        {
            var process = Process.Start(new ProcessStartInfo("mono", $"{program} {arguments}")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine();
            return process;
        }

        public void Dispose()
        {
            _standIn.Kill();
            _standIn.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit builds one EloquaFixture for all classes marked [Collection("Eloqua")] and disposes it
    /// after the last of them.
    /// </summary>
    [CollectionDefinition("Eloqua")]
    public class EloquaCollection : ICollectionFixture<EloquaFixture>
    {
    }

    /// <summary>
    /// The example host run as its own process, as README's start command runs it, with a browser's
    /// cookie jar.
    /// </summary>
    public class ExampleSite : IDisposable
    {
        private readonly Process _process;
        private readonly int _port;

        public ExampleSite() : this(8090)
        {
        }

        internal ExampleSite(int port)
        {
            _port = port;
            // Maps this test build's folder to the example's, so .../tests/bin/Debug/ becomes
            // .../example/bin/Debug/; a path without tests/bin is used unchanged.
            var folder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory)
                .Replace(Path.Combine("tests", "bin"), Path.Combine("example", "bin"));
            _process = EloquaFixture.Launch("Example.exe", port.ToString(), folder);
        }

        public CookieContainer Cookies { get; private set; } = new CookieContainer();

        public void ForgetCookies() => Cookies = new CookieContainer();

        public string Get(string page) => Send(page, null);

        /// <summary>
        /// Posts name=value pairs; returns the answer's body.
        /// </summary>
        public string Post(string page, params string[] fields)
        {
            var form = new List<string>();
            for (var i = 0; i < fields.Length; i += 2)
            {
                form.Add(Uri.EscapeDataString(fields[i]) + "=" + Uri.EscapeDataString(fields[i + 1]));
            }
            return Send(page, string.Join("&", form));
        }

        /// <summary>
        /// Submits the admin Settings screen with the given values, as a browser would.
        /// </summary>
        public string SaveSettings(string user, string password, string company)
        {
            var page = Get("Admin.aspx");
            // Reads the value attribute that follows the given id. When the page lacks it, the
            // failed match gives an empty string.
            string Hidden(string name) => Regex.Match(page, $"id=\"{name}\" value=\"([^\"]*)\"").Groups[1].Value;
            // The $-joined names are the form field names of the settings control's inputs and
            // Save button. View state and event validation are sent back so the post is taken as a
            // postback of this page.
            return Post("Admin.aspx", "__VIEWSTATE", Hidden("__VIEWSTATE"), "__EVENTVALIDATION", Hidden("__EVENTVALIDATION"),
                "uxEloquaSettings$uxUserName", user, "uxEloquaSettings$uxPassword", password,
                "uxEloquaSettings$uxCompanyName", company, "uxEloquaSettings$uxSave", "Save");
        }

        private string Send(string page, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{_port}/{page}");
            request.CookieContainer = Cookies;
            request.Timeout = 120000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                var bytes = Encoding.UTF8.GetBytes(form);
                request.GetRequestStream().Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (var response = request.GetResponse())
                {
                    return new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                throw new WebException(new StreamReader(e.Response.GetResponseStream()).ReadToEnd(), e);
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
