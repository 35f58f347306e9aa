/*
 * Answers program queries for the Eloqua provider: three operations throw NotSupportedException,
 * and GetProgramsByStatus returns null.
 */
using LormeVexServer.MarketingAutomationIntegration.Core.Enums;
using LormeVexServer.MarketingAutomationIntegration.Domain;
using LormeVexServer.MarketingAutomationIntegration.Services;
using LormeVexServer.ServiceLocation;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Services
{
    [ServiceConfiguration(typeof(IProgramService))]
    public class ProgramService : IProgramService
    {
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        [ExcludeFromCodeCoverage]
        public void CreateProgram(IProgram newProgram)
        {
            // Every call throws NotSupportedException, as do GetAllPrograms and
            // GetProgramsByProfileAndStatus below.
            throw new System.NotSupportedException();
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        [ExcludeFromCodeCoverage]
        public IEnumerable<IProgram> GetAllPrograms()
        {
            throw new System.NotSupportedException();
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        [ExcludeFromCodeCoverage]
        public IEnumerable<IInProgram> GetProgramsByProfileAndStatus(Profile profile, ProgramStatus status)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Returns null rather than an empty sequence for every status, so callers must check for
        /// null before enumerating.
        /// </summary>
        public IEnumerable<IProgram> GetProgramsByStatus(ProgramStatus status)
        {
            // The Eloqua API does not support campaigns. Return null.
            return null;
        }
    }
}
