/*
 * Satisfies IAuthenticationService for the Eloqua provider without offering any token retrieval.
 */
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using System.Diagnostics.CodeAnalysis;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Services
{
    [ServiceConfiguration(typeof(IAuthenticationService))]
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// This method is no longer used and is expected to be removed in the at some stage.
        /// </summary>
        /// <param name="ignoreCache"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        [ExcludeFromCodeCoverage]
        public string GetOAuthToken(bool ignoreCache)
        {
            // Every call throws NotSupportedException whatever ignoreCache is, so callers must not
            // ask this provider for an OAuth token.
            throw new System.NotSupportedException();
        }
    }
}
