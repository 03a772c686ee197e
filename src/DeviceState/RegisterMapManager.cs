using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using Utilities.DCMLog;

namespace DeviceState
{
    public class RegisterMapManager
    {
        //The register map that was read
        public RegisterMap Map { get; private set; }

        //Reads the register map file; false when it is missing, not a register map or has no IP blocks
        public bool ParseRegisterMap(string filePath)
        {
            Map = ReadMapFile(filePath);
            return Map != null && Map.IPBlocks != null;
        }

        //IP block name to the names of its register groups
        public Dictionary<string, List<string>> GetRegisterMapping()
        {
            Dictionary<string, List<string>> mapping = new Dictionary<string, List<string>>();
            foreach (IPBlock ipBlock in Map.IPBlocks)
            {
                mapping[ipBlock.Name] = (ipBlock.RegisterGroups ?? new List<RegisterGroup>()).ConvertAll(group => group.Name);
            }
            return mapping;
        }

        //Reads a register map file; null, and an error log entry, when it cannot be read
        internal static RegisterMap ReadMapFile(string filePath)
        {
            try
            {
                using (FileStream mapStream = File.OpenRead(filePath))
                {
                    return (RegisterMap)new DataContractJsonSerializer(typeof(RegisterMap)).ReadObject(mapStream);
                }
            }
            catch (Exception e)
            {
                LogManager.AddLog(LogType.Error, "Register map file '" + filePath + "' cannot be read: " + e.Message);
                return null;
            }
        }
    }
}
