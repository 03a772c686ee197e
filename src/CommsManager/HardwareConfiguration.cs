using System.Collections.Generic;
using System.Runtime.Serialization;
using CommsAdaptor;
using Utilities;

namespace CommsManager
{
    //The hardware configuration: the interfaces, and the routing of register groups and pins to them
    [DataContract]
    public class HardwareConfiguration
    {
        [DataMember]
        public List<InterfaceConfiguration> Interfaces { get; set; }

        [DataMember]
        public List<RegisterMapping> RegisterMappings { get; set; }

        [DataMember]
        public List<DIOMapping> DIOMappings { get; set; }
    }

    [DataContract]
    public class InterfaceConfiguration
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public List<SettingsInformation> Settings { get; set; }

        [DataMember]
        public List<SettingsInformation> DynamicSettings { get; set; }

        [DataMember]
        public List<CommsProtocol> Protocols { get; set; }
    }

    //Routing of a register group to "<interface>/<protocol>"; empty when unmapped
    [DataContract]
    public class RegisterMapping
    {
        [DataMember]
        public string IPBlockName { get; set; }

        [DataMember]
        public string RegisterGroupName { get; set; }

        [DataMember]
        public string InterfaceProtocolMapping { get; set; }
    }

    //Routing of a pin to a channel of an interface; empty when unmapped
    [DataContract]
    public class DIOMapping
    {
        [DataMember]
        public string DIOName { get; set; }

        [DataMember]
        public string InterfaceDIOMapping { get; set; }

        [DataMember]
        public string ChannelNumber { get; set; }
    }
}
