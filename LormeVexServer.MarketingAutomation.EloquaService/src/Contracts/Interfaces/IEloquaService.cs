using System.Collections.Generic;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses;

namespace LormeVexServer.MarketingAutomation.EloquaService.Contracts.Interfaces
{
    /// <summary>
    /// The Eloqua operations the provider uses.
    /// </summary>
    public interface IEloquaService
    {
        /// <summary>
        /// The user this client signs in as; null or empty when it has no credentials.
        /// </summary>
        string UserName { get; }

        Contact CreateContact(Contact contact);

        /// <summary>
        /// Updates the contact whose id the given contact carries.
        /// </summary>
        Contact UpdateContact(Contact contact);

        /// <summary>
        /// The contact with this id, or null when Eloqua has none.
        /// </summary>
        Contact GetContact(int id);

        ContactSearchResult SearchContacts(string searchText, int page, int count);

        ContactFieldsResult GetContactFields();

        List<ContactFieldDescription> DescribeContact(int contactTypeId);

        /// <summary>
        /// Posts the attributes to an Eloqua form URL and returns the server's answer.
        /// </summary>
        string PostForm(Dictionary<string, string> attributes, string formUrl);

        /// <summary>
        /// Signs in with the given credentials; throws when Eloqua refuses them.
        /// </summary>
        void GetSystemStatus(string userName, string password, string companyName);
    }
}
