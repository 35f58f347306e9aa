/*
 * Groups the five Eloqua service implementations behind one IProviderServices object, so callers
 * get the list, profile, program, scoring and authentication services from a single lookup.
 */
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.ServiceLocation;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Services
{
    [ServiceConfiguration(typeof(IProviderServices))]
    public class EloquaProviderService : IProviderServices
    {
        public IListService ListService { get; private set; }
        public IProfileService ProfileService { get; private set; }
        public IProgramService ProgramService { get; private set; }
        public IScoringService ScoringService { get; private set; }
        public IAuthenticationService AuthenticationService { get; private set; }

        /// <summary>
        /// All five services come in through the constructor, which the container can fill from the
        /// mappings registered in EloquaProvider.Init; the private setters keep them fixed after
        /// construction.
        /// </summary>
        public EloquaProviderService(IListService listService, IProfileService profileService, IProgramService programService, IScoringService scoringService, IAuthenticationService authenticationService)
        {
            ListService = listService;
            ProfileService = profileService;
            ProgramService = programService;
            ScoringService = scoringService;
            AuthenticationService = authenticationService;
        }
    }
}
