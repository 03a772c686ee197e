using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DeviceState
{
    //The register map file: the IP blocks with their registers, and the device's DIO pins
    [DataContract]
    public class RegisterMap
    {
        [DataMember]
        public List<IPBlock> IPBlocks { get; set; }

        [DataMember]
        public List<string> DIOs { get; set; }
    }

    [DataContract]
    public class IPBlock
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<RegisterGroup> RegisterGroups { get; set; }
    }

    [DataContract]
    public class RegisterGroup
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Register> Registers { get; set; }
    }

    [DataContract]
    public class Register
    {
        //Unique ID of the register in the map
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ulong Address { get; set; }

        [DataMember]
        public ulong DefaultValue { get; set; }

        [DataMember]
        public List<BitField> Fields { get; set; }
    }

    [DataContract]
    public class BitField
    {
        //Unique ID of the field in the map
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int StartBit { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public List<ValueDefinition> ValueDefinitions { get; set; }
    }

    //A named value of a field
    [DataContract]
    public class ValueDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ulong Value { get; set; }
    }
}
