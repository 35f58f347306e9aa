/*
 * Stand-in for the CMS's service location types: the registration attribute a provider carries,
 * its lifecycle, and the start-up context whose StructureMap() hands out the host's container.
 */
using System;
using StructureMap;

namespace LormeVexServer.ServiceLocation
{
    /// <summary>
    /// Lifecycle of a registered service.
    /// </summary>
    public enum ServiceInstanceScope
    {
        Transient,
        Singleton
    }

    /// <summary>
    /// Marks a class as the implementation of <see cref="ServiceType"/>; the host finds providers by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }

        public ServiceInstanceScope Lifecycle { get; set; }
    }

    /// <summary>
    /// What the host hands to a provider's Init.
    /// </summary>
    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(IContainer container)
        {
            Container = container;
        }

        internal IContainer Container { get; }
    }

    public static class ServiceConfigurationContextExtensions
    {
        /// <summary>
        /// The host's StructureMap container, for provider registrations.
        /// </summary>
        public static IContainer StructureMap(this ServiceConfigurationContext context)
        {
            return context.Container;
        }
    }
}
