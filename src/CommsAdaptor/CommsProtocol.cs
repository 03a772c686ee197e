using System.Collections.Generic;
using System.Runtime.Serialization;
using Utilities;

namespace CommsAdaptor
{
    //A protocol of an interface, as the hardware configuration gives it; registers are read and
    //written through the interface's instrument
    [DataContract]
    public class CommsProtocol
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<SettingsInformation> DynamicSettings { get; set; }

        //The interface the protocol belongs to
        internal CommsAdaptorModule CommsAdaptor { get; set; }

        public ulong ReadRegister(string ipBlockName, ulong address)
        {
            return CommsAdaptor.GetOpenInstrument().ReadRegister(ipBlockName, address);
        }

        public void WriteRegister(string ipBlockName, ulong address, ulong data)
        {
            CommsAdaptor.GetOpenInstrument().WriteRegister(ipBlockName, address, data);
        }
    }
}
