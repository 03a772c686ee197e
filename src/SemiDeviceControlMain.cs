using System;
using System.IO;
using System.Reflection;

namespace SemiconductorDeviceControl
{
    // Entry class for the application
    public class SemiDeviceControlMain
    {
        /// <summary>
        /// Load Device Control Config Configurator Logic and validate again
        /// Check for valid start and stop criteria
        /// Load IPBlock definitions
        /// Load BitField definitions
        /// Load valuedefinitions
        /// Load DIO definitions
        /// Load comms library based on protocol
        /// Load commsadaptor library based on connection link
        /// </summary>
        public SemiDeviceControlSession CreateSemiDeviceControlSession(string config_file_path)
        {
            // The resolve handler is taken off before it is added, so it stays attached once
            // however many sessions are created.
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                // The whole config file is read into memory here; a missing or unreadable file
                // fails before any session state exists.
                return new SemiDeviceControlSession(File.ReadAllText(config_file_path));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void DestroySemiDeviceControlSession(SemiDeviceControlSession sdc)
        {
            try
            {
                // A null session reaches this call and fails with a null reference, which is then
                // rethrown.
                sdc.Destroy();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null when the DLL is not present so other resolve handlers or the normal probe
        /// can still try.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // we will look at the referenced assemblies inside the SDC application folder.
            string progFilesPath = Environment.GetEnvironmentVariable("ProgramW6432");
            // ProgramW6432 names the 64-bit Program Files folder even from a 32-bit process; it is
            // empty on 32-bit Windows, hence the fallback.
            if (string.IsNullOrEmpty(progFilesPath))
            {
                progFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // Get the first part of the required assembly's name, which is typically the name of the .dll (no extension)
            string assemblyName = new AssemblyName(args.Name).Name;

            // Check the Semi Device Control directory for the required assembly.
            string assemblyPath = Path.Combine(progFilesPath,
                @"National Instruments\Semi Device Control", assemblyName + ".dll");

            // If the required assembly is not found then return null and exit.
            if (!File.Exists(assemblyPath)) return null;

            // Otherwise, assume it's here and load it from there.
            return Assembly.LoadFrom(assemblyPath);
        }
    }
}
