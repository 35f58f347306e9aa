using System;
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.MarketingAutomation.EloquaService.Service;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework;
using Xunit;

namespace LormeVexServer.Eloqua.Tests
{
    [Collection("Eloqua")]
    public class EloquaManagerTests
    {
        private static Dictionary<string, object> Criteria(string key, object value) => new Dictionary<string, object> { { key, value } };

        [Fact]
        public void SavedContactsAreFoundAgain()
        {
            var manager = new EloquaManager();
            var name = "Look" + Guid.NewGuid().ToString("N");

            var first = manager.SaveContact(new Dictionary<string, string> { { "firstName", name }, { "title", "Chief" } });
            var second = manager.SaveContact(new Dictionary<string, string> { { "emailAddress", name + "@example.com" }, { "city", "Lyon" } });

            Assert.NotEqual(first.id, second.id);
            var byId = manager.GetContact(Criteria("id", first.id)).ToList();
            Assert.Contains(new KeyValuePair<string, string>("firstName", name), byId);
            Assert.Contains(new KeyValuePair<string, string>("title", "Chief"), byId);
            Assert.Contains(new KeyValuePair<string, string>("id", first.id.ToString()), byId);
            // With both keys given, the id wins: "Lyon" alone would find the second contact, yet
            // the result equals the first one's.
            Assert.Equal(byId, manager.GetContact(new Dictionary<string, object> { { "search", "Lyon" }, { "id", first.id } }));
            // A search result holds only the found contact's field values, here city=Lyon, without
            // its id or the email it was found by.
            Assert.Equal(new[] { new KeyValuePair<string, string>("city", "Lyon") }, manager.GetContact(Criteria("search", name + "@example.com")));
            Assert.Empty(manager.GetContact(Criteria("id", 999999)));
            Assert.Contains(new KeyValuePair<string, string>("100009", "Lyon"), manager.RetrieveAllObjectInstances());
            Assert.Contains(new KeyValuePair<string, string>("Email Address", "C_Email_Address"), manager.GetContactDefinition());
            Assert.Contains(new KeyValuePair<string, string>("businessPhone", "businessPhone"), manager.GetContactFields());
        }

        [Fact]
        public void CredentialsAreCheckedByEloqua()
        {
            var manager = new EloquaManager();

            manager.ValidateCredentials(new EloquaSettings { UserName = EloquaFixture.User, Password = EloquaFixture.Password, CompanyName = EloquaFixture.Company });
            var refused = Assert.Throws<EloquaServiceException>(() => manager.ValidateCredentials(
                new EloquaSettings { UserName = EloquaFixture.User, Password = "wrong", CompanyName = EloquaFixture.Company }));
            Assert.Contains("Not authenticated.", refused.Message);
        }

        [Fact]
        public void CredentialsNeedEveryField()
        {
            var manager = new EloquaManager();

            // Null settings end in a NullReferenceException. Each missing field gives a plain
            // Exception whose message has a space at each end.
            Assert.Throws<NullReferenceException>(() => manager.ValidateCredentials(null));
            Assert.Equal(" Username is required. ", Assert.Throws<Exception>(() => manager.ValidateCredentials(
                new EloquaSettings { Password = "p", CompanyName = "c" })).Message);
            Assert.Equal(" Password is required. ", Assert.Throws<Exception>(() => manager.ValidateCredentials(
                new EloquaSettings { UserName = "u", CompanyName = "c" })).Message);
            Assert.Equal(" CompanyName is required. ", Assert.Throws<Exception>(() => manager.ValidateCredentials(
                new EloquaSettings { UserName = "u", Password = "p" })).Message);
        }
    }
}
