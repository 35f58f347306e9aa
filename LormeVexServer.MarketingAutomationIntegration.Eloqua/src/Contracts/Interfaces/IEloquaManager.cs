using System.Collections.Generic;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses;
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces
{
    /// <summary>
    /// Eloqua Manager, concentrates all the operations provided by Eloqua to MAI framework
    /// </summary>
    public interface IEloquaManager
    {

        /// <summary>
        /// Gets the eloqua settings.
        /// </summary>
        /// <returns>The eloqua settings.</returns>
        EloquaSettings GetEloquaSettings();

        /// <summary>
        /// Saves the contact.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <returns>Saved Contact</returns>
        Contact SaveContact(Dictionary<string, string> attributes);

        /// <summary>
        /// Gets the contact definition.
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <returns>List of KeyValuePair&lt;System.String, System.String&gt;.</returns>
        List<KeyValuePair<string, string>> GetContactDefinition(int listId = 0);

        /// <summary>
        /// Retrieves all object instances.
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <returns>List of KeyValuePair&lt;System.String, System.String&gt;.</returns>
        List<KeyValuePair<string, string>> RetrieveAllObjectInstances(int listId = 0);

        /// <summary>
        /// Gets the contact.
        /// </summary>
        /// <param name="lookupCriteria">The lookup criteria.</param>
        /// <returns>IEnumerable&lt;KeyValuePair&lt;System.String, System.String&gt;&gt;.</returns>
        IEnumerable<KeyValuePair<string, string>> GetContact(Dictionary<string, object> lookupCriteria);

        /// <summary>
        /// Gets the database lists.
        /// </summary>
        /// <returns>IEnumerable&lt;IDataList&gt;.</returns>
        IEnumerable<IDataList> GetDatabaseLists();

        /// <summary>
        /// Gets the contact lists.
        /// </summary>
        /// <returns>IEnumerable&lt;IDataList&gt;.</returns>
        IEnumerable<IDataList> GetContactLists();

        /// <summary>
        /// Gets the contact fields.
        /// </summary>
        /// <returns>List of KeyValuePair&lt;System.String, System.String&gt;.</returns>
        List<KeyValuePair<string, string>> GetContactFields();

        /// <summary>
        /// Validate the given credentials
        /// </summary>
        /// <param name="settings">Settings to validate for (username, company name, password)</param>
        void ValidateCredentials(EloquaSettings settings);
    }
}
