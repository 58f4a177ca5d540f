/*
 * Keeps a process-wide registry of services keyed by type, plus a typed lookup extension for any
 * IServiceProvider. The single static GlobalServices instance is exposed as Global and filled
 * through AddGlobalService. An entry holds either a ready instance or a factory. A lookup returns
 * the instance directly, or runs the factory and replaces the entry with its result so later
 * lookups reuse it. Every read and write locks the same dictionary.
 */
using System;
using System.Collections.Specialized;

namespace Ixmebex.KnxPanel.Service
{
    public static class ServiceProvider
    {
        /// <summary>
        /// Typed GetService implementation
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            // A missing registration gives null when T is a reference type; a stored object of
            // another type throws InvalidCastException.
            return (T)serviceProvider.GetService(typeof(T));
        }

        /// <summary>
        /// Add a service which is globally accessible.  This allows us to use services without passing them
        /// through many levels of constructors.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="service"></param>
        public static void AddGlobalService(Type serviceType, object service)
        {
            GlobalServices.AddService(serviceType, service);
        }

        public static IServiceProvider Global => GlobalServices;

        private static readonly GlobalServiceProvider GlobalServices = new GlobalServiceProvider();

        private class GlobalServiceProvider : IServiceProvider
        {
            /// <summary>
            /// Add serviceProvider for type
            /// </summary>
            /// <param name="serviceType"></param>
            /// <param name="service"></param>
            public void AddService(Type serviceType, object service)
            {
                lock (_services)
                {
                    // Passing null unregisters the type instead of storing a null entry.
                    if (service == null)
                    {
                        _services.Remove(serviceType);
                    }
                    else
                    {
                        // Item1 = false marks a ready instance; a later call for the same type
                        // overwrites the earlier entry.
                        _services[serviceType] = Tuple.Create(false, service);
                    }
                }
            }

            /// <summary>
            /// Add serviceProvider for type
            /// </summary>
            /// <param name="serviceType"></param>
            /// <param name="serviceCreator"></param>
            public void AddService(Type serviceType, Func<object> serviceCreator)
            {
                lock (_services)
                {
                    if (serviceCreator == null)
                    {
                        _services.Remove(serviceType);
                    }
                    else
                    {
                        // Item1 = true marks a factory that GetService runs on first lookup.
                        _services[serviceType] = Tuple.Create(true, (object)serviceCreator);
                    }
                }
            }

            public object GetService(Type serviceType)
            {
                lock (_services)
                {
                    // The ListDictionary indexer returns null for an unknown key, so unregistered
                    // types fall through to the null return.
                    var value = (Tuple<bool, object>)_services[serviceType];
                    if (value == null)
                        return null;

                    object service;
                    if (value.Item1)
                    {
                        // The factory runs while the lock is held. A null result is not cached, so
                        // the factory runs again on the next lookup.
                        service = ((Func<object>)value.Item2)();
                        if (service != null)
                            _services[serviceType] = Tuple.Create(false, service);
                    }
                    else
                    {
                        service = value.Item2;
                    }
                    return service;
                }
            }

            /// <summary>
            /// Also serves as the lock object. ListDictionary searches linearly, which suits a
            /// small number of services.
            /// </summary>
            private readonly ListDictionary _services = new ListDictionary();
        }
    }
}
