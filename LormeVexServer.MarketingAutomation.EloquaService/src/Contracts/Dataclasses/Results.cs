using System.Collections.Generic;

namespace LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses
{
    /// <summary>
    /// One page of contacts found by a search.
    /// </summary>
    public class ContactSearchResult
    {
        public List<Contact> elements { get; set; }
    }

    /// <summary>
    /// The contact fields defined in Eloqua.
    /// </summary>
    public class ContactFieldsResult
    {
        public List<ContactField> Elements { get; set; }
    }

    /// <summary>
    /// A contact field; IsReadOnly is "true" or "false", as Eloqua sends it.
    /// </summary>
    public class ContactField
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string IsReadOnly { get; set; }
    }

    /// <summary>
    /// A contact field's display name and its internal name (Value).
    /// </summary>
    public class ContactFieldDescription
    {
        public string DisplayName { get; set; }
        public string Value { get; set; }
    }
}
