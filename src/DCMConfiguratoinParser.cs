using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;

namespace SemiconductorDeviceControl
{
    //This class helps in parsing the Setup configuration Object In Json format
    internal class DCMConfiguratoinParser
    {
        //This method parses Active Configuration details in Json to an Active Configuration Object 
        public DCMConfiguratoinParser.ActiveConfigDetails ParseJSONToDCMObject(string editTimeConfiguration)
        {
            DCMConfiguratoinParser.ActiveConfigDetails dcmActiveConfigObject;

            //Converts json object to configuration object
            using (MemoryStream configMemoryStream = new MemoryStream(Encoding.Unicode.GetBytes(editTimeConfiguration)))
            {
                DataContractJsonSerializer configurationJsonSerializer = new DataContractJsonSerializer(typeof(DCMConfiguratoinParser.ActiveConfigDetails));
                // ReadObject detects UTF-8 or UTF-16 from the bytes, so the UTF-16 text built
                // above reads correctly even though output is written as UTF-8. A null argument
                // throws before any parsing, and malformed JSON throws a SerializationException
                // instead of returning null.
                dcmActiveConfigObject = (DCMConfiguratoinParser.ActiveConfigDetails)configurationJsonSerializer.ReadObject(configMemoryStream);
            }

            return dcmActiveConfigObject;
        }

        //This method converts the Active Configuration Object to JSON for serialization
        public string ConvertCurrentConfigObjectToJSON(DCMConfiguratoinParser.ActiveConfigDetails activeConfigDetails)
        {
            //Converts Configuration object to json
            DataContractJsonSerializer configSerializer = new DataContractJsonSerializer(typeof(DCMConfiguratoinParser.ActiveConfigDetails));
            string currentConfigurationJson = string.Empty;

            using (MemoryStream configMemoryStream = new MemoryStream())
            {

                configSerializer.WriteObject(configMemoryStream, activeConfigDetails);
                // WriteObject emits UTF-8 by default, so the bytes must be decoded as UTF-8.
                // ToArray copies every written byte whatever the stream position.
                currentConfigurationJson = Encoding.UTF8.GetString(configMemoryStream.ToArray());
            }

            return currentConfigurationJson;
        }


        //Class to serailized Setup Configuration object 
        [DataContractAttribute]
        public class DCMSetupConfiguration
        {
            /// <summary>
            /// Member names become the JSON keys; renaming a property breaks reading previously
            /// saved setups. Keys absent from the JSON leave the property null, since the
            /// deserializer runs no constructor.
            /// </summary>
            [DataMemberAttribute]
            public string ActiveRegisterMap { get; set; }

            [DataMemberAttribute]
            public ObservableCollection<RegisterMapDetails> RegisterMapList { get; set; }

            [DataMemberAttribute]
            public string ActiveHardwareConfig { get; set; }

            [DataMemberAttribute]
            public ObservableCollection<HardwareConfigDetails> HardwareConfigList { get; set; }

            [DataMemberAttribute]
            public string ScriptFolderLocation { get; set; }
        }

        [DataContractAttribute]
        public class RegisterMapDetails
        {
            //Register Map configuration Name
            [DataMemberAttribute]
            public string RegisterMapName { get; set; }

            //Register Map version
            [DataMemberAttribute]
            public string RegisterMapVersion { get; set; }

            //Register Map file path
            [DataMemberAttribute]
            public string FilePath { get; set; }
        }

        [DataContractAttribute]
        public class HardwareConfigDetails
        {
            //User may have multiple configurations withing Setup or multiple Hardware.Each of this configotion will have unique name
            [DataMemberAttribute]
            public string ConfigName { get; set; }

            //Stores child VI Configuration information
            [DataMemberAttribute]
            public string ConfigString { get; set; }
        }

        //Class to serailize Active Configuration details in Edittime
        [DataContractAttribute]
        public class ActiveConfigDetails
        {
            /// <summary>
            /// A null member is written as a JSON null and read back as null, so callers must check
            /// ActiveRegisterMap and ActiveHardwareConfig before use.
            /// </summary>
            [DataMemberAttribute]
            public RegisterMapDetails ActiveRegisterMap { get; set; }
            [DataMemberAttribute]
            public HardwareConfigDetails ActiveHardwareConfig { get; set; }
            [DataMemberAttribute]
            public string ScriptFolderLocation { get; set; }
        }
    }
}
