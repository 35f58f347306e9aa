/*
 * Stand-in for the CMS's marketing-automation service contracts and the domain types they pass:
 * lists, profiles, programs and scoring.
 */
using System.Collections.Generic;
using LormeVexServer.MarketingAutomationIntegration.Core.Enums;
using LormeVexServer.MarketingAutomationIntegration.Domain;

namespace LormeVexServer.MarketingAutomationIntegration.Core.Enums
{
    public enum ProgramStatus
    {
    }
}

namespace LormeVexServer.MarketingAutomationIntegration.Domain
{
    public interface IDataList
    {
        int Id { get; set; }
        string Name { get; set; }
        string ParentName { get; set; }
        FeatureSupport FeatureSupport { get; set; }
    }

    public class FeatureSupport
    {
        public bool IsSupportedInVisitorGroups { get; set; }
        public bool IsSupportedInDynamicContent { get; set; }
    }

    public class Profile
    {
        public long Id { get; set; }
        public string Email { get; set; }
        public Dictionary<string, object> Columns { get; set; }
    }

    public interface IProgram
    {
    }

    public interface IInProgram
    {
    }

    public class ScoringModel
    {
    }

    public class ScoringModelValues
    {
    }
}

namespace LormeVexServer.MarketingAutomationIntegration.Services
{
    public interface IListService
    {
        IEnumerable<IDataList> GetContactLists();
        IEnumerable<IDataList> GetDatabaseLists();
        IEnumerable<KeyValuePair<string, string>> GetListColumnRecords(int listId);
        IEnumerable<string> GetListColumns(int listId);
        IEnumerable<IDataList> GetDatabases();
        IEnumerable<string> GetFilteredListColumns(int listId);
        IEnumerable<IDataList> GetLists();
    }

    public interface IProfileService
    {
        bool AddProfileToList(int listId, long profileId);
        string CreateProfile(Profile newProfile);
        Profile GetCurrentProfile();
        Profile GetCurrentProfileFromSource(int sourceId);
        Profile GetProfile(int databaseId, long profileId);
        bool OptInProfile(int databaseId, long profileId);
        bool OptOutProfile(int databaseId, long profileId);
        bool RemoveProfile(int databaseId, long profileId);
        bool UpdateProfile(int databaseId, long profileId, Dictionary<string, object> fieldsToUpdate, bool addMissingColumns);
    }

    public interface IProgramService
    {
        void CreateProgram(IProgram newProgram);
        IEnumerable<IProgram> GetAllPrograms();
        IEnumerable<IInProgram> GetProgramsByProfileAndStatus(Profile profile, ProgramStatus status);
        IEnumerable<IProgram> GetProgramsByStatus(ProgramStatus status);
    }

    public interface IScoringService
    {
        IEnumerable<ScoringModel> GetAllScoringModels();
        IEnumerable<ScoringModelValues> GetScoringForProfile(Profile profile, int modelId);
        IEnumerable<KeyValuePair<string, string>> GetAllScoringTypes();
        IEnumerable<KeyValuePair<string, string>> GetScoringRank(string scoringModelId);
    }

    public interface IAuthenticationService
    {
        string GetOAuthToken(bool ignoreCache);
    }
}
