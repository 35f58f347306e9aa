using LormeVexServer.MarketingAutomationIntegration.Domain;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses
{
    /// <summary>
    /// An Eloqua list or database as the CMS shows it.
    /// </summary>
    public class EloquaDataList : IDataList
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ParentName { get; set; }

        public FeatureSupport FeatureSupport { get; set; }
    }
}
