/*
 * Implements the marketing automation provider for Eloqua: it registers the Eloqua service
 * implementations with StructureMap, reports whether the stored credentials are complete, and
 * turns XForm posts into saved contacts. A form post goes through ProcessXFormData, which rebuilds
 * field names from the XForm instance and checks the email address. It then hands the fields to
 * PushDataToConnector, which saves the contact and writes its id into the _elmai_trk tracking
 * cookie that ProfileService later reads. Settings are read through the Eloqua manager on every
 * access. SaveSettings validates the plain credentials before protecting them and passing them to
 * the base class store. The manager, repository and log are created lazily unless the internal
 * constructor supplies them.
 */
using LormeVexServer.Framework.Localization;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.MarketingAutomationIntegration.Core.Enums;
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Constants;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework;
using LormeVexServer.MarketingAutomationIntegration.Helpers;
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using LormeVexServer.XForms;
using LormeVexServer.XForms.Util;
using log4net;
using StructureMap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;

namespace LormeVexServer.MarketingAutomationIntegration
{
    /// <summary>
    /// Registered as a singleton, so one instance and its lazily created manager, repository and
    /// log serve all requests; per-request data comes only from HttpContext and method arguments.
    /// </summary>
    [ServiceConfiguration(typeof(IProvider), Lifecycle = ServiceInstanceScope.Singleton)]
    public class EloquaProvider : ProviderBase
    {
        private const string ProviderName = "Eloqua";
        private ILog _log;
        private IEloquaManager _eloqua;
        private IProviderRepository _providerRepository;

        #region "Injected services"

        private ILog Log => _log ?? (_log = LogManager.GetLogger(typeof(EloquaProvider)));

        /// <summary>
        /// Created on first use; the internal constructor can supply a replacement so tests never
        /// reach the real manager.
        /// </summary>
        private IEloquaManager EloquaManager => _eloqua ?? (_eloqua = new EloquaManager());
        public override IProviderSettings Settings
        {
            get
            {
                // Not cached: every read of Settings, including the checks in IsReady and
                // GetDashboardUrl, asks the manager again.
                return EloquaManager.GetEloquaSettings();
            }
        }

        private IProviderRepository ProviderRepository => _providerRepository ?? (_providerRepository = new ProviderRepository());

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public EloquaProvider() { }

        /// <summary>
        /// Constructor for the class used specifically for unit testing
        /// </summary>
        /// <param name="logMock"></param>
        /// <param name="providerRepositoryMock"></param>
        /// <param name="eloquaManagerMock"></param>
        internal EloquaProvider(ILog logMock, IProviderRepository providerRepositoryMock, IEloquaManager eloquaManagerMock)
        {
            this._log = logMock;
            this._providerRepository = providerRepositoryMock;
            this._eloqua = eloquaManagerMock;
        }

        public override string Name
        {
            get
            {
                // The display name comes from the localization resources under
                // /LormeVexServer/Eloqua/providername, and SaveSettings passes this same string to
                // SecurityHelper.Protect, so the protection input depends on those resources.
                return LocalizationService.Current.GetString(string.Format("/LormeVexServer/{0}/providername", ProviderName));
            }
        }

        public override void Init(ServiceConfigurationContext serviceConfigurationContext)
        {
            Log.InfoFormat("Init Eloqua provider with its Context and Services");

            // Add any services structuremap specific implementations to the service pipline
            serviceConfigurationContext.StructureMap().Configure(spm =>
            {

                spm.For<IListService>().Use<Eloqua.Services.ListService>();
                spm.For<IProfileService>().Use<Eloqua.Services.ProfileService>();
                spm.For<IProgramService>().Use<Eloqua.Services.ProgramService>();
                spm.For<IScoringService>().Use<Eloqua.Services.ScoringService>();
                spm.For<IAuthenticationService>().Use<Eloqua.Services.AuthenticationService>();
                spm.For<IProviderServices>().Use<Eloqua.Services.EloquaProviderService>();
                spm.For<IProviderRepository>().Use<Eloqua.Framework.ProviderRepository>();
            });

            var settings = this.Settings;
        }

        /// <summary>
        /// Gets the URL to use for the Eloqua dashboard
        /// </summary>
        public override string GetDashboardUrl()
        {
            var eloquaSettings = this.EloquaManager.GetEloquaSettings();
            // A stored user name sends the user to the Eloqua login page; without one, the user is
            // sent to the connector settings page on the current site to enter credentials.
            if (Settings != null && !string.IsNullOrEmpty(eloquaSettings.UserName))
            {
                return "https://login.eloqua.com/";
            }
            else
            {
                // Needs a current HTTP request, because the host part of the returned URL is
                // rebuilt from it.
                Uri uri = HttpContext.Current.Request.Url;
                string strPort = string.Empty;
                if (uri.Port != 80)
                {
                    strPort = ":" + uri.Port;
                }
                var strHost = uri.Scheme + "://" + uri.Host + strPort;
                var connectorUrl = ModuleHelper.GetConnectorSettingsUrlString();

                // Return redirect URL
                return string.Format("{0}{1}", strHost, connectorUrl);
            }

        }

        /// <summary>
        /// Is settings Ok to work with
        /// </summary>
        /// <returns></returns>
        public override bool IsReady()
        {
            // All three credentials must be present and not blank; a settings object of another
            // type also counts as not ready.
            var settings = Settings as EloquaSettings;
            return settings != null && !string.IsNullOrWhiteSpace(settings.UserName)
                      && !string.IsNullOrWhiteSpace(settings.Password) && !string.IsNullOrWhiteSpace(settings.CompanyName);
        }

        /// <summary>
        /// Get form data for process
        /// </summary>
        /// <param name="sender">FormPostHandler</param>
        /// <param name="e">The form data</param>
        public override void ProcessXFormData(object sender, XFormDataEventArgs e)
        {
            var formData = e.FormData;
            var metaURI = this.GetAutomationData(formData);

            // The automation value must contain a slash after its first character, so "a/b" is
            // handled, while "ab" and "/ab" mean the form is not mapped to this provider.
            if (string.IsNullOrEmpty(metaURI) || metaURI.IndexOf('/') <= 0)
            {
                Log.Debug("Current XForm post does not belong to Eloqua, do nothing");
                return;
            }

            // The email need to be validate after the mapping
            string email = string.Empty;
            Dictionary<string, string> mappingProfile = new Dictionary<string, string>();
            // Each child of the instance element is one submitted field; without an instance
            // element an empty map is pushed.
            var node = formData.Data.SelectSingleNode("//instance");
            if (node != null)
            {
                // The Key names are changed to not include underscores
                foreach (XmlNode profileNode in node.ChildNodes)
                {
                    // XForm element names cannot hold spaces, so single underscores stand for
                    // spaces and double underscores for a literal underscore; "~" holds the double
                    // underscores aside while the singles are replaced. Example: Email_Address
                    // becomes "Email Address" and first__name becomes "first_name".
                    var profileKey = profileNode.Name.Replace("__", "~").Replace("_", " ").Replace("~", "_");
                    // Dictionary.Add throws ArgumentException if two child elements give the same
                    // key, such as a repeated element name.
                    mappingProfile.Add(profileKey, profileNode.InnerText);
                }

            }

            // Check if email field is already been mapped
            var emailKvPair = mappingProfile.FirstOrDefault(kv => kv.Key.Equals("email address", StringComparison.InvariantCultureIgnoreCase));
            // A missing match returns the default pair, whose key is null, so this test tells
            // whether an "email address" field was found, compared case-insensitively.
            if (!emailKvPair.Equals(default(KeyValuePair<string, string>)))
            {
                // An empty email is dropped from the map so no blank value is sent; a non-empty
                // one must pass validation, or the whole submission fails with ArgumentException
                // before anything is saved.
                if (string.IsNullOrEmpty(emailKvPair.Value))
                {
                    mappingProfile.Remove(emailKvPair.Key);
                }
                else
                {
                    if (!StringHelper.IsValidEmail(emailKvPair.Value))
                    {
                        throw new ArgumentException("Could not submit form, email of profile is invalid.", "email");
                    }
                    email = emailKvPair.Value;
                }
            }

            // profile Attributes
            PushDataToConnector(mappingProfile, email);
        }

        /// <summary>
        /// Get the automation data from XFormData
        /// </summary>
        /// <param name="formData"></param>
        /// <returns></returns>
        public virtual string GetAutomationData(XFormData formData)
        {
            return GetMarketingAutomationDataFromXForm(formData);
        }

        /// <summary>
        /// Saves the fields as a contact and stores the returned id in the tracking cookie, but
        /// only when a contact with a positive id comes back.
        /// </summary>
        public virtual void PushDataToConnector(Dictionary<string, string> profileAttributes, object cookieValue = null)
        {
            // Assign tracking cookie with the id of the saved contact
            var contact = EloquaManager.SaveContact(profileAttributes);
            if (contact != null && contact.id > 0)
            {
                // This cookie name must match the one ProviderRepository.GetTrackingCookie reads,
                // or ProfileService.GetCurrentProfile cannot find the contact.
                ProviderRepository.UpsertTrackingCookie(ELConstants.CookieName, contact.id);
            }
        }

        public virtual void ValidateProviderSettings(IProviderSettings settings)
        {
            // A settings object of another type reaches the manager as null.
            EloquaManager.ValidateCredentials(settings as EloquaSettings);
        }

        /// <summary>
        /// Runs in a fixed order: type check, validation against Eloqua with the plain credentials,
        /// protection of each credential, then storage. Protecting first would send the protected
        /// strings to validation. LastUpdated is the value ProviderRepository orders stored
        /// settings by.
        /// </summary>
        public override IProviderSettings SaveSettings(IProviderSettings settings)
        {
            Log.InfoFormat("Eloqua settings has been submitted by user.");

            var eloquaSettings = settings as EloquaSettings;
            if (eloquaSettings == null)
            {
                // Null, or any settings type other than EloquaSettings, ends here with
                // NullReferenceException.
                throw new NullReferenceException(string.Format("Invalid settings type for {0} settings", Name));
            }

            // Do Eloqua Service login and validate settings
            this.ValidateProviderSettings(eloquaSettings);

            // Encrypt credential strings using this providers name
            eloquaSettings.LastUpdated = DateTime.Now;
            eloquaSettings.UserName = SecurityHelper.Protect(this.Name, eloquaSettings.UserName);
            eloquaSettings.Password = SecurityHelper.Protect(this.Name, eloquaSettings.Password);
            eloquaSettings.CompanyName = SecurityHelper.Protect(this.Name, eloquaSettings.CompanyName);

            Log.InfoFormat("Eloqua settings has been passed to SaveSettings method in the base class.");

            // Save provider settings using base class method
            return this.SaveProviderSettings(eloquaSettings);

        }

        /// <summary>
        /// save the provider settings
        /// added because of unit tests only, could not mock the base class methods
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual IProviderSettings SaveProviderSettings(IProviderSettings settings)
        {
            // Save provider settings using base class method
            return base.SaveSettings(settings);
        }

        /// <summary>
        /// We do not need to track anonymous site visitors with Eloqua at this time so return an empty string.
        /// </summary>
        /// <returns></returns>
        public override string GetWebTrackingCode()
        {
            // No tracking script is produced for any visitor.
            return string.Empty;
        }

        /// <summary>
        /// Saves the fields as a contact like PushDataToConnector does, but leaves the cookie
        /// alone; objectType, listId and formName do not affect the call. The result is a boxed
        /// int? holding the new contact id, or 0 when no contact or no positive id came back.
        /// </summary>
        public override object SaveObject(Dictionary<string, string> profileAttributes, string objectType, int listId = 0, string formName = "")
        {
            int? contactId = 0;
            var savedEloquaContact = this.EloquaManager.SaveContact(profileAttributes);
            if (savedEloquaContact != null && savedEloquaContact.id > 0)
            {
                contactId = savedEloquaContact.id;
            }
            return contactId;
        }

        /// <summary>
        /// objectType is ignored; the value always goes to the _elmai_trk cookie.
        /// </summary>
        public override void UpsertTrackingCookie(string cookieValue, string objectType = "")
        {
            ProviderRepository.UpsertTrackingCookie(ELConstants.CookieName, cookieValue);
        }
    }

}
