using System.Runtime.Serialization;

namespace Utilities
{
    //A named setting of an interface or protocol, as the hardware configuration holds it
    [DataContract]
    public class SettingsInformation
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        //A disabled setting keeps its value
        [DataMember]
        public bool Disable { get; set; }
    }
}
