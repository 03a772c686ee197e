/*
 * Wraps one device-control session: the constructor runs a licence check, then Load parses the
 * configuration text and builds each layer in a fixed order (register and DIO maps, golden
 * mappings, comms manager with its hardware config, device state manager, script manager,
 * control-monitor engine). Start and Stop run or stop the active hardware config and set or clear
 * the mapping information held by the device state manager. Register and field calls go to the
 * device state manager, each _Device method passing false and each _Cache twin passing true as the
 * last argument, and a nonzero error code in their results becomes an exception. Interface and
 * protocol calls look up a comms adaptor by name in the comms manager's dictionary, and Destroy
 * shuts the engine down and drops the references.
 */
using System;
using System.Collections.Generic;
using Utilities;
using CommsManager;
using CommsAdaptor;
using DeviceState;
using ScriptInterface;
using ControlMonitorLibrary;
using Utilities.DCMLog;
using System.Runtime.Serialization;
using NationalInstruments.LicenseManagement.Sdk;
using ScriptUtility;

namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Holds every layer of one session as instance fields, so each instance is independent apart
    /// from the static log list that GetLogs reads.
    /// </summary>
    public class SemiDeviceControlSession
    {
        /// <summary>
        /// Created fresh in Load and cleared in Destroy; GetLogs reads the static LogManager.Logs
        /// rather than this instance.
        /// </summary>
        private LogManager logManager;

        // Legacy
        private RegisterMapManager registerMapManager;

        /// <summary>
        /// Parsed from the same register map file as registerMapManager; feeds both the golden DIO
        /// mapping and the device state manager.
        /// </summary>
        private DIOMapManager DIOMapManager;

        // This is the master class that collects data from all 
        // different maps and puts them in one place
        private DeviceStateManager deviceStateManager;

        /// <summary>
        /// Built once in Load from the register map and handed to the CommsManagerModule
        /// constructor, so it must exist before the comms manager is created.
        /// </summary>
        private RegisterMapping[] registerMapping;
        /// <summary>
        /// Same role as registerMapping for DIO names; also passed to the CommsManagerModule
        /// constructor.
        /// </summary>
        private DIOMapping[] DIOMapping;

        /// <summary>
        /// Owns the comms adaptors keyed by interface name in CommsAdaptorObjects, which every
        /// interface and protocol method below looks up before doing anything.
        /// </summary>
        private CommsManagerModule commsManager;

        /// <summary>
        /// Stays null until Load reaches its last step; Destroy calls DestroyEngine on it, so
        /// Destroy needs a session whose Load completed.
        /// </summary>
        private ControlMonitor controlMonitor = null;

        /// <summary>
        /// Built from the script folder, device state manager and comms manager, so scripts act on
        /// the same device state as the direct calls.
        /// </summary>
        private ScriptManager scriptManager;

        /// <summary>
        /// Assigned in GetLicenseStatus during construction and disposed at the end of Destroy.
        /// </summary>
        private Client licenseClient;

        /// <summary>
        /// Starts true and nothing in this class assigns it, so the constructor runs the licence
        /// check for every session.
        /// </summary>
        private bool isLicenseCheck = true;

        /// <summary>
        /// Data contract types serialize only members marked DataMember, under the name given
        /// there.
        /// </summary>
        [DataContract]
        private class AppInfo
        {
            /// <summary>
            /// The serialized key is "skip-license-check" while the property keeps its C# name.
            /// </summary>
            [DataMember(Name = "skip-license-check")]
            public bool SkipLicenseCheck { get; set; }
        }

        /// <summary>
        /// Internal, so code outside the assembly obtains a session through
        /// CreateSemiDeviceControlSession, which reads the config file and passes its text here.
        /// </summary>
        internal SemiDeviceControlSession(string config)
        {
            try
            {
                if (isLicenseCheck)
                {
                    // An Unlicensed status throws before Load runs, so no map, comms or engine
                    // object is built; any other status lets loading continue.
                    if (GetLicenseStatus() == LicenseStatus.Unlicensed)
                        throw new Exception("Semiconductor Device Control Add-On for InstrumentStudio is not licensed. Please activate using the NI License Manager");
                }

                // Load does all parsing and wiring; a failure in any layer throws out of the
                // constructor and no session object is returned.
                Load(config);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Everything after the licence check: the config parse and every layer, in the order above.
        /// </summary>
        internal void Load(string config)
        {
            try
            {
                // The parser turns the JSON text into the active register map, hardware config and
                // script folder used by the steps below.
                DCMConfiguratoinParser parser = new DCMConfiguratoinParser();

                DCMConfiguratoinParser.ActiveConfigDetails configDetails = parser.ParseJSONToDCMObject(config);

                //Get maps
                string registerMapLocation = configDetails.ActiveRegisterMap.FilePath;
                // Hardware config is kept as a raw string and only interpreted later by
                // commsManager.LoadHardwareConfigs.
                string hardwareConfig      = configDetails.ActiveHardwareConfig.ConfigString;
                // Handed to ScriptManager, which takes its scripts from this folder.
                string scriptFolder        = configDetails.ScriptFolderLocation;

                // A new LogManager on each Load; earlier entries in the static log list are not
                // cleared here.
                logManager = new LogManager();

                registerMapManager = new RegisterMapManager();
                // A false return stops Load before any comms or device-state object exists.
                if (!registerMapManager.ParseRegisterMap(registerMapLocation))
                {
                    throw new Exception("Semi Device Control Register map file cannot be parsed. This is because the file is not found or the format is wrong. Use the Semi Device Control add-on for Instrument Studio to validate the register map");
                }

                DIOMapManager = new DIOMapManager();
                // DIO definitions come from the same register map file path as the registers, so
                // one file has to parse both ways.
                if (!DIOMapManager.ParseDIOMap(registerMapLocation))
                {
                    // Uses the same message as the register map failure, so the text alone does
                    // not tell which of the two parses failed.
                    throw new Exception("Semi Device Control Register map file cannot be parsed. This is because the file is not found or the format is wrong. Use the Semi Device Control add-on for Instrument Studio to validate the register map");
                }

                // Flattens the register map into one entry per IP block and register group; for
                // example block "A" with groups g1 and g2 plus block "B" with g3 gives three
                // entries.
                registerMapping = CreateGoldenRegisterMapping(registerMapManager);

                // One entry per DIO name, built the same way from the DIO map.
                DIOMapping = CreateGoldenDIOMapping(DIOMapManager);

                // Regsiter this only after getting register map lib and comms maps
                commsManager = new CommsManagerModule(registerMapping, DIOMapping);

                //Load props
                commsManager.LoadHardwareConfigs(hardwareConfig);

                // Regsiter this only after getting register map lib and comms maps
                deviceStateManager = new DeviceStateManager();
                // Takes both map managers, so it must follow both successful parses.
                deviceStateManager.InitDeviceState(registerMapManager, DIOMapManager, true);
                // Asks the comms manager for its default adaptor, which only exists after
                // LoadHardwareConfigs, so this line has to come after it.
                deviceStateManager.SetDefaultCommsAdaptor(commsManager.GetDefaultCommsAdaptorObject());  // Added to be sent to control monitor


                // Needs both the device state manager and the comms manager, so it is built after
                // them.
                scriptManager = new ScriptManager(scriptFolder, deviceStateManager, commsManager);

                // Engine to run the Control and Monitors
                controlMonitor = new ControlMonitor();

                // Mode that you want to run, Device state manager
                controlMonitor.InitEngine(EngineModes.CACHE, deviceStateManager, scriptManager, null);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Must be called after a completed Load; runs the active hardware config and refreshes
        /// mapping information.
        /// </summary>
        public void Start()
        {
            try
            {
                // Passing true runs the active hardware config; the result carries an error code
                // and message instead of throwing.
                Result<string> startOutput = commsManager.RunOrStopActiveHardwareConfig(true);

                // The mapping information is copied into the device state manager before the error
                // code is checked, so it is updated even when the start result reports an error.
                deviceStateManager.SetRegisterMappingObjectInformation(commsManager.GetRegisterMappingObjectInformation());
                deviceStateManager.SetDIOMappingObjectInformation(commsManager.GetDIOMappingObjectInformation());

                // Any nonzero error code is raised using only the error message text, without the
                // code.
                if (startOutput.errorCode != 0)
                {
                    throw new Exception(startOutput.errorMessage);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reverse of Start: stops the hardware config and clears mapping information.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Passing false stops the active hardware config.
                Result<String> stopOutput = commsManager.RunOrStopActiveHardwareConfig(false);

                // Mapping information is cleared before the error check, so after a failed stop
                // the device state manager no longer holds it.
                deviceStateManager.SetRegisterMappingObjectInformation(null);
                deviceStateManager.SetDIOMappingObjectInformation(null);

                if (stopOutput.errorCode != 0)
                {
                    throw new Exception(stopOutput.errorMessage);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Called through DestroySemiDeviceControlSession; afterwards every public method that
        /// reaches a nulled field fails.
        /// </summary>
        internal void Destroy()
        {
            try
            {
                // Runs first; if it throws, the rest of the block is skipped and every reference,
                // including the licence client, is left in place.
                controlMonitor.DestroyEngine();
                logManager = null;
                DIOMapManager = null;
                deviceStateManager = null;
                registerMapping = null;
                DIOMapping = null;
                commsManager = null;
                controlMonitor = null;
                // Disposes the client created by the licence check in the constructor.
                licenseClient.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Write all the dirty data i.e. data written only to the memory in Device to Device
        public void WriteFromCacheToDevice()
        {
            try
            {
                // The device state manager writes the cached dirty data out to the device; a
                // nonzero error code becomes an exception.
                ErrorCheckRegister(deviceStateManager.WriteDirtyToDevice());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Flushes the dirty data 
        public void ClearCache()
        {
            try
            {
                // Discards the dirty cached data instead of writing it; the result is checked like
                // any register result.
                ErrorCheckRegister(deviceStateManager.FlushDirty());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Flushes the cache and resets the cache and device to default value
        public void ResetToDefaultState()
        {
            try
            {
                // The only state call here whose result is not passed to an error check.
                deviceStateManager.ResetDeviceState();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Register Methods on Device
        public void WriteRegisterByName_Device(string registerUID, ulong registerData)
        {
            try
            {
                // The false argument selects the device path; the cache twin below passes true for
                // the same call.
                ErrorCheckRegister(deviceStateManager.WriteRegisterByName(registerUID, registerData, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ulong ReadRegisterByName_Device(string registerUID)
        {
            try
            {
                // The result holds an array even for one register; after the error check the first
                // element is the value.
                Result<ulong[]> executionResult = deviceStateManager.ReadRegisterByName(registerUID, false);
                ErrorCheckRegister(executionResult);

                // Only element 0 is returned; a result with error code 0 and an empty array would
                // throw IndexOutOfRangeException here.
                return executionResult.value[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WriteRegisterByAddress_Device(string ipBlockName, ulong registerAddress, ulong registerData)
        {
            try
            {
                // Addresses a register by IP block name plus address instead of by unique ID.
                ErrorCheckRegister(deviceStateManager.WriteRegisterByAddress(ipBlockName, registerAddress, registerData, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ulong ReadRegisterByAddress_Device(string ipBlockName, ulong registerAddress)
        {
            try
            {
                // Same single-value pattern as the read by name: check, then take element 0.
                Result<UInt64[]> executionResult = deviceStateManager.ReadRegisterByAddress(ipBlockName, registerAddress, false);
                ErrorCheckRegister(executionResult);

                return executionResult.value[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        // Field Methods on Device
        public void WriteFieldByName_Device(string fieldUID, ulong fieldData)
        {
            try
            {
                // Writes one bit field by its unique ID on the device path.
                ErrorCheckRegister(deviceStateManager.WriteBitFieldByName(fieldUID, fieldData, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ulong ReadFieldByName_Device(string fieldUID)
        {
            try
            {
                // Field reads come back as an array like register reads and are unwrapped the same
                // way.
                Result<UInt64[]> executionResult = deviceStateManager.ReadBitFieldbyName(fieldUID, false);
                ErrorCheckRegister(executionResult);

                return executionResult.value[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Multiple Register Methods on Device
        public void WriteMultipleRegistersByName_Device(string[] registerUID, UInt64[] registerData)
        {
            try
            {
                // Names and values are passed as two arrays; the device state manager pairs them
                // up.
                ErrorCheckRegister(deviceStateManager.WriteMultipleRegistersByName(registerUID, registerData, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt64[] ReadMultipleRegistersByName_Device(string[] registerUID)
        {
            try
            {
                Result<UInt64[]> executionResult = deviceStateManager.ReadMultipleRegistersByName(registerUID, false);
                ErrorCheckRegister(executionResult);
                // The whole checked array is returned as is, one value per requested name.
                return executionResult.value;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WriteMultipleRegistersByAddress_Device(string[] ipBlockName, UInt64[] registerAddress, UInt64[] registerData)
        {
            try
            {
                // Three parallel arrays: IP block, address and data.
                ErrorCheckRegister(deviceStateManager.WriteMultipleRegistersByAddress(ipBlockName, registerAddress, registerData, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt64[] ReadMultipleRegistersByAddress_Device(string[] ipBlockName, UInt64[] registerAddress)
        {
            try
            {
                Result<UInt64[]> executionResult = deviceStateManager.ReadMultipleRegistersByAddress(ipBlockName, registerAddress, false);
                ErrorCheckRegister(executionResult);
                // Returns the full checked array for the requested addresses.
                return executionResult.value;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        // Multiple Field Methods on Device
        public void WriteMultipleFieldsByName_Device(string[] fieldUID, UInt64[] fieldData)
        {
            try
            {
                // Multi-field write on the device path, checked like the register writes.
                ErrorCheckRegister(deviceStateManager.WriteMultipleBitFieldsByName(fieldUID, fieldData, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt64[] ReadMultipleFieldsByName_Device(string[] fieldUID)
        {
            try
            {
                Result<UInt64[]> executionResult = deviceStateManager.ReadMultipleBitFieldsByName(fieldUID, false);
                ErrorCheckRegister(executionResult);
                // Returns every field value from the checked result.
                return executionResult.value;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Register Methods on Cache
        public void WriteRegisterByName_Cache(string registerUID, ulong registerData)
        {
            try
            {
                // Same call as WriteRegisterByName_Device with the last argument true, so the
                // value goes to the cache and is not written to the device.
                ErrorCheckRegister(deviceStateManager.WriteRegisterByName(registerUID, registerData, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ulong ReadRegisterByName_Cache(string registerUID)
        {
            try
            {
                // Cache read; the value comes from element 0 of the checked array.
                Result<ulong[]> executionResult = deviceStateManager.ReadRegisterByName(registerUID, true);
                ErrorCheckRegister(executionResult);

                return executionResult.value[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WriteRegisterByAddress_Cache(string ipBlockName, ulong registerAddress, ulong registerData)
        {
            try
            {
                // Address-based write on the cache path.
                ErrorCheckRegister(deviceStateManager.WriteRegisterByAddress(ipBlockName, registerAddress, registerData, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ulong ReadRegisterByAddress_Cache(string ipBlockName, ulong registerAddress)
        {
            try
            {
                // Address-based read on the cache path, unwrapped to element 0.
                Result<UInt64[]> executionResult = deviceStateManager.ReadRegisterByAddress(ipBlockName, registerAddress, true);
                ErrorCheckRegister(executionResult);

                return executionResult.value[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        // Field Methods on Cache
        public void WriteFieldByName_Cache(string fieldUID, ulong fieldData)
        {
            try
            {
                // Field write on the cache path.
                ErrorCheckRegister(deviceStateManager.WriteBitFieldByName(fieldUID, fieldData, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ulong ReadFieldByName_Cache(string fieldUID)
        {
            try
            {
                // Field read on the cache path, unwrapped to element 0.
                Result<UInt64[]> executionResult = deviceStateManager.ReadBitFieldbyName(fieldUID, true);
                ErrorCheckRegister(executionResult);

                return executionResult.value[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Multiple Register Methods on Cache
        public void WriteMultipleRegistersByName_Cache(string[] registerUID, UInt64[] registerData)
        {
            try
            {
                // Multi-register write on the cache path.
                ErrorCheckRegister(deviceStateManager.WriteMultipleRegistersByName(registerUID, registerData, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt64[] ReadMultipleRegistersByName_Cache(string[] registerUID)
        {
            try
            {
                // Multi-register read on the cache path, full array returned.
                Result<UInt64[]> executionResult = deviceStateManager.ReadMultipleRegistersByName(registerUID, true);
                ErrorCheckRegister(executionResult);
                return executionResult.value;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WriteMultipleRegistersByAddress_Cache(string[] ipBlockName, UInt64[] registerAddress, UInt64[] registerData)
        {
            try
            {
                // Multi-register write by address on the cache path.
                ErrorCheckRegister(deviceStateManager.WriteMultipleRegistersByAddress(ipBlockName, registerAddress, registerData, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt64[] ReadMultipleRegistersByAddress_Cache(string[] ipBlockName, UInt64[] registerAddress)
        {
            try
            {
                // Multi-register read by address on the cache path.
                Result<UInt64[]> executionResult = deviceStateManager.ReadMultipleRegistersByAddress(ipBlockName, registerAddress, true);
                ErrorCheckRegister(executionResult);
                return executionResult.value;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        // Multiple Field Methods on Cache
        public void WriteMultipleFieldsByName_Cache(string[] fieldUID, UInt64[] fieldData)
        {
            try
            {
                // Multi-field write on the cache path.
                ErrorCheckRegister(deviceStateManager.WriteMultipleBitFieldsByName(fieldUID, fieldData, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt64[] ReadMultipleFieldsByName_Cache(string[] fieldUID)
        {
            try
            {
                // Multi-field read on the cache path.
                Result<UInt64[]> executionResult = deviceStateManager.ReadMultipleBitFieldsByName(fieldUID, true);
                ErrorCheckRegister(executionResult);
                return executionResult.value;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Turns the unique-ID-to-address dictionary into an array; unlike most methods here it has
        /// no try block and checks the error code itself.
        /// </summary>
        public RegisterAddressInfo[] GetRegisterAddresses()
        {
            Result<IDictionary<string, ulong>> registerAddressDict = deviceStateManager.GetRegisterAddresses();
            if (registerAddressDict.errorCode != 0)
            {
                throw new Exception(String.Format("\nErrorCode: {0}\nErrorDescription: {1}",
                registerAddressDict.errorCode, registerAddressDict.errorMessage));
            }

            // The array is sized to the dictionary count and filled in the dictionary's
            // enumeration order, so two entries give a two-element array.
            RegisterAddressInfo[] registerInfoArray = new RegisterAddressInfo[registerAddressDict.value.Count];
            int cnt = 0;

            foreach (var registerUid in registerAddressDict.value)
            {
                registerInfoArray[cnt].UniqueID = registerUid.Key;
                registerInfoArray[cnt].Address = registerUid.Value;
                cnt++;
            }
            return registerInfoArray;
        }

        public FieldValueDefinitionInfo GetFieldDefinitionDetails(String uid)
        {
            // The tuple holds display strings, numeric values and a size in that order.
            Result<Tuple<string[], ulong[], Int32>> definationInfo = deviceStateManager.GetFieldDefinitionDetails(uid);
            if (definationInfo.errorCode != 0)
            {
                throw new Exception(String.Format("\nErrorCode: {0}\nErrorDescription: {1}",
                definationInfo.errorCode, definationInfo.errorMessage));
            }

            // Item1, Item2 and Item3 are copied straight into the matching properties without
            // further checks.
            FieldValueDefinitionInfo fieldValues = new FieldValueDefinitionInfo
            {
                DisplayValues = definationInfo.value.Item1,
                Values = definationInfo.value.Item2,
                Size = definationInfo.value.Item3
            };
            return fieldValues;
        }

        public void WriteFieldByValueDefinition_Device(string fieldUID, string valueDefinition)
        {
            try
            {
                // Writes a field by the name of one of its value definitions rather than by a
                // number; device path.
                ErrorCheckRegister(deviceStateManager.WriteBitFieldByDefinition(fieldUID, valueDefinition, false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WriteFieldByValueDefinition_Cache(string fieldUID, string valueDefinition)
        {
            try
            {
                // Same as the device variant but with the cache flag true.
                ErrorCheckRegister(deviceStateManager.WriteBitFieldByDefinition(fieldUID, valueDefinition, true));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public DeviceStateKeys GetDeviceStateKeys()
        {
            try
            {
                // No error code here; the three string arrays are passed to DeviceStateKeys in the
                // same order.
                Tuple<string[], string[], string[]> deviceStateKeys = deviceStateManager.GetDeviceStateKeys();
                return new DeviceStateKeys(deviceStateKeys.Item1, deviceStateKeys.Item2, deviceStateKeys.Item3);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //DIO operations
        public PinState ReadPinState(string pinName)
        {
            try
            {
                // Pin reads always use the false path; there is no cache variant for DIO.
                Result<String> executionResult = deviceStateManager.ReadFromDIOPin(pinName, false);
                ErrorCheckDIO(executionResult);

                string value = executionResult.value;
                // Parsing ignores case, so "HIGH" and "High" give the same member; text matching
                // no member throws ArgumentException.
                return (PinState)Enum.Parse(typeof(PinState), value, true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WritePinState(string pinName, PinState pinState)
        {
            try
            {
                // The enum member name is sent as text, which is the form ReadPinState parses
                // back.
                ErrorCheckDIO(deviceStateManager.WriteToDIOPin(pinName, pinState.ToString(), false));
            }
            catch (Exception e)
            {
                throw e;
            }
        }



        //Register maps that need to be mapped
        private static RegisterMapping[] CreateGoldenRegisterMapping(RegisterMapManager registerMapManager)
        {
            // Walks each IP block and each register group listed under it; the protocol mapping
            // starts empty and the comms layer fills it from the hardware config.
            List<RegisterMapping> regvec = new List<RegisterMapping>();
            foreach (KeyValuePair<string, List<string>> slaveRegPair in registerMapManager.GetRegisterMapping())
            {
                foreach (string reg in slaveRegPair.Value)
                {
                    regvec.Add(new RegisterMapping()
                    {
                        IPBlockName = slaveRegPair.Key,
                        RegisterGroupName = reg,
                        InterfaceProtocolMapping = ""
                    });
                }
            }

            return regvec.ToArray();
        }

        private static DIOMapping[] CreateGoldenDIOMapping(DIOMapManager DIOMapManager)
        {
            List<DIOMapping> DIOvec = new List<DIOMapping>();
            // One entry per DIO name with empty interface mapping and channel number.
            foreach (string Dio in DIOMapManager.GetDioMapping())
            {
                DIOvec.Add(new DIOMapping()
                {
                    DIOName = Dio,
                    InterfaceDIOMapping = "",
                    ChannelNumber = ""
                });
            }
            return DIOvec.ToArray();
        }

        public string[,] GetLogs()
        {
            // Rows are sized from the static log list; each row holds type, time and description,
            // so three logs give a 3 by 3 array.
            String[,] LogsArray = new String[LogManager.Logs.Count, 3];
            int count = 0;
            foreach (Log l in LogManager.Logs)
            {
                LogsArray[count, 0] = l.LogType.ToString();
                LogsArray[count, 1] = l.LogTime.ToString();
                LogsArray[count, 2] = l.LogDescription;
                count++;
            }
            return LogsArray;
        }

        private static void ErrorCheckDIO(Result<String> executionResult)
        {
            // A null message is replaced with "" so the formatted description is empty instead of
            // missing.
            if (executionResult.errorMessage == null)
            {
                executionResult.errorMessage = "";
            }
            if (executionResult.errorCode != 0)
            {
                // The text starts with a newline, for example code 5 with message "bad" gives
                // "\nErrorCode: 5\nErrorDescription: bad".
                throw new Exception(String.Format("\nErrorCode: {0}\nErrorDescription: {1}",
                    executionResult.errorCode, executionResult.errorMessage));
            }
            return;
        }

        /// <summary>
        /// Same check as ErrorCheckDIO, for the ulong array results of register and field calls.
        /// </summary>
        private static void ErrorCheckRegister(Result<UInt64[]> executionResult)
        {
            if (executionResult.errorMessage == null)
            {
                executionResult.errorMessage = "";
            }
            if (executionResult.errorCode != 0)
            {
                throw new Exception(String.Format("\nErrorCode: {0}\nErrorDescription: {1}",
                    executionResult.errorCode, executionResult.errorMessage));
            }
            return;
        }

        private LicenseStatus GetLicenseStatus()
        {
            // Component and package requests both use version 20.0.0; the constructor only rejects
            // an Unlicensed result.
            string componentName = "InstrumentStudio_SDC_Base";
            NationalInstruments.LicenseManagement.Sdk.Version componentVersion = new NationalInstruments.LicenseManagement.Sdk.Version(20, 0, 0);
            Component component = new Component(componentName, componentVersion);

            string packageName = "ISSDC_Base_PKG";
            NationalInstruments.LicenseManagement.Sdk.Version packageVersion = new NationalInstruments.LicenseManagement.Sdk.Version(20, 0, 0);
            ActivationRequest packageRequest = new ActivationRequest(packageName, packageVersion);

            // The client is kept in a field so Destroy can dispose it.
            licenseClient = new Client();
            return licenseClient.ShowUiIfNeeded(component, packageRequest);
        }

        /// <summary>
        /// Same pattern as the other checks but on ScriptResult's ErrorCode and ErrorMessage
        /// properties.
        /// </summary>
        private static void ErrorCheckScript(ScriptResult executionResult)
        {
            if (executionResult.ErrorMessage == null)
            {
                executionResult.ErrorMessage = "";
            }
            if (executionResult.ErrorCode != 0)
            {
                throw new Exception(String.Format("\nErrorCode: {0}\nErrorDescription: {1}",
                    executionResult.ErrorCode, executionResult.ErrorMessage));
            }
            return;
        }

        public ScriptResult ExecuteScript(String fileName, bool waitUntilComplete = true)
        {
            ScriptResult result = new ScriptResult();
            try
            {
                // waitUntilComplete is passed straight through; a result with a nonzero ErrorCode
                // throws, so a returned result has ErrorCode 0.
                result = scriptManager.ExecuteScript(fileName, waitUntilComplete);
                ErrorCheckScript(result);
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        public void AbortScript()
        {
            try
            {
                // The abort result is checked the same way, so a failed abort throws.
                ErrorCheckScript(scriptManager.AbortScript());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public List<string> GetScriptFileName()
        {
            // Returns the script manager's list directly, with no error check.
            return scriptManager.GetScriptNamesList();
        }

        public ScriptDetail GetScriptString(string scriptName)
        {
            // The script object is returned whether or not its file is valid; callers read
            // IsScriptValid.
            Script scriptObj = scriptManager.GetSelectedScriptObject(scriptName);
            return new ScriptDetail()
            {
                IsScriptValid = scriptObj.IsScriptFileValid,
                ScriptContent = scriptObj.ScriptContent
            };
        }

        public ScriptResult ExecuteScriptCommand(string scriptCommand, bool waitUntilComplete = true)
        {
            ScriptResult result = new ScriptResult();
            try
            {
                // Runs a command string instead of a file and returns only results whose ErrorCode
                // is 0.
                result = scriptManager.ExecuteScriptCommand(scriptCommand, waitUntilComplete);
                ErrorCheckScript(result);
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        public NIDigitalSessionInfo GetInterfaceSessionID(string interfaceName)
        {
            // An unknown interface name throws instead of returning an empty session info.
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                NIDigitalSessionInfo niDigitalSessionInfo = new NIDigitalSessionInfo();

                //Get resource name and channel
                string resourceNameSettingName = "Resource Name";
                CommsAdaptorModule commsAdaptorModule = commsManager.CommsAdaptorObjects[interfaceName];

                // Looks for the setting named "Resource Name"; the first match is used, and if
                // none matches ResourceName keeps its default.
                IList<SettingsInformation> settings = commsAdaptorModule.GetInterfaceSettings(interfaceName);
                foreach (var setting in settings)
                {
                    if (setting.Name == resourceNameSettingName)
                    {
                        niDigitalSessionInfo.ResourceName = setting.Value;
                        break;
                    }
                }

                // Get Session ID
                niDigitalSessionInfo.SessionID = commsAdaptorModule.GetInterfaceSessionID();
                return niDigitalSessionInfo;
            }
            else
            {
                throw new Exception("Invalid Interface name. Please provide a valid interface name and try again");
            }
        }

        public InterfaceInfo[] GetInterfaceDetails()
        {
            // A null or empty adaptor dictionary throws instead of returning an empty array.
            if (commsManager.CommsAdaptorObjects != null && commsManager.CommsAdaptorObjects.Count > 0)
            {
                // One entry per adaptor in dictionary order, holding its name and interface type.
                InterfaceInfo[] interfaceInfo = new InterfaceInfo[commsManager.CommsAdaptorObjects.Count];
                int cnt = 0;
                foreach (KeyValuePair<string, CommsAdaptorModule> csAdaptor in commsManager.CommsAdaptorObjects)
                {
                    interfaceInfo[cnt].Name = csAdaptor.Key;
                    interfaceInfo[cnt].Type = csAdaptor.Value.GetInterfaceType();
                    cnt++;
                }
                return interfaceInfo;
            }
            else
            {
                throw new Exception("Cannot get interface details as there are no valid interfaces configured in the sdc session");
            }
        }

        public string GetInterfaceDynamicSetting(string interfaceName, string settingName)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                // Reads the adaptor's current dynamic settings; a null or empty list throws.
                IList<SettingsInformation> dynamicSettings = commsManager.CommsAdaptorObjects[interfaceName].GetInterfaceDynamicSettings();
                if (dynamicSettings == null || dynamicSettings.Count == 0)
                {
                    throw new Exception("Cannot get setting value as the Interface '" + interfaceName + "' does not have dynamic settings");
                }
                // Query the specific dynamic setting value
                foreach (var dynamicSetting in dynamicSettings)
                {
                    // Names are compared exactly, so case differs means no match; the first
                    // matching setting's value is returned.
                    if (dynamicSetting.Name == settingName)
                    {
                        return dynamicSetting.Value;
                    }
                }
                // If dynamic setting not found return exception
                throw new Exception("Invalid Setting name '" + settingName + "'. Please provide a valid setting name and try again");
            }
            // If interfaceName not found return exception
            else
            {
                throw new Exception("Invalid Interface name '" + interfaceName + "'. Please provide a valid interface name and try again");
            }
        }

        public void SetInterfaceDynamicSetting(string interfaceInstanceName, string settingName, string settingValue)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceInstanceName))
            {
                IList<SettingsInformation> dynamicSettings = commsManager.CommsAdaptorObjects[interfaceInstanceName].GetInterfaceDynamicSettings();
                if (dynamicSettings == null || dynamicSettings.Count == 0)
                {
                    throw new Exception("Cannot set setting value as the Interface '" + interfaceInstanceName + "' has no dynamic settings");
                }
                foreach (SettingsInformation dynamicSetting in dynamicSettings)
                {
                    if (dynamicSetting.Name == settingName)
                    {
                        // A setting marked Disable is refused before any update is attempted.
                        if (dynamicSetting.Disable)
                        {
                            throw new Exception("Cannot set setting value as the Dynamic setting '" + settingName + "' of Interface '" + interfaceInstanceName + "' is disabled");
                        }

                        // Only the one setting is sent, as a single-entry dictionary.
                        IDictionary<string, string> updateStatus = commsManager.CommsAdaptorObjects[interfaceInstanceName].UpdateAndValidateInterfaceDynamicSettings(new Dictionary<string, string> { { settingName, settingValue } });
                        // A returned status entry keyed by the setting name counts as failure; for
                        // "X" with status "out of range" the text is "Parameter: 'X' Status: out
                        // of range". A null or empty status, or one without that key, counts as
                        // success.
                        if (updateStatus != null && updateStatus.Count > 0 && updateStatus.ContainsKey(settingName))
                        {
                            throw new Exception("Parameter: '" + settingName + "' Status: " + updateStatus[settingName]);
                        }
                        return;
                    }
                }
                throw new Exception("Invalid setting name '" + settingName + "'. Please provide a valid setting name and try again");
            }
            // If interfaceName not found return exception
            else
            {
                throw new Exception("Invalid Interface name '" + interfaceInstanceName + "'. Please provide a valid interface name and try again");
            }
        }

        public object GetProtocolSession(string interfaceName, string protocolName)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                // Returns whatever object the adaptor holds for that protocol name, with no check
                // of the result.
                return commsManager.CommsAdaptorObjects[interfaceName].GetExistingProtocolObject(protocolName);
            }
            throw new Exception("Invalid Interface name '" + interfaceName + "'. Please provide a valid interface name and try again");
        }

        public IList<SettingsInformation> GetProtocolDynamicSettings(string interfaceName, string protocolName)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                // Returns the adaptor's list itself; a null or empty list throws, covering both an
                // unknown protocol and one without dynamic settings.
                IList<SettingsInformation> dynamicSettings = commsManager.CommsAdaptorObjects[interfaceName].GetProtocolDynamicSettings(protocolName);
                if (dynamicSettings == null || dynamicSettings.Count == 0)
                {
                    throw new Exception("Cannot get settings list as the Protocol '" + protocolName + "' is either invalid or does not have dynamic settings.");
                }
                return dynamicSettings;
            }
            else
            {
                throw new Exception("Invalid Interface name '" + interfaceName + "'. Please provide a valid interface name and try again");
            }
        }


        public string GetProtocolDynamicSetting(string interfaceName, string protocolName, string settingName)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                // Same lookup as GetProtocolDynamicSettings, then a scan for the named setting.
                IList<SettingsInformation> dynamicSettings = commsManager.CommsAdaptorObjects[interfaceName].GetProtocolDynamicSettings(protocolName);
                if (dynamicSettings == null || dynamicSettings.Count == 0)
                {
                    throw new Exception("Cannot get setting value as the Protocol '" + protocolName + "' is either invalid or does not have dynamic settings.");
                }
                // Query the specific dynamic setting value
                foreach (var dynamicSetting in dynamicSettings)
                {
                    if (dynamicSetting.Name == settingName)
                    {
                        return dynamicSetting.Value;
                    }
                }
                // If dynamic setting not found return exception
                throw new Exception("Invalid Setting name '" + settingName + "'. Please provide a valid setting name and try again");
            }
            // If interfaceName not found return exception
            else
            {
                throw new Exception("Invalid Interface name '" + interfaceName + "'. Please provide a valid interface name and try again");
            }
        }

        public IDictionary<string, string> SetProtocolDynamicSettings(string interfaceName, string protocolName, Dictionary<string, string> updatedSettings)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                // Sends the whole dictionary and returns the status dictionary without throwing or
                // checking Disable, so the caller must read the statuses.
                return commsManager.CommsAdaptorObjects[interfaceName].UpdateAndValidateProtocolDynamicSettings(protocolName, updatedSettings);
            }
            // If interfaceName not found return exception
            else
            {
                throw new Exception("Invalid Interface name '" + interfaceName + "'. Please provide a valid interface name and try again");
            }
        }


        public void SetProtocolDynamicSetting(string interfaceName, string protocolName, string settingName, string settingValue)
        {
            // If commsAdaptorObjects Contains interfaceName
            if (commsManager.CommsAdaptorObjects.ContainsKey(interfaceName))
            {
                // Single-setting form: checks the setting exists and is enabled before updating.
                IList<SettingsInformation> dynamicSettings = commsManager.CommsAdaptorObjects[interfaceName].GetProtocolDynamicSettings(protocolName);
                if (dynamicSettings == null || dynamicSettings.Count == 0)
                {
                    throw new Exception("Cannot set setting value as the Protocol ' " + protocolName + " 'is either invalid or does not have dynamic settings");
                }
                foreach (SettingsInformation dynamicSetting in dynamicSettings)
                {
                    if (dynamicSetting.Name == settingName)
                    {
                        if (dynamicSetting.Disable)
                        {
                            throw new Exception("Cannot set setting value as the Dynamic setting '" + settingName + "' is disabled");
                        }
                        IDictionary<string, string> updateStatus = commsManager.CommsAdaptorObjects[interfaceName].UpdateAndValidateProtocolDynamicSettings(protocolName, new Dictionary<string, string> { { settingName, settingValue } });
                        // A status entry for this setting name is treated as failure, as in
                        // SetInterfaceDynamicSetting.
                        if (updateStatus != null && updateStatus.Count > 0 && updateStatus.ContainsKey(settingName))
                        {
                            throw new Exception("Parameter: '" + settingName + "'  Status: " + updateStatus[settingName]);
                        }
                        return;
                    }
                }
                throw new Exception("Invalid setting name '" + settingName + "'. Please provide a valid setting name and try again");
            }
            // If interfaceName not found return exception
            else
            {
                throw new Exception("Invalid Interface name '" + interfaceName + "'. Please provide a valid interface name and try again");
            }
        }
    }
}
