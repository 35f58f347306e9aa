/*
 * Loads the active provider's stored credentials, fills in the account name and company fields,
 * and writes the values back through the provider when the administrator saves a change. Page_Load
 * runs on every request, including postbacks. It sets EloquaSettings before the click handler
 * runs, and the handler reads it. On save, the handler compares the stored values with the typed
 * ones and calls SaveSettings only when something differs or is missing. It then shows either a
 * status message or the exception text.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using LormeVexServer.MarketingAutomationIntegration.Core;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Views.Eloqua.Admin
{
    /// <summary>
    /// Eloqua Admin settings page
    /// </summary>
    public class Settings : UserControlBase
    {
        protected PlaceHolder uxSettings;
        protected HtmlGenericControl pErrorMessage;
        protected HtmlGenericControl pStatusMessage;
        protected Label lblUserName;
        protected TextBox uxUserName;
        protected RequiredFieldValidator userNamerequired;
        protected Label lblPassword;
        protected TextBox uxPassword;
        protected RequiredFieldValidator passwordRequired;
        protected Label lblCompanyName;
        protected TextBox uxCompanyName;
        protected RequiredFieldValidator CompanyNameRequired;
        protected Button uxSave;

        /// <summary>
        /// Gets the eloqua settings.
        /// </summary>
        /// <value>The eloqua settings.</value>
        public EloquaSettings EloquaSettings { get; set; }

        /// <summary>
        /// Gets the current provider.
        /// </summary>
        /// <value>The current provider.</value>
        EloquaProvider CurrentProvider
        {
            get
            {
                // The as cast yields null rather than throwing when the active provider is of
                // another type.
                return WorkingContext.Current.ActiveProvider as EloquaProvider;
            }
        }

        /// <summary>
        /// Pages the load.
        /// </summary>
        /// <param name="sender">
        /// The object sending the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="T:System.EventArgs"/> instance containing the event data.
        /// </param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs on postbacks too, so uxSave_OnClick compares against the stored values;
            // EloquaSettings is null when the provider's Settings object is not an EloquaSettings.
            EloquaSettings = CurrentProvider.Settings as EloquaSettings;

            // Fields are filled only on the first request so that text posted back by the user is
            // not overwritten before the save handler reads it; the password box is never filled
            // from storage.
            if (EloquaSettings != null && !IsPostBack)
            {
                 this.uxUserName.Text = EloquaSettings.UserName;
                 this.uxCompanyName.Text = EloquaSettings.CompanyName;
            }

            this.lblUserName.Text = Translate("/LormeVexServer/Eloqua/admin/usernamelbl");
            this.lblPassword.Text = Translate("/LormeVexServer/Eloqua/admin/passwordlbl");
            this.lblCompanyName.Text = Translate("/LormeVexServer/Eloqua/admin/companynamelbl");
            this.uxSave.Text = Translate("/LormeVexServer/Eloqua/admin/savebtn");

            uxSettings.Visible = true;
        }

        /// <summary>
        /// Handles the OnClick event of the save button.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected void uxSave_OnClick(object sender, EventArgs e)
        {
            // Both messages are hidden first so that only the outcome of this click is shown.
            pErrorMessage.Visible = false;
            pStatusMessage.Visible = false;

            // Nothing is saved while any required-field validator fails.
            if (Page.IsValid)
            {
                try
                {
                    var newProviderConfiguration = false;
                    var isChanged = false;

                    // With no stored settings, empty values are used and the configuration is
                    // flagged as new so that the check below always leads to a save.
                    if (EloquaSettings == null)
                    {
                        EloquaSettings = new EloquaSettings
                                             {
                                                 UserName = string.Empty,
                                                 Password = string.Empty,
                                                 CompanyName = string.Empty
                                             };
                        newProviderConfiguration = true;
                    }

                    // Name and company compare case-insensitively under the current culture, but
                    // the password compares exactly; for example, stored "Acme" against typed
                    // "ACME" with the same user and password counts as unchanged. Any empty stored
                    // value forces a save.
                    if (newProviderConfiguration ||
                            string.IsNullOrEmpty(EloquaSettings.UserName) ||
                            string.IsNullOrEmpty(EloquaSettings.Password) ||
                            string.IsNullOrEmpty(EloquaSettings.CompanyName) ||
                            !string.Equals(EloquaSettings.UserName, uxUserName.Text, StringComparison.CurrentCultureIgnoreCase) ||
                            EloquaSettings.Password != uxPassword.Text ||
                            !string.Equals(EloquaSettings.CompanyName, uxCompanyName.Text, StringComparison.CurrentCultureIgnoreCase)
                        )
                    {
                        EloquaSettings.UserName = uxUserName.Text;
                        EloquaSettings.Password = uxPassword.Text;
                        EloquaSettings.CompanyName = uxCompanyName.Text;
                        // The local server time is recorded with each change of credentials.
                        EloquaSettings.LastUpdated = DateTime.Now;
                        isChanged = true;
                    }

                    if (isChanged)
                    {
                        //save settings
                        CurrentProvider.SaveSettings(EloquaSettings);
                    }

                    uxSettings.Visible = true;
                    pStatusMessage.Visible = true;
                    pErrorMessage.Visible = false;
                }
                catch (Exception ex)
                {
                    // An exception from SaveSettings shows only its message here; the status
                    // message stays hidden because it was cleared at the start of the click.
                    pErrorMessage.Visible = true;
                    pErrorMessage.InnerText = ex.Message;
                }
            }
        }
    }
}
