/*
 * Stand-in for the CMS's marketing-automation provider contract: IProvider, the ProviderBase class
 * whose SaveSettings stores settings in the dynamic data store and which reads a form's
 * marketing-automation mapping, the settings and services contracts, and the working context
 * that names the active provider.
 */
using System.Collections.Generic;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using LormeVexServer.XForms;
using LormeVexServer.XForms.Util;

namespace LormeVexServer.MarketingAutomationIntegration.Core
{
    /// <summary>
    /// Settings of a provider, stored by the host.
    /// </summary>
    public interface IProviderSettings
    {
    }

    public interface IProvider
    {
        string Name { get; }
        IProviderSettings Settings { get; }
        void Init(ServiceConfigurationContext serviceConfigurationContext);
        string GetDashboardUrl();
        bool IsReady();
        void ProcessXFormData(object sender, XFormDataEventArgs e);
        IProviderSettings SaveSettings(IProviderSettings settings);
        string GetWebTrackingCode();
        object SaveObject(Dictionary<string, string> profileAttributes, string objectType, int listId = 0, string formName = "");
        void UpsertTrackingCookie(string cookieValue, string objectType = "");
    }

    public abstract class ProviderBase : IProvider
    {
        public abstract string Name { get; }
        public abstract IProviderSettings Settings { get; }
        public abstract void Init(ServiceConfigurationContext serviceConfigurationContext);
        public abstract string GetDashboardUrl();
        public abstract bool IsReady();
        public abstract void ProcessXFormData(object sender, XFormDataEventArgs e);
        public abstract string GetWebTrackingCode();
        public abstract object SaveObject(Dictionary<string, string> profileAttributes, string objectType, int listId = 0, string formName = "");
        public abstract void UpsertTrackingCookie(string cookieValue, string objectType = "");

        /// <summary>
        /// Stores the settings in the dynamic data store of their type.
        /// </summary>
        public virtual IProviderSettings SaveSettings(IProviderSettings settings)
        {
            DynamicDataStoreFactory.Instance.GetStore(settings.GetType()).Save(settings);
            return settings;
        }

        /// <summary>
        /// The form's marketing-automation mapping, such as "Eloqua/Contact"; null when unmapped.
        /// </summary>
        protected string GetMarketingAutomationDataFromXForm(XFormData formData)
        {
            return formData?.MarketingAutomationData;
        }
    }

    public interface IProviderServices
    {
        IListService ListService { get; }
        IProfileService ProfileService { get; }
        IProgramService ProgramService { get; }
        IScoringService ScoringService { get; }
        IAuthenticationService AuthenticationService { get; }
    }

    public interface IWorkingContext
    {
        IProvider ActiveProvider { get; }
    }

    /// <summary>
    /// The host sets the active provider at start-up.
    /// </summary>
    public class WorkingContext : IWorkingContext
    {
        public static WorkingContext Current { get; } = new WorkingContext();

        public IProvider ActiveProvider { get; set; }
    }
}
