using System;
using LormeVexServer.MarketingAutomationIntegration.Core;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses
{
    /// <summary>
    /// Eloqua credentials as the provider stores them; stored values are protected.
    /// </summary>
    public class EloquaSettings : IProviderSettings
    {
        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the company name.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets when the credentials were last changed.
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }
}
