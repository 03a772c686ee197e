// Stand-in for the digital instrument and the device under test wired to it. The device's
// registers are kept in memory by (IP block, address), 0 until written, and its pins by channel,
// Term until written. Any access while no session is open throws.
using System;
using System.Collections.Generic;

namespace Instruments
{
    public class Instrument
    {
        private readonly Dictionary<Tuple<string, ulong>, ulong> registers = new Dictionary<Tuple<string, ulong>, ulong>();
        private readonly Dictionary<string, string> pins = new Dictionary<string, string>();
        private readonly string resourceName;
        private string sessionID;

        public Instrument(string instrumentResourceName)
        {
            resourceName = instrumentResourceName;
        }

        // Opens a session and gives its new ID
        public string Open()
        {
            sessionID = resourceName + "::" + Guid.NewGuid().ToString("N");
            return sessionID;
        }

        public void Close()
        {
            sessionID = null;
        }

        public ulong ReadRegister(string ipBlockName, ulong address)
        {
            CheckOpen();
            ulong data;
            registers.TryGetValue(Tuple.Create(ipBlockName, address), out data);
            return data;
        }

        public void WriteRegister(string ipBlockName, ulong address, ulong data)
        {
            CheckOpen();
            registers[Tuple.Create(ipBlockName, address)] = data;
        }

        public string ReadPin(string channel)
        {
            CheckOpen();
            string state;
            return pins.TryGetValue(channel, out state) ? state : "Term";
        }

        public void WritePin(string channel, string state)
        {
            CheckOpen();
            pins[channel] = state;
        }

        private void CheckOpen()
        {
            if (sessionID == null)
            {
                throw new InvalidOperationException("Instrument '" + resourceName + "' has no open session");
            }
        }
    }
}
