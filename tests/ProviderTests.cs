using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.MarketingAutomationIntegration;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.MarketingAutomationIntegration.Core.Enums;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Services;
using LormeVexServer.ServiceLocation;
using LormeVexServer.XForms;
using LormeVexServer.XForms.Util;
using StructureMap;
using Xunit;

namespace LormeVexServer.Eloqua.Tests
{
    [Collection("Eloqua")]
    public class ProviderTests
    {
        private readonly EloquaFixture _eloqua;

        public ProviderTests(EloquaFixture eloqua)
        {
            _eloqua = eloqua;
        }

        /// <summary>
        /// Starts the provider as the host does: found by its attribute, then Init with a context.
        /// </summary>
        private static IContainer StartProvider()
        {
            // Single fails unless exactly one type in the provider's assembly carries the
            // attribute for IProvider. Init then registers the provider's services in this fresh
            // container, which the tests query.
            var container = new Container();
            var type = typeof(EloquaProvider).Assembly.GetTypes()
                .Single(t => t.GetCustomAttributes<ServiceConfigurationAttribute>().Any(a => a.ServiceType == typeof(IProvider)));
            ((IProvider)Activator.CreateInstance(type)).Init(new ServiceConfigurationContext(container));
            return container;
        }

        /// <summary>
        /// Fields alternate element name and value. For example, Form("Eloqua/Contact",
        /// "firstName", "Ann") gives a root element holding an instance element with a firstName
        /// child whose text is Ann. Names must be valid XML element names, or CreateElement throws.
        /// </summary>
        private static XFormDataEventArgs Form(string mapping, params string[] fields)
        {
            var data = new XmlDocument();
            var instance = data.AppendChild(data.CreateElement("root")).AppendChild(data.CreateElement("instance"));
            for (var i = 0; i < fields.Length; i += 2)
            {
                instance.AppendChild(data.CreateElement(fields[i])).InnerText = fields[i + 1];
            }
            return new XFormDataEventArgs(new XFormData { Data = data, MarketingAutomationData = mapping });
        }

        /// <summary>
        /// Stores a settings record directly, later than the fixture's, and removes it afterwards.
        /// </summary>
        private static void WithStoredSettings(EloquaSettings settings, Action test)
        {
            // Save returns the record's id, which is all the repository needs to delete the record
            // afterwards.
            var id = DynamicDataStoreFactory.Instance.GetStore(typeof(EloquaSettings)).Save(settings);
            try
            {
                test();
            }
            finally
            {
                // Deleting in finally makes the fixture's record the latest again even when the
                // test fails, so later tests read working credentials.
                new ProviderRepository().DeleteProviderSettings(id);
            }
        }

        [Fact]
        public void StartUpRegistersTheEloquaServices()
        {
            var container = StartProvider();

            var services = container.GetInstance<IProviderServices>();
            Assert.IsType<EloquaProviderService>(services);
            Assert.IsType<ListService>(services.ListService);
            Assert.IsType<ProfileService>(services.ProfileService);
            Assert.IsType<ProgramService>(services.ProgramService);
            Assert.IsType<ScoringService>(services.ScoringService);
            Assert.IsType<AuthenticationService>(services.AuthenticationService);
            Assert.IsType<ProviderRepository>(container.GetInstance<IProviderRepository>());
        }

        [Fact]
        public void ConfiguredProviderReportsItsState()
        {
            var provider = new EloquaProvider();

            var settings = Assert.IsType<EloquaSettings>(provider.Settings);
            Assert.Equal(EloquaFixture.User, settings.UserName);
            Assert.Equal(EloquaFixture.Password, settings.Password);
            Assert.Equal(EloquaFixture.Company, settings.CompanyName);
            Assert.True(provider.IsReady());
            Assert.Equal("Eloqua", provider.Name);
            Assert.Equal("https://login.eloqua.com/", provider.GetDashboardUrl());
            Assert.Equal(string.Empty, provider.GetWebTrackingCode());
        }

        [Fact]
        public void FormPostSavesTheContact()
        {
            var name = "Form" + Guid.NewGuid().ToString("N");

            new EloquaProvider().ProcessXFormData(this, Form("Eloqua/Contact",
                "emailAddress", name + "@example.com", "firstName", name, "title", "Buyer",
                "elqFormName", "Contact", "elqSiteID", "1", "elqFormUrl", "http://127.0.0.1:8091/e/f2"));

            Assert.Contains(new KeyValuePair<string, string>("title", "Buyer"),
                new EloquaManager().GetContact(new Dictionary<string, object> { { "search", name } }));
        }

        [Fact]
        public void SaveObjectReturnsTheNewContactId()
        {
            var id = new EloquaProvider().SaveObject(new Dictionary<string, string> { { "lastName", "Saved" } }, "Contact");

            var contact = new EloquaManager().GetContact(new Dictionary<string, object> { { "id", id } });
            Assert.Contains(new KeyValuePair<string, string>("lastName", "Saved"), contact);
        }

        [Fact]
        public void ListsComeFromEloqua()
        {
            // BlankCredentialMakesTheProviderNotReady leaves another provider active, so the
            // fixture's provider is put back before the list service is built.
            WorkingContext.Current.ActiveProvider = _eloqua.Provider;
            var lists = StartProvider().GetInstance<IProviderServices>().ListService;

            Assert.Equal("Contact", lists.GetLists().Single().Name);
            Assert.Equal("Eloqua.Contact", ((EloquaDataList)lists.GetDatabases().Single()).ParentName);
            var columns = lists.GetListColumns(0).ToList();
            Assert.Contains("emailAddress", columns);
            Assert.Contains("accountName", columns);
            Assert.DoesNotContain("company", columns);
            Assert.DoesNotContain("dateCreated", columns);
            Assert.Equal(columns, lists.GetFilteredListColumns(0));
            Assert.Equal(columns, lists.GetListColumnRecords(0).Select(r => r.Key));
        }

        [Fact]
        public void SettingsStoreReturnsTheLatestRecordUntilItIsDeleted()
        {
            var store = DynamicDataStoreFactory.Instance.GetStore(typeof(EloquaSettings));
            // The three records are ordered by LastUpdated: the unnamed one is newest, then
            // "latest", then "older", all later than the fixture's. The newest record, which has
            // no user name, is not the one read, so "latest" comes back; once "latest" is deleted,
            // "older" does.
            var unnamed = store.Save(new EloquaSettings { LastUpdated = new DateTime(2102, 1, 1) });
            var latest = store.Save(new EloquaSettings { UserName = "latest", LastUpdated = new DateTime(2101, 1, 1) });
            var older = store.Save(new EloquaSettings { UserName = "older", LastUpdated = new DateTime(2100, 1, 1) });
            var repository = new ProviderRepository();
            try
            {
                Assert.Equal("latest", ((EloquaSettings)repository.GetProviderSettings()).UserName);
                repository.DeleteProviderSettings(latest);
                Assert.Equal("older", ((EloquaSettings)repository.GetProviderSettings()).UserName);
            }
            finally
            {
                repository.DeleteProviderSettings(unnamed);
                repository.DeleteProviderSettings(older);
            }
        }

        [Fact]
        public void ProgramScoringAndAuthenticationAreUnsupported()
        {
            var services = StartProvider().GetInstance<IProviderServices>();

            // Only the by-status query answers, with null; the other calls here throw
            // NotSupportedException.
            Assert.Null(services.ProgramService.GetProgramsByStatus(default(ProgramStatus)));
            Assert.Throws<NotSupportedException>(() => services.ProgramService.GetAllPrograms());
            Assert.Throws<NotSupportedException>(() => services.ScoringService.GetAllScoringModels());
            Assert.Throws<NotSupportedException>(() => services.AuthenticationService.GetOAuthToken(false));
            Assert.Throws<NotSupportedException>(() => services.ProfileService.GetProfile(0, 1));
        }

        [Fact]
        public void FormFieldNamesTurnUnderscoresIntoSpaces()
        {
            var provider = new CapturingProvider();

            // "Email_Address" becomes "Email Address", and the doubled underscore in "first__name"
            // becomes a single one, "first_name". The email's value is what arrives as the cookie
            // value.
            provider.ProcessXFormData(this, Form("Eloqua/Contact", "Email_Address", "ann@example.com", "first__name", "Ann"));

            Assert.Equal(new[] { "Email Address", "first_name" }, provider.Attributes.Keys);
            Assert.Equal("ann@example.com", provider.Email);
        }

        [Fact]
        public void FormWithBadEmailOrNoMappingSavesNothing()
        {
            var provider = new CapturingProvider();

            // A malformed email throws. A null mapping, one with nothing before the slash, or one
            // with no slash pushes nothing, so Attributes is still null.
            Assert.Throws<ArgumentException>(() => provider.ProcessXFormData(this, Form("Eloqua/Contact", "Email_Address", "not-an-email")));
            provider.ProcessXFormData(this, Form(null, "firstName", "Ann"));
            provider.ProcessXFormData(this, Form("/Contact", "firstName", "Ann"));
            provider.ProcessXFormData(this, Form("EloquaContact", "firstName", "Ann"));

            Assert.Null(provider.Attributes);
        }

        [Fact]
        public void BlankCredentialMakesTheProviderNotReady()
        {
            // A password of one space counts as blank. The record's LastUpdated puts it ahead of
            // the fixture's, so the new provider reads it.
            WithStoredSettings(new EloquaSettings { UserName = "blank", Password = " ", CompanyName = EloquaFixture.Company, LastUpdated = new DateTime(2100, 1, 1) }, () =>
            {
                var provider = new EloquaProvider();
                WorkingContext.Current.ActiveProvider = provider;

                Assert.False(provider.IsReady());
                // While the active provider is not ready, the list service returns no lists.
                Assert.Empty(new ListService().GetLists());
            });
        }

        [Fact]
        public void SaveSettingsRefusesOtherSettingsTypes()
        {
            // Settings that are not EloquaSettings end in a NullReferenceException instead of
            // being stored.
            Assert.Throws<NullReferenceException>(() => new EloquaProvider().SaveSettings(new OtherSettings()));
        }

        private class OtherSettings : IProviderSettings
        {
        }

        /// <summary>
        /// Keeps what a form post would push to Eloqua.
        /// </summary>
        private class CapturingProvider : EloquaProvider
        {
            public Dictionary<string, string> Attributes { get; private set; }
            public object Email { get; private set; }

            public override void PushDataToConnector(Dictionary<string, string> profileAttributes, object cookieValue = null)
            {
                Attributes = profileAttributes;
                Email = cookieValue;
            }
        }
    }
}
