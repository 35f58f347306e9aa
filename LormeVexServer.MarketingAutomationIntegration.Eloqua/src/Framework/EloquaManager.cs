/*
 * Bridges the integration layer to an Eloqua REST client: it reads stored provider settings,
 * decrypting credential fields, and lazily builds the client from them. Contact saves split
 * incoming attributes three ways: values mapped onto Contact properties, custom field values
 * matched by camel-cased field names, and elq-prefixed form settings. The contact is then updated
 * or created depending on the tracking cookie, and the form is posted when a form URL is present.
 * Lookups turn service contacts back into name-value pairs using the same camel-cased names. Most
 * public methods log a start and end entry and log, then rethrow, any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Dataclasses;
using LormeVexServer.MarketingAutomation.EloquaService.Contracts.Interfaces;
using LormeVexServer.MarketingAutomation.EloquaService.Service;
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Constants;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.DataClasses;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces;
using LormeVexServer.MarketingAutomationIntegration.Helpers;
using LormeVexServer.Framework.Localization;
using log4net;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework
{
    /// <summary>
    /// Implements IEloquaManager; the public constructor reads settings eagerly, while the internal
    /// one takes collaborators directly and lets the lazy properties fill any passed as null.
    /// </summary>
    public class EloquaManager : IEloquaManager
    {
        private ILog _log;
        private IProviderRepository _providerRepository;
        /// <summary>
        /// Null until built from settings; the EloquaService property rebuilds it whenever it is
        /// null or has an empty UserName.
        /// </summary>
        private IEloquaService _eloquaService;

        /// <summary>
        /// Set by the dictionary overload of ConvertAttrToContact and shrunk by GetObject, which
        /// removes the keys it mapped onto Contact properties; only the leftover keys become custom
        /// field values.
        /// </summary>
        private Dictionary<string, string> Attributes { get; set; }

        /// <summary>
        /// The client is built only when settings exist and carry a user name. A failing client
        /// constructor is logged and swallowed, leaving _eloquaService null for ValidateService to
        /// retry later. GetEloquaSettings runs outside the try, so a repository or decryption
        /// failure still escapes the constructor.
        /// </summary>
        public EloquaManager()
        {
            var settings = GetEloquaSettings();
            if (settings != null && !string.IsNullOrEmpty(settings.UserName))
            {
                try
                {
                    _eloquaService = new EloquaRestService(settings.CompanyName, settings.UserName, settings.Password);
                }
                catch (Exception ex)
                {
                    Log.Error($"EloquaManager constructor: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Reads no settings, so nothing is read from the repository or decrypted at construction.
        /// </summary>
        internal EloquaManager(ILog logMock, IProviderRepository providerRepositoryMock, IEloquaService eloquaServiceMock)
        {
            _log = logMock;
            _providerRepository = providerRepositoryMock;
            _eloquaService = eloquaServiceMock;
        }

        /// <summary>
        /// Created on first use if none was injected.
        /// </summary>
        private ILog Log => _log ?? (_log = LogManager.GetLogger(typeof(EloquaManager)));

        private IProviderRepository ProviderRepository => _providerRepository ?? (_providerRepository = new ProviderRepository());

        private IEloquaService EloquaService
        {
            get
            {
                // Runs on every access, so each call may re-read settings while no client with a
                // user name exists; the parameterless EloquaRestService is the fallback when the
                // settings give no user name.
                ValidateService();
                return _eloquaService ?? (_eloquaService = new EloquaRestService());
            }
        }

        /// <summary>
        /// Passed as the first argument of SecurityHelper.Unprotect for every decrypted setting, so
        /// decryption depends on this localized value.
        /// </summary>
        private string ProviderName => LocalizationService.Current.GetString("/LormeVexServer/Eloqua/providername");

        #region IEloquaManager Members

        /// <summary>
        /// To get settings from provider settings
        /// </summary>
        /// <returns>EloquaSettings object </returns>
        public EloquaSettings GetEloquaSettings()
        {
            try
            {
                Log.Info(" EloquaSettings started.");
                // The as cast yields null when the repository returns no settings or another
                // settings type, and that null is returned to the caller.
                var eloquaSettings = ProviderRepository.GetProviderSettings() as EloquaSettings;
                if (eloquaSettings != null)
                {
                    // Each field is decrypted only when it tests as encrypted, so plain values
                    // pass through; decrypted values are written back onto the settings object
                    // itself.
                    if (SecurityHelper.IsEncrypted(eloquaSettings.UserName))
                    {
                        eloquaSettings.UserName = SecurityHelper.Unprotect(ProviderName, eloquaSettings.UserName);
                    }
                    if (SecurityHelper.IsEncrypted(eloquaSettings.Password))
                    {
                        eloquaSettings.Password = SecurityHelper.Unprotect(ProviderName, eloquaSettings.Password);
                    }
                    if (SecurityHelper.IsEncrypted(eloquaSettings.CompanyName))
                    {
                        eloquaSettings.CompanyName = SecurityHelper.Unprotect(ProviderName, eloquaSettings.CompanyName);
                    }
                }
                return eloquaSettings;
            }
            catch (Exception ex)
            {
                string message = $"EloquaSettings - {ex.Message}";
                Log.Error(message);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                Log.Info(" EloquaSettings Ended.");
            }
        }

        /// <summary>
        /// Save attribute to Eloqua Contact in the database
        /// </summary>
        /// <param name="attributes">Dictionary from Eloqua Contact</param>
        /// <returns>Eloqua contact</returns>
        public Contact SaveContact(Dictionary<string, string> attributes)
        {
            try
            {
                Log.Info(" SaveContact started.");
                // Keys starting with elq are form settings kept out of the contact; for example
                // {emailAddress, elqFormUrl} splits into {elqFormUrl} and {emailAddress}.
                var formSettings = attributes.Where(attr => attr.Key.StartsWith("elq")).ToDictionary(d => d.Key, d => d.Value);
                var remainingAttributes = attributes.Where(attr => !attr.Key.StartsWith("elq")).ToDictionary(d => d.Key, d => d.Value);

                // remainingAttributes is a new dictionary, so the keys GetObject removes from it
                // never touch the caller's attributes, which PostForm later receives whole.
                var eloquaContact = ConvertAttrToContact(remainingAttributes);

                // The tracking cookie holds the id of the contact to update.
                var trackingCookie = ProviderRepository.GetTrackingCookie();
                if (!string.IsNullOrEmpty(trackingCookie))
                {
                    // int.Parse throws on a non-numeric cookie; the catch below logs and rethrows
                    // it before the contact is saved.
                    eloquaContact.id = int.Parse(trackingCookie);
                }
                // A cookie means an existing contact is updated, otherwise a new one is created;
                // the service response is what the method returns.
                var response = !string.IsNullOrEmpty(trackingCookie) ? EloquaService.UpdateContact(eloquaContact) : EloquaService.CreateContact(eloquaContact);

                // The form is posted only after the contact is saved, so a failed post is rethrown
                // even though the save already happened.
                if (formSettings.ContainsKey("elqFormUrl"))
                {
                    Log.Info(" Post Form started.");
                    var respMsg = EloquaService.PostForm(attributes, formSettings["elqFormUrl"]);
                    Log.Info($" Post Form ended. Message from server - {respMsg}");
                }

                return response;
            }
            catch (Exception ex)
            {
                string message = $"SaveContact - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" SaveContact Ended.");
            }
        }

        /// <summary>
        /// Retrieving all objects
        /// </summary>
        /// <param name="listId">0: Contact</param>
        /// <returns>A list of name-value pair objects (email id, name)</returns>
        public List<KeyValuePair<string, string>> RetrieveAllObjectInstances(int listId = 0)
        {
            try
            {
                Log.Info(" RetrieveAllObjectInstances started.");
                var objectAttributes = new List<KeyValuePair<string, string>>();
                // Reads page 1 with up to 9999 wildcard matches; contacts beyond that page are not
                // read.
                var contacts = EloquaService.SearchContacts("*", 1, 9999);
                if (contacts?.elements != null && contacts.elements.Any())
                {
                    // Flattens every contact's field values into pairs keyed by the field id as
                    // text. Pairs are not grouped, so two contacts that both have field 100 yield
                    // two pairs keyed 100. Fields with a null id are skipped, and Cast throws if
                    // an element is not a Contact.
                    objectAttributes.AddRange(contacts.elements.Cast<Contact>().SelectMany(objt => objt.fieldValues, (objt, att) => new { objt, att })
                       .Where(d => d.att.id != null)
                       .Select(d => new KeyValuePair<string, string>(d.att.id != null ? d.att.id.ToString() : null, d.att.value)));
                }
                return objectAttributes;
            }
            catch (Exception ex)
            {
                string message = $"RetrieveAllObjectInstances - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" RetrieveAllObjectInstances Ended.");
            }
        }

        /// <summary>
        /// Returns a list of object name-value pairs for the given dictionary of attributes
        /// </summary>
        /// <param name="lookupCriteria"> Dictionary of name-value pairs of search attribute </param>
        /// <returns> List of objects </returns>
        public IEnumerable<KeyValuePair<string, string>> GetContact(Dictionary<string, object> lookupCriteria)
        {
            try
            {
                Log.Info(" GetContact started.");
                var objectAttributes = new List<KeyValuePair<string, string>>();
                // An empty criteria dictionary returns an empty list without calling the service.
                if (lookupCriteria.Count > 0)
                {
                    // These field definitions turn field ids into camel-cased names on both lookup
                    // paths below.
                    var contactFields = EloquaService.GetContactFields();
                    if (lookupCriteria.ContainsKey("id"))
                    {
                        // The value goes through ToString and int.Parse, so a number or a numeric
                        // string both work, while other text throws.
                        var contactId = int.Parse(lookupCriteria["id"].ToString());
                        var contact = EloquaService.GetContact(contactId);
                        // A missing contact, or one returned with a different id, yields an empty
                        // result instead of an error.
                        if (contact == null || contact.id != contactId)
                        {
                            return new List<KeyValuePair<string, string>>();
                        }
                        var properties = contact.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                        if (properties != null)
                        {
                            // Reads fieldValues by reflection and names each value after its
                            // definition; a field id with no matching definition makes
                            // FirstOrDefault return null, and the Name access then throws.
                            var fields = (List<FieldValue>)properties.Where(lp => lp.Name == "fieldValues").FirstOrDefault().GetValue(contact, null);
                            foreach (FieldValue field in fields)
                            {
                                objectAttributes.Add(new KeyValuePair<string, string>(
                                    ToCamelCase(contactFields.Elements.Where(e => e.Id == field.id).FirstOrDefault().Name),
                                    field.value));
                            }
                        }
                        // Every other public property is added under its own property name, with
                        // null standing for a null value.
                        objectAttributes.AddRange(properties.Where(lp => lp.Name != "fieldValues").ToDictionary(prop => prop.Name, prop =>
                        {
                            if (prop.GetValue(contact, null) == null)
                            {
                                return null;
                            }
                            return prop.GetValue(contact, null).ToString();
                        }));
                        return objectAttributes;
                    }
                    else
                    {
                        // Only the value of the first criterion in enumeration order is used as
                        // the search text; its key is ignored, and at most 50 contacts from page 1
                        // come back.
                        var results = EloquaService.SearchContacts(lookupCriteria.First().Value.ToString(), 1, 50);
                        if (results?.elements != null && results.elements.Any())
                        {
                            // As on the id path, values are named by their camel-cased definition,
                            // but pairs from all matched contacts are returned together without
                            // grouping.
                            var selectContacts = results.elements.Cast<Contact>()
                                .SelectMany(objt => objt.fieldValues, (objt, att) => new { objt, att })
                                .Where(d => d.att.id != null).Select(d => new KeyValuePair<string, string>(
                                    d.att.id != null ? ToCamelCase(contactFields.Elements.Where(cf => cf.Id == d.att.id).FirstOrDefault().Name) : null, d.att.value))
                                .ToList();
                            return selectContacts;
                        }
                    }
                }
                // Reached when the criteria were empty or the search found nothing.
                return objectAttributes;
            }
            catch (Exception ex)
            {
                string message = $"GetContact - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" GetContact Ended.");
            }

        }

        /// <summary>
        /// Get all database lists from Eloqua for contact
        /// </summary>
        /// <returns> List of database lists </returns>
        public IEnumerable<IDataList> GetDatabaseLists()
        {
            List<EloquaDataList> listValues = null;
            try
            {
                Log.Info(" GetDatabaseLists started.");
                // A fixed single entry with id 0, built without calling the service, so it is
                // returned even when no credentials are configured.
                listValues = new List<EloquaDataList>
                {
                    new EloquaDataList
                    {
                        Id = 0,
                        Name = ELConstants.DatabaseName,
                        ParentName = "Eloqua.Contact",
                        FeatureSupport = new FeatureSupport() { IsSupportedInVisitorGroups = true, IsSupportedInDynamicContent = true }
                    }
                };

                return listValues;
            }
            catch (Exception ex)
            {
                string message = $"GetDatabaseLists - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" GetDatabaseLists Ended.");
            }
        }

        /// <summary>
        /// Get all contact lists from Eloqua for contact
        /// </summary>
        /// <returns> List of contact lists </returns>
        public IEnumerable<IDataList> GetContactLists()
        {
            try
            {
                Log.Info(" GetContactLists started.");
                // Also fixed: one entry with id 0, built without a service call.
                var listValues = new List<IDataList>
                {
                    new EloquaDataList
                    {
                        Id = 0,
                        Name = "Contact"
                    }
                };

                return listValues;
            }
            catch (Exception ex)
            {
                string message = $"GetContactLists - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" GetContactLists Ended.");
            }
        }

        /// <summary>
        /// To validate the credentials that are configured in the cms
        /// </summary>
        /// <param name="settings">Settings values that want to validate</param>
        public void ValidateCredentials(EloquaSettings settings)
        {
            // Checked before the try, so a null argument is thrown without the error log or the
            // start and end entries.
            if (settings == null)
            {
                throw new NullReferenceException(" Invalid Exact Target Settings. ");
            }
            try
            {
                Log.Info(" ValidateCredentials started.");
                // Fields are checked in the order user name, password, company name, and the first
                // missing one is reported.
                if (string.IsNullOrEmpty(settings.UserName))
                {
                    throw new Exception(" Username is required. ");
                }
                if (string.IsNullOrEmpty(settings.Password))
                {
                    throw new Exception(" Password is required. ");
                }
                if (string.IsNullOrEmpty(settings.CompanyName))
                {
                    throw new Exception(" CompanyName is required. ");
                }
                // This builds a client from the supplied settings only if the current client is
                // missing or has no user name. GetSystemStatus still receives the supplied
                // credentials explicitly, so those are the ones tested.
                ValidateService(settings);
                EloquaService.GetSystemStatus(settings.UserName, settings.Password, settings.CompanyName);
            }
            catch (Exception ex)
            {
                var errorMsg = ex.Message;
                Log.Error(errorMsg);
                throw;
            }
            finally
            {
                Log.Info(" ValidateCredentials Ended.");
            }
        }

        /// <summary>
        /// Get the list of contact definition (Eloqua) for the given list id
        /// </summary>
        /// <param name="listId"></param>
        /// <returns>List of contact definition for the given list id</returns>
        public List<KeyValuePair<string, string>> GetContactDefinition(int listId = 0)
        {
            try
            {
                Log.Info(" GetContactDefinition started.");
                var contactDefinitions = new List<KeyValuePair<string, string>>();
                // The argument is the hash code of the literal string Contact.
                var attributes = EloquaService.DescribeContact("Contact".GetHashCode());
                // An empty description yields an empty list; each attribute maps its DisplayName
                // to its Value.
                if (attributes.Count > 0)
                {
                    contactDefinitions.AddRange(attributes
                        .Select(t => new KeyValuePair<string, string>(t.DisplayName, t.Value)));
                }
                return contactDefinitions;
            }
            catch (Exception ex)
            {
                string message = $"GetContactDefinition - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" GetContactDefinition Ended.");
            }
        }

        /// <summary>
        /// Get all contact field names from Eloqua for contact
        /// </summary>
        /// <returns> List of contact field names </returns>
        public List<KeyValuePair<string, string>> GetContactFields()
        {
            var contactFields = new List<KeyValuePair<string, string>>();
            try
            {
                Log.Info(" GetContactFieldNames started.");
                var fieldNames = EloquaService.GetContactFields();
                // With no field list, the result still holds the seven fixed entries added below.
                if (fieldNames != null)
                {
                    // Only fields whose IsReadOnly text is exactly false are kept, each keyed and
                    // valued by its camel-cased name; for example, Email Address becomes
                    // emailAddress.
                    contactFields.AddRange(fieldNames.Elements.Where(e => e.IsReadOnly == "false")
                        .Select(t => new KeyValuePair<string, string>(ToCamelCase(t.Name), ToCamelCase(t.Name))).OrderBy(x => x.Key));
                }
                // Four service names are swapped for the names used here; for example,
                // zipOrPostalCode is replaced by postalCode. When a name is absent, FirstOrDefault
                // gives a default pair that Remove simply does not find, and only the first match
                // is removed.
                contactFields.Remove(contactFields.Where(i => i.Key == "company").FirstOrDefault());
                contactFields.Remove(contactFields.Where(i => i.Key == "zipOrPostalCode").FirstOrDefault());
                contactFields.Remove(contactFields.Where(i => i.Key == "stateOrProvince").FirstOrDefault());
                contactFields.Remove(contactFields.Where(i => i.Key == "salesperson").FirstOrDefault());
                contactFields.Add(new KeyValuePair<string, string>("accountName", "accountName"));
                contactFields.Add(new KeyValuePair<string, string>("postalCode", "postalCode"));
                contactFields.Add(new KeyValuePair<string, string>("province", "province"));
                contactFields.Add(new KeyValuePair<string, string>("salesPerson", "salesPerson"));
                // These three elq entries are the form settings that SaveContact splits off, so
                // they never reach the contact body.
                contactFields.Add(new KeyValuePair<string, string>("elqFormName", "elqFormName"));
                contactFields.Add(new KeyValuePair<string, string>("elqSiteID", "elqSiteID"));
                contactFields.Add(new KeyValuePair<string, string>("elqFormUrl", "elqFormUrl"));

                // Sorted again because the fixed entries were appended after the first sort.
                return contactFields.OrderBy(x => x.Key).ToList();
            }
            catch (Exception ex)
            {
                string message = $"GetContactFieldNames - {ex.Message}";
                Log.Error(message);
                throw;
            }
            finally
            {
                Log.Info(" GetContactFieldNames Ended.");
            }
        }
        #endregion

        private void ValidateService(EloquaSettings credentials = null)
        {
            // Rebuilds when there is no client or its user name is empty; an existing client with
            // a user name is kept even if other credentials are passed.
            if (_eloquaService == null || (_eloquaService != null && string.IsNullOrEmpty(_eloquaService.UserName)))
            {
                // Explicit credentials win; otherwise the stored settings are read, and
                // GetEloquaSettings can throw.
                var value = credentials ?? GetEloquaSettings();
                // Without a user name nothing is built, and the EloquaService property falls back
                // to the parameterless client.
                if (value != null && !string.IsNullOrEmpty(value.UserName))
                {
                    _eloquaService = new EloquaRestService(value.CompanyName, value.UserName, value.Password);
                }
            }
        }

        /// <summary>
        /// Maps keys onto same-named Contact properties without touching Attributes or building
        /// custom field values.
        /// </summary>
        private Contact ConvertAttrToContact(IEnumerable<KeyValuePair<string, string>> attributes)
        {
            return GetObject<Contact>(attributes);
        }

        /// <summary>
        /// tags the objects that need to be set to the Attributes dictionary
        /// </summary>
        /// <param name="attributes">form recieved requisite attributes</param>
        /// <returns>object instance tagged with attributes</returns>
        private Contact ConvertAttrToContact(Dictionary<string, string> attributes)
        {
            // Attributes must be set before GetObject runs with removal enabled, because GetObject
            // removes mapped keys from it. Here it is the very dictionary passed in, so the
            // caller's dictionary loses those keys.
            this.Attributes = attributes;
            var contact = GetObject<Contact>(attributes, true);
            // handling the custom fields Id's for the Eloqua.
            var cFields = EloquaService.GetContactFields();
            // -- Call the services and get info out.
            // -- link accordingly and assign.
            var fields = Attributes.Select(p => new FieldValue
            { 
                id = cFields.Elements.Where(cf => ToCamelCase(cf.Name) == p.Key).Select(e => e.Id).FirstOrDefault(),
                value = p.Value
            }).ToList();
            contact.fieldValues = fields;

            return contact;
        }

        private T GetObject<T>(IEnumerable<KeyValuePair<string, string>> dict, bool removeObjectPropertiesFromAttributeList = false)
        {
            var type = typeof(T);
            // Activator.CreateInstance needs a public parameterless constructor on T.
            var obj = Activator.CreateInstance(type);
            List<string> removedProperties = new List<string>();
            foreach (var kv in dict)
            {
                // Properties are looked up by exact, case-sensitive name, and SetValue assigns the
                // string as is, so a property whose type is not string throws.
                var prop = type.GetProperty(kv.Key);
                if (prop != null)
                {
                    prop.SetValue(obj, kv.Value);
                    if (removeObjectPropertiesFromAttributeList)
                    {
                        // Keys are only collected here and removed after the loop, because dict
                        // can be the Attributes dictionary itself, and removing from a Dictionary
                        // while enumerating it throws.
                        string removalKey = Attributes.Where(x => x.Key == kv.Key).FirstOrDefault().Key;
                        removedProperties.Add(removalKey);
                    }
                }
            }
            foreach (var k in removedProperties)
            {
                Attributes.Remove(k);
            }
            removedProperties.Clear();
            return (T)obj;
        }

        /// <summary>
        /// Convert a string to camel Case
        /// </summary>
        /// <param name="input">input string</param>
        /// <returns>camel case formatted string </returns>
        private string ToCamelCase(string input)
        {
            // Null, blank and one-character inputs come back unchanged, so a single A stays
            // uppercase.
            if (string.IsNullOrWhiteSpace(input) || input.Length < 2)
            {
                return input;
            }

            // An empty separator array splits on whitespace, and empty pieces from repeated spaces
            // are dropped.
            var words = input.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);

            // The first word is lowercased entirely, while later words only have their first
            // letter uppercased; for example, Zip or Postal Code gives zipOrPostalCode and Last
            // Name ID gives lastNameID.
            string result = words[0].ToLower();
            for (int i = 1; i < words.Length; i++)
            {
                result += words[i].Substring(0, 1).ToUpper() + words[i].Substring(1);
            }

            return result;
        }
    }
}
