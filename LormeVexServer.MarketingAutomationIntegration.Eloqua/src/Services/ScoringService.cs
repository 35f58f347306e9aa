/*
 * Fills IScoringService for the Eloqua provider with methods that all throw NotSupportedException,
 * so no scoring data can be read through it.
 */
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using System.Collections.Generic;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Services
{
    [ServiceConfiguration(typeof(IScoringService))]
    public class ScoringService : IScoringService
    {
        private const string ScoringModelName = "Default";
        private const int ScoringModelId = 1;

        public IEnumerable<ScoringModel> GetAllScoringModels()
        {
            // Thrown on every call, as in the three methods below; no argument is inspected first.
            throw new System.NotSupportedException();
        }

        public IEnumerable<ScoringModelValues> GetScoringForProfile(Profile profile, int modelId)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable<KeyValuePair<string, string>> GetAllScoringTypes()
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable<KeyValuePair<string, string>> GetScoringRank(string scoringModelId)
        {
            throw new System.NotSupportedException();
        }
    }
}
