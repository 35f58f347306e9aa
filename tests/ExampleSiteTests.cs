using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace LormeVexServer.Eloqua.Tests
{
    /// <summary>
    /// The jobs that need a web request, through the example host over HTTP.
    /// </summary>
    [Collection("Eloqua")]
    public class ExampleSiteTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite _site;

        public ExampleSiteTests(ExampleSite site)
        {
            _site = site;
        }

        [Fact]
        public void SettingsScreenSavesCheckedCredentials()
        {
            Assert.Contains(">User name</label>", _site.Get("Admin.aspx"));

            Assert.Contains("The Eloqua settings have been saved.", _site.SaveSettings(EloquaFixture.User, EloquaFixture.Password, EloquaFixture.Company));
            Assert.Contains($"value=\"{EloquaFixture.User}\"", _site.Get("Admin.aspx"));
        }

        [Fact]
        public void SettingsScreenShowsRefusalsAndMissingFields()
        {
            var refused = _site.SaveSettings(EloquaFixture.User, "wrong", EloquaFixture.Company);
            Assert.Contains("Eloqua answered 401 Unauthorized: Not authenticated.", refused);
            Assert.DoesNotContain("have been saved", refused);

            var empty = _site.SaveSettings(EloquaFixture.User, string.Empty, EloquaFixture.Company);
            Assert.Contains("Password is required.", empty);
            Assert.DoesNotContain("have been saved", empty);
        }

        [Fact]
        public void FormPostTracksTheVisitorWhoseProfileIsShown()
        {
            // Tests run in no fixed order, so this one saves working credentials itself before
            // posting.
            _site.SaveSettings(EloquaFixture.User, EloquaFixture.Password, EloquaFixture.Company);
            var email = Guid.NewGuid().ToString("N") + "@example.com";

            Assert.Contains("The contact has been saved.", _site.Post("Form.aspx", "emailAddress", email, "firstName", "Ann", "title", "Buyer"));
            var profile = _site.Get("Profile.aspx");
            Assert.Contains("Email: " + email, profile);
            Assert.Contains("<td>title</td><td>Buyer</td>", profile);
            var id = Regex.Match(profile, @"Id: (\d+)").Groups[1].Value;

            // A post without an email still reaches the same contact, found through the tracking
            // cookie the first post set. The profile keeps its id and email and shows the new
            // first name.
            _site.Post("Form.aspx", "firstName", "Anna");
            // The tracking cookie is persistent, here expiring more than 300 days ahead.
            Assert.True(_site.Cookies.GetCookies(new Uri("http://127.0.0.1:8090/"))["_elmai_trk"].Expires > DateTime.Now.AddDays(300));
            profile = _site.Get("Profile.aspx");
            Assert.Contains($"Id: {id}, Email: {email}", profile);
            Assert.Contains("<td>firstName</td><td>Anna</td>", profile);
        }

        [Fact]
        public void TrackingCookieReadsOnlyUnderItsOwnName()
        {
            _site.SaveSettings(EloquaFixture.User, EloquaFixture.Password, EloquaFixture.Company);
            _site.Post("Form.aspx", "emailAddress", Guid.NewGuid().ToString("N") + "@example.com");
            var uri = new Uri("http://127.0.0.1:8090/");
            var written = _site.Cookies.GetCookies(uri)["_elmai_trk"].Value;

            _site.ForgetCookies();
            Assert.Contains("No profile", _site.Get("Profile.aspx"));
            // The same value under another cookie name is not read as the tracking cookie.
            _site.Cookies.Add(uri, new Cookie("other", written));
            Assert.Contains("No profile", _site.Get("Profile.aspx"));
        }

        [Fact]
        public void UnconfiguredSiteSendsTheDashboardToTheSettingsScreen()
        {
            // A second host on its own port, disposed at the end of the block. Its Lists page
            // reports the provider as not ready and gives the dashboard as its own Admin.aspx.
            using (var site = new ExampleSite(8092))
            {
                Assert.Contains("ready: False, dashboard: http://127.0.0.1:8092/Admin.aspx", site.Get("Lists.aspx"));
            }
        }
    }
}
