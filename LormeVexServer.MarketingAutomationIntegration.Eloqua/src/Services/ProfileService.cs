/*
 * Builds the current visitor's profile from the Eloqua contact whose id is held in the tracking
 * cookie written when a form is submitted. GetCurrentProfile reads the cookie through the
 * repository and asks the manager for the contact with that id. It then copies each returned field
 * into the profile's columns, picking out the email address and the numeric id along the way.
 * Every other profile operation throws NotSupportedException.
 */
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework;
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using log4net;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Services
{
    [ServiceConfiguration(typeof(IProfileService))]
    public class ProfileService : IProfileService
    {
        private ILog _log;
        private IProviderRepository _providerRepository;
        private IEloquaManager _eloqua;

        private ILog Log => _log ?? (_log = LogManager.GetLogger(typeof(ProfileService)));

        private IProviderRepository ProviderRepository => _providerRepository ?? (_providerRepository = new ProviderRepository());

        private IEloquaManager EloquaManager => _eloqua ?? (_eloqua = new EloquaManager());

        public ProfileService()
        {
        }

        /// <summary>
        /// Lets tests supply the log, repository and manager instead of the lazily created
        /// defaults.
        /// </summary>
        internal ProfileService(ILog logMock, IProviderRepository providerRepositoryMock, IEloquaManager eloquaManagerMock)
        {
            _log = logMock;
            _providerRepository = providerRepositoryMock;
            _eloqua = eloquaManagerMock;
        }

        [ExcludeFromCodeCoverage]
        public bool AddProfileToList(int listId, long profileId)
        {
            throw new System.NotSupportedException();
        }

        [ExcludeFromCodeCoverage]
        public string CreateProfile(Profile newProfile)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Get current profile
        /// </summary>
        /// <returns>Current profile</returns>
        public Profile GetCurrentProfile()
        {
            // Get the tracking cookie
            string trackingCookieId = ProviderRepository.GetTrackingCookie();

            // No request, no cookie, or a cookie that cannot be unprotected all give null, so an
            // unknown visitor has no profile.
            if (trackingCookieId == null)
            {
                return null;
            }

            Dictionary<string, object> criteria = new Dictionary<string, object>();

            // The contact is looked up by its id only, using the decoded cookie value as a string.
            criteria.Add("id", trackingCookieId);

            IEnumerable<KeyValuePair<string, string>> fields = EloquaManager.GetContact(criteria);

            if (fields != null && fields.Any())
            {
                var columns = new Dictionary<string, object>();

                string email = string.Empty;
                long profileId = 0;

                foreach (var field in fields)
                {
                    // Every field is kept as a column; Dictionary.Add throws if the manager
                    // returns the same key twice.
                    columns.Add(field.Key, field.Value);
                    // Matched case-insensitively and without a space, so both EmailAddress and
                    // emailaddress fill Email.
                    if (field.Key.ToLower() == "emailaddress")
                    {
                        email = field.Value;
                    }
                    if (field.Key.ToLower() == "id")
                    {
                        // An id that does not parse leaves Id at 0: "123" gives 123, while "abc"
                        // gives 0.
                        long.TryParse(field.Value, out profileId);
                    }
                }
                var newProfile = new Profile()
                {
                    Id = profileId,
                    Email = email,
                    Columns = columns
                };
                return newProfile;
            }
            // A null or empty field set means no contact was found and yields no profile.
            return null;
        }

        /// <summary>
        /// Get the profiles id data list (database)
        /// </summary>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public Profile GetCurrentProfileFromSource(int sourceId)
        {
            // not needed for Eloqua.
            return GetCurrentProfile();
        }

        public Profile GetProfile(int databaseId, long profileId)
        {
            // Like the other database-level operations below, this throws NotSupportedException
            // for every input.
            throw new System.NotSupportedException();
        }

        public bool OptInProfile(int databaseId, long profileId)
        {
            throw new System.NotSupportedException();
        }

        public bool OptOutProfile(int databaseId, long profileId)
        {
            throw new System.NotSupportedException();
        }

        public bool RemoveProfile(int databaseId, long profileId)
        {
            throw new System.NotSupportedException();
        }

        public bool UpdateProfile(int databaseId, long profileId, Dictionary<string, object> fieldsToUpdate, bool addMissingColumns)
        {
            throw new System.NotSupportedException();
        }
    }
}
