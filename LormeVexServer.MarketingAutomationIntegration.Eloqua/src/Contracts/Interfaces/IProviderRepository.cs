/*
 * Declares a contract for reading and upserting a tracking cookie and loading settings, leaving
 * storage to implementations.
 */
using LormeVexServer.MarketingAutomationIntegration.Core;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces
{
    public interface IProviderRepository
    {
        string GetTrackingCookie();
        void UpsertTrackingCookie(string cookie, object value);

        IProviderSettings GetProviderSettings();
    }
}
