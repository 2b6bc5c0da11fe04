using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

namespace PromtInteropLoader
{
    /// <summary>
    /// Provides interop assemblies loading for applications, using InteropLoader logic.
    /// </summary>
    static class InteropLoader
    {
        /// <summary>
        /// Gets or sets list of registry directories with interop assemblies.
        /// </summary>
        public static List<string> InteropDirectories
        {
            get { return m_InteropDir; }
            private set { m_InteropDir = value; }
        }

        static readonly string REG_KEY_FOLDER = @"SOFTWARE\Project MT\PRMT9\Folders";
        static readonly string REG_FIELD_INTEROPS = @"Interops";

        private static List<string> m_InteropDir;
        #region Construct
        
        /// <summary>
        /// Initializes an instance of the <see cref="InteropLoader"/> class.
        /// </summary>
        static InteropLoader()
        {
            InteropDirectories = new List<string>();
            // The key is opened read-only. If it is absent, the list stays empty and every resolve
            // returns null.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(InteropLoader.REG_KEY_FOLDER);
            if (key != null)
            {
                InteropLoader.InteropDirectories.Add((string)key.GetValue(InteropLoader.REG_FIELD_INTEROPS));
                key.Close();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Assembly resolving callback.
        ///    This method has compatible type with AppDomain.AssemblyResolve event.
        ///    When subscribing to parent appdomain to load assemblies for child domain
        ///    do not use anonymous methods as they will be bounded to parent.
        /// </summary>
        /// <param name="sender">Owner.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Assembly to return.</returns>
        public static Assembly AssemblyResolveCallBack(Object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            string path;
            int commaIndex = args.Name.IndexOf(",");
            string simpleName = commaIndex >= 0 ? args.Name.Substring(0, commaIndex) : args.Name;
            
            foreach (var directory in InteropLoader.InteropDirectories)
            {
                // No separator is inserted, so each directory must end with a backslash to form a
                // valid file path.
                path = directory + simpleName + ".dll";
                try
                {
                    // Directories are tried in list order, and the first one that loads wins.
                    assembly = Assembly.LoadFrom(path);
                    break;
                }
                catch (Exception)
                {
                    // A failed load moves on to the next directory.
                    assembly = null;
                }
            }
            // Null tells the runtime the assembly was not resolved here.
            return assembly;
        }
        #endregion
    }
}
