using System.Collections.Generic;

namespace LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses
{
    /// <summary>
    /// An Eloqua contact as the REST API carries it: the standard fields by name, every other
    /// field as a field value with the field's id.
    /// </summary>
    public class Contact
    {
        public int id { get; set; }
        public string emailAddress { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string accountName { get; set; }
        public string postalCode { get; set; }
        public string province { get; set; }
        public string salesPerson { get; set; }
        public List<FieldValue> fieldValues { get; set; }
    }

    /// <summary>
    /// The value of one contact field.
    /// </summary>
    public class FieldValue
    {
        public int? id { get; set; }
        public string value { get; set; }
    }
}
