/*
 * Answers list and column queries for the Eloqua provider by delegating to the Eloqua manager.
 * Databases come from its database lists and columns from its contact fields, with no per-list
 * filtering. Several interface methods are aliases of others. The manager, log and working context
 * are created on first use unless the internal test constructor supplies them.
 */
using LormeVexServer.MarketingAutomationIntegration.Core;
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Contracts.Interfaces;
using LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework;
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using log4net;
using System.Collections.Generic;
using System.Linq;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Services
{
    [ServiceConfiguration(typeof(IListService))]
    public class ListService : IListService
    {
        private ILog _log;
        private IEloquaManager _eloqua;
        private IWorkingContext _workingContext;

        private ILog Log => _log ?? (_log = LogManager.GetLogger(typeof(ListService)));

        private IEloquaManager EloquaManager => _eloqua ?? (_eloqua = new EloquaManager());

        /// <summary>
        /// Resolved from WorkingContext.Current on first use and kept for the life of this service
        /// instance.
        /// </summary>
        private IWorkingContext workingContext => _workingContext ?? (_workingContext = WorkingContext.Current);

        public ListService()
        {
        }

        internal ListService(ILog log, IEloquaManager eloquaManager, IWorkingContext workingContext)
        {
            _log = log;
            _eloqua = eloquaManager;
            _workingContext = workingContext;
        }

        /// <summary>
        /// Get Contact Lists
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IDataList> GetContactLists()
        {
            var eloquaLists = new List<IDataList>();

            var activeProvider = workingContext.ActiveProvider;

            // The manager is contacted only when the active provider is the Eloqua provider and
            // its credentials are complete.
            if (activeProvider is EloquaProvider && activeProvider.IsReady())
            {
                eloquaLists.AddRange(EloquaManager.GetContactLists());
            }

            return eloquaLists;
        }

        /// <summary>
        /// Get Database Lists
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IDataList> GetDatabaseLists()
        {
            return this.EloquaManager.GetDatabaseLists();
        }

        /// <summary>
        /// Get list column records
        /// </summary>
        /// <returns></returns>
        public IEnumerable<KeyValuePair<string, string>> GetListColumnRecords(int listId)
        {
            // listId is not used: every list gets the full set of contact fields as key and value
            // pairs.
            return this.EloquaManager.GetContactFields();
        }

        /// <summary>
        /// Get List Columns
        /// </summary>
        /// <param name="listId">list id</param>
        /// <returns>List columns</returns>
        public IEnumerable<string> GetListColumns(int listId)
        {
            var contactFields = new List<string>();

            var columns = this.EloquaManager.GetContactFields();

            // A null or empty field set gives an empty list of column names rather than null.
            if (columns != null && columns.Any())
            {
                columns.ToList().ForEach(field => contactFields.Add(field.Key));
            }
            return contactFields;
        }

        /// <inheritdoc />
        public IEnumerable<IDataList> GetDatabases()
        {
            return this.EloquaManager.GetDatabaseLists();
        }

        /// <inheritdoc />
        public IEnumerable<string> GetFilteredListColumns(int listId)
        {
            // Returns the same columns as GetListColumns; no filtering is applied.
            return this.GetListColumns(listId);
        }

        /// <inheritdoc />
        public IEnumerable<IDataList> GetLists()
        {
            return this.GetContactLists();
        }
    }
}
