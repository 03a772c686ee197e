using System.Collections.Generic;

namespace DeviceState
{
    public class DIOMapManager
    {
        private RegisterMap map;

        //Reads the DIO pins from the register map file; false when it is missing or malformed
        public bool ParseDIOMap(string filePath)
        {
            map = RegisterMapManager.ReadMapFile(filePath);
            return map != null;
        }

        //The names of the device's pins
        public List<string> GetDioMapping()
        {
            return map.DIOs ?? new List<string>();
        }
    }
}
