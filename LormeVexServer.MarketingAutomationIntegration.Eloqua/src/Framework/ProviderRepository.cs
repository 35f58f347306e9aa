/*
 * Reads and writes the Eloqua tracking cookie and stored settings: cookie calls go to Utilities
 * under the fixed name _elmai_trk, and settings live in the LormeVexServer dynamic data store for
 * EloquaSettings.
 */
using System.Linq;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Data;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Constants;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.ServiceLocation;
using System.Diagnostics.CodeAnalysis;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework
{
    [ServiceConfiguration(typeof(IProviderRepository))]
    [ExcludeFromCodeCoverage]
    public class ProviderRepository : IProviderRepository
    {
        public string GetTrackingCookie()
        {
            return Utilities.GetTrackingCookie(ELConstants.CookieName);
        }

        /// <summary>
        /// The id and type overloads ignore their argument and read the same single cookie.
        /// </summary>
        public string GetTrackingCookie(int objectId)
        {
            return GetTrackingCookie();
        }

        public string GetTrackingCookie(string objectType)
        {
            return GetTrackingCookie();
        }

        public void UpsertTrackingCookie(string cookie, object value)
        {
            Utilities.UpsertTrackingCookie(cookie, value);
        }

        public IProviderSettings GetProviderSettings()
        {
            // Picks the record with the latest LastUpdated among those with a non-null user
            // name: with records saved at 10:00 and 11:00, the 11:00 one is returned. The result
            // is null when the store holds none.
            return DynamicDataStoreFactory.Instance.GetStore(typeof(EloquaSettings)).LoadAll<EloquaSettings>()
                .OrderByDescending(x => x.LastUpdated).FirstOrDefault(x => x.UserName != null);
        }

        public void DeleteProviderSettings(Identity Id)
        {
            DynamicDataStoreFactory.Instance.GetStore(typeof(EloquaSettings)).Delete(Id);
        }
    }
}
