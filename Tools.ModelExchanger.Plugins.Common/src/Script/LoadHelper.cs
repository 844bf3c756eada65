using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tools.Logging;
using Tools.ModelExchanger.Plugins.Common.Properties;

namespace Tools.ModelExchanger.Plugins.Common.Script
{
    /// <summary>
    /// Load helper to load script element.
    /// </summary>
    public static class LoadHelper
    {
        /// <summary>
        /// Load class from assembly.
        /// </summary>
        /// <typeparam name="T">Type of element to create.</typeparam>
        /// <param name="assembly">Assembly to load the element from.</param>
        /// <param name="parameters">Parameters to instantiate the element, or null for empty constructor.</param>
        /// <param name="loggerName">Optional logger name (optional, default Compiler)</param>
        /// <returns>Task with element instance.</returns>
        /// <exception cref="ArgumentNullException">Assembly is empty.</exception>
        public static async Task<T?> InstantiateClassFromAssembly<T>(Assembly assembly, object[]? parameters = null, string loggerName = "Compiler")
            where T : class
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // The scan and construction run on the thread pool so the caller is not blocked.
            return await Task.Run(() =>
            {
                try
                {
                    Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CheckingTypes, assembly.FullName));
                    foreach (Type type in assembly.GetTypes())
                    {
                        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CheckingType, type.FullName));
                        // Types without a base type, such as interfaces, are skipped before the
                        // assignability check, so an interface in the script is never returned.
                        if (type.BaseType == null)
                        {
                            Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.TypeNotDerived, type.FullName));
                            continue;
                        }

                        // The first assignable concrete type in GetTypes order wins, and that order
                        // is not guaranteed, so a script with several matching types may yield any
                        // of them. Abstract types can not be created and are passed over.
                        if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.CreatingInstanceOf, typeof(T).GetTypeInfo().FullName));

                            // Activator.CreateInstance(type) needs a public parameterless
                            // constructor; with parameters it picks the constructor matching their
                            // runtime types. A failure here is turned into a null result by the
                            // catch.
                            return parameters == null ? Activator.CreateInstance(type) as T : Activator.CreateInstance(type, parameters) as T;
                        }

                        Log.Debug(loggerName, string.Format(CultureInfo.InvariantCulture, Resources.TypeNotAssignable, typeof(T).FullName, type.FullName));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(loggerName, ex);
                }

                return null;
            });
        }
    }
}
