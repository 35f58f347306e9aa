namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Constants
{
    /// <summary>
    /// Eloqua constants
    /// </summary>
    public static class ELConstants
    {
        /// <summary>
        /// Database Name
        /// </summary>
        public const string DatabaseName = "Contact";

        /// <summary>
        /// Cookie Name
        /// </summary>
        public const string CookieName = "_elmai_trk";
    }
}
