/*
 * Keeps the register-group and pin mappings taken from the register map, then fills in their
 * routing from a JSON hardware configuration. LoadHardwareConfigs makes one adaptor per interface,
 * keyed by name, and copies routing onto the matching mapping entries.
 * RunOrStopActiveHardwareConfig opens or closes every adaptor's session. The two
 * Get…MappingObjectInformation methods turn the routing strings into lookups from group key to
 * protocol and from pin name to adaptor and channel. Routing that names an unknown interface or
 * protocol is dropped, so DeviceStateManager reports that group or pin as unmapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using CommsAdaptor;
using Utilities;
using Utilities.DCMLog;

namespace CommsManager
{
    //Creates the interfaces of the hardware configuration and routes register groups and pins to them
    public class CommsManagerModule
    {
        //Every register group and pin of the map, with the routing the hardware configuration gives them
        private RegisterMapping[] registerMapping;
        /// <summary>
        /// Pin counterpart of registerMapping; entries gain an interface and channel in
        /// LoadHardwareConfigs.
        /// </summary>
        private DIOMapping[] dioMapping;

        public CommsManagerModule(RegisterMapping[] goldenRegisterMapping, DIOMapping[] goldenDIOMapping)
        {
            // The arrays are kept by reference, and LoadHardwareConfigs changes their element
            // objects in place, so the caller's mapping objects see the routing too.
            registerMapping = goldenRegisterMapping;
            dioMapping = goldenDIOMapping;
        }

        //Interface name to its adaptor, in configuration order
        public Dictionary<string, CommsAdaptorModule> CommsAdaptorObjects { get; private set; } = new Dictionary<string, CommsAdaptorModule>();

        public void LoadHardwareConfigs(string hardwareConfig)
        {
            HardwareConfiguration configuration;
            using (MemoryStream configStream = new MemoryStream(Encoding.UTF8.GetBytes(hardwareConfig)))
            {
                // JSON that does not match HardwareConfiguration makes ReadObject throw, and the
                // exception leaves this method before any adaptor is created.
                configuration = (HardwareConfiguration)new DataContractJsonSerializer(typeof(HardwareConfiguration)).ReadObject(configStream);
            }

            foreach (InterfaceConfiguration interfaceConfiguration in configuration.Interfaces ?? new List<InterfaceConfiguration>())
            {
                // Two interfaces with the same name leave only the later one.
                CommsAdaptorObjects[interfaceConfiguration.Name] = new CommsAdaptorModule(interfaceConfiguration);
            }
            foreach (RegisterMapping mapping in configuration.RegisterMappings ?? new List<RegisterMapping>())
            {
                // An entry matches only when both IP block and group agree. Configuration entries
                // with no match are ignored, and when several entries name the same group, the
                // last one wins.
                foreach (RegisterMapping golden in registerMapping.Where(m => m.IPBlockName == mapping.IPBlockName && m.RegisterGroupName == mapping.RegisterGroupName))
                {
                    golden.InterfaceProtocolMapping = mapping.InterfaceProtocolMapping;
                }
            }
            foreach (DIOMapping mapping in configuration.DIOMappings ?? new List<DIOMapping>())
            {
                foreach (DIOMapping golden in dioMapping.Where(m => m.DIOName == mapping.DIOName))
                {
                    golden.InterfaceDIOMapping = mapping.InterfaceDIOMapping;
                    // The channel is copied with the interface, so a pin never keeps the channel
                    // of an earlier mapping.
                    golden.ChannelNumber = mapping.ChannelNumber;
                }
            }
        }

        public CommsAdaptorModule GetDefaultCommsAdaptorObject()
        {
            // Null when the configuration had no interfaces.
            return CommsAdaptorObjects.Values.FirstOrDefault();
        }

        //Opens (run) or closes every interface's instrument session; the first failure is returned
        public Result<string> RunOrStopActiveHardwareConfig(bool run)
        {
            Result<string> result = new Result<string>();
            foreach (KeyValuePair<string, CommsAdaptorModule> commsAdaptor in CommsAdaptorObjects)
            {
                // The try is inside the loop, so one interface failing to open or close does not
                // keep the rest from being handled, and each failure is logged.
                try
                {
                    if (run)
                    {
                        commsAdaptor.Value.OpenSession();
                    }
                    else
                    {
                        commsAdaptor.Value.CloseSession();
                    }
                    LogManager.AddLog(LogType.Info, "Interface '" + commsAdaptor.Key + "' " + (run ? "started" : "stopped"));
                }
                catch (Exception e)
                {
                    LogManager.AddLog(LogType.Error, e.Message);
                    // Only the first failure's message is kept in the result; later ones are only
                    // logged.
                    if (result.errorCode == 0)
                    {
                        result.errorCode = -1;
                        result.errorMessage = e.Message;
                    }
                }
            }
            return result;
        }

        //Register group ("<IP block>/<group>") to the protocol it is mapped to
        public IDictionary<string, CommsProtocol> GetRegisterMappingObjectInformation()
        {
            Dictionary<string, CommsProtocol> routing = new Dictionary<string, CommsProtocol>();
            foreach (RegisterMapping mapping in registerMapping.Where(m => !string.IsNullOrEmpty(m.InterfaceProtocolMapping)))
            {
                // With a split count of 2, "SPI0/Ctrl" gives ["SPI0","Ctrl"] and "SPI0/a/b" gives
                // ["SPI0","a/b"]. A string with no '/' gives a single element and the entry is
                // skipped.
                string[] interfaceProtocol = mapping.InterfaceProtocolMapping.Split(new[] { '/' }, 2);
                CommsAdaptorModule commsAdaptor;
                CommsProtocol protocol = interfaceProtocol.Length == 2 && CommsAdaptorObjects.TryGetValue(interfaceProtocol[0], out commsAdaptor) ? (CommsProtocol)commsAdaptor.GetExistingProtocolObject(interfaceProtocol[1]) : null;
                if (protocol != null)
                {
                    // The key must match the GroupKey that DeviceStateManager builds as IP block
                    // name + "/" + group name, or register routing lookups there fail.
                    routing[mapping.IPBlockName + "/" + mapping.RegisterGroupName] = protocol;
                }
            }
            return routing;
        }

        //Pin name to its interface and channel
        public IDictionary<string, Tuple<CommsAdaptorModule, string>> GetDIOMappingObjectInformation()
        {
            Dictionary<string, Tuple<CommsAdaptorModule, string>> routing = new Dictionary<string, Tuple<CommsAdaptorModule, string>>();
            foreach (DIOMapping mapping in dioMapping.Where(m => !string.IsNullOrEmpty(m.InterfaceDIOMapping)))
            {
                CommsAdaptorModule commsAdaptor;
                // InterfaceDIOMapping holds an interface name only; a pin naming an unknown
                // interface is left out.
                if (CommsAdaptorObjects.TryGetValue(mapping.InterfaceDIOMapping, out commsAdaptor))
                {
                    routing[mapping.DIOName] = Tuple.Create(commsAdaptor, mapping.ChannelNumber);
                }
            }
            return routing;
        }
    }
}
