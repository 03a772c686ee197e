/*
 * Holds the register, field and pin state built from the register map and serves every read and
 * write through it. Each public call runs its work inside Run, so a failure returns an error
 * result and a log entry instead of throwing; multi-item calls step through equal-length arrays
 * with ForEach. A field access works on the value of its owning register by shift and mask. Device
 * access finds a register's protocol by its group key in the routing that
 * SetRegisterMappingObjectInformation supplies, and SetDIOMappingObjectInformation supplies the
 * pin routing. InitDeviceState must run before any other call, and the routing must be set before
 * a call with cache false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommsAdaptor;
using Utilities;
using Utilities.DCMLog;

namespace DeviceState
{
    //Keeps the state of the device: for each register its cached value, the value last known on the
    //device and whether the cache differs (dirty); for each pin its cached state.
    //A call with cache true works on the cache alone, with cache false it goes to the device.
    public class DeviceStateManager
    {
        /// <summary>
        /// Dirty is set only by a cache write. A device write, a device read or FlushDirty clears
        /// it.
        /// </summary>
        private class RegisterState
        {
            public Register Register;
            public string IPBlockName;
            //IP block and register group, the key of the group's routing
            public string GroupKey;
            public ulong CachedValue;
            public ulong DeviceValue;
            public bool Dirty;
        }

        /// <summary>
        /// Points at the owning register's shared state object, so a field write and a register
        /// access by name change the same values.
        /// </summary>
        private class FieldState
        {
            public BitField Field;
            public RegisterState Register;
        }

        //Registers and fields by UID, in map order
        private Dictionary<string, RegisterState> registers;
        /// <summary>
        /// Keyed by field name; when a name repeats, the later field overwrites the earlier one.
        /// </summary>
        private Dictionary<string, FieldState> fields;
        /// <summary>
        /// Pin name to its last known state; every pin starts at "Term".
        /// </summary>
        private Dictionary<string, string> pins;

        private CommsAdaptorModule defaultCommsAdaptor;

        //Routing to the device; null while the hardware configuration is not running
        private IDictionary<string, CommsProtocol> registerRouting;
        private IDictionary<string, Tuple<CommsAdaptorModule, string>> dioRouting;

        /// <summary>
        /// Rebuilds all state from scratch. With useDefaultValues false, every register starts at 0
        /// in both the cache and the device value.
        /// </summary>
        public void InitDeviceState(RegisterMapManager registerMapManager, DIOMapManager dioMapManager, bool useDefaultValues)
        {
            registers = new Dictionary<string, RegisterState>();
            fields = new Dictionary<string, FieldState>();
            foreach (IPBlock ipBlock in registerMapManager.Map.IPBlocks)
            {
                foreach (RegisterGroup group in ipBlock.RegisterGroups ?? new List<RegisterGroup>())
                {
                    foreach (Register register in group.Registers ?? new List<Register>())
                    {
                        ulong startValue = useDefaultValues ? register.DefaultValue : 0;
                        RegisterState registerState = new RegisterState() { Register = register, IPBlockName = ipBlock.Name, GroupKey = ipBlock.Name + "/" + group.Name, CachedValue = startValue, DeviceValue = startValue };
                        // Registers are keyed by name alone, so a name repeated in another group
                        // or block replaces the earlier entry.
                        registers[register.Name] = registerState;
                        foreach (BitField field in register.Fields ?? new List<BitField>())
                        {
                            fields[field.Name] = new FieldState() { Field = field, Register = registerState };
                        }
                    }
                }
            }

            // ToDictionary throws on a repeated pin name.
            pins = dioMapManager.GetDioMapping().ToDictionary(pin => pin, pin => "Term");
        }

        public void SetDefaultCommsAdaptor(CommsAdaptorModule commsAdaptor)
        {
            defaultCommsAdaptor = commsAdaptor;
        }

        public void SetRegisterMappingObjectInformation(IDictionary<string, CommsProtocol> registerMappingObjects)
        {
            registerRouting = registerMappingObjects;
        }

        public void SetDIOMappingObjectInformation(IDictionary<string, Tuple<CommsAdaptorModule, string>> dioMappingObjects)
        {
            dioRouting = dioMappingObjects;
        }

        public Result<ulong[]> WriteRegisterByName(string uid, ulong data, bool cache)
        {
            // The result holds one element: the value written, whether it went to the cache or the
            // device.
            return Run(() => new[] { WriteRegister(FindRegister(uid), data, cache) });
        }

        public Result<ulong[]> ReadRegisterByName(string uid, bool cache)
        {
            return Run(() => new[] { ReadRegister(FindRegister(uid), cache) });
        }

        public Result<ulong[]> WriteRegisterByAddress(string ipBlock, ulong address, ulong data, bool cache)
        {
            return Run(() => new[] { WriteRegister(FindRegister(ipBlock, address), data, cache) });
        }

        public Result<ulong[]> ReadRegisterByAddress(string ipBlock, ulong address, bool cache)
        {
            return Run(() => new[] { ReadRegister(FindRegister(ipBlock, address), cache) });
        }

        public Result<ulong[]> WriteBitFieldByName(string uid, ulong data, bool cache)
        {
            // The result is the field value, not the whole register value.
            return Run(() => new[] { WriteField(FindField(uid), data, cache) });
        }

        public Result<ulong[]> ReadBitFieldbyName(string uid, bool cache)
        {
            return Run(() => new[] { ReadField(FindField(uid), cache) });
        }

        public Result<ulong[]> WriteMultipleRegistersByName(string[] uids, ulong[] data, bool cache)
        {
            // Unequal array lengths fail before any write. A failure partway through keeps the
            // earlier writes and returns no values.
            return Run(() => ForEach(i => WriteRegister(FindRegister(uids[i]), data[i], cache), uids, data));
        }

        public Result<ulong[]> ReadMultipleRegistersByName(string[] uids, bool cache)
        {
            return Run(() => ForEach(i => ReadRegister(FindRegister(uids[i]), cache), uids));
        }

        public Result<ulong[]> WriteMultipleRegistersByAddress(string[] ipBlocks, ulong[] addresses, ulong[] data, bool cache)
        {
            return Run(() => ForEach(i => WriteRegister(FindRegister(ipBlocks[i], addresses[i]), data[i], cache), ipBlocks, addresses, data));
        }

        public Result<ulong[]> ReadMultipleRegistersByAddress(string[] ipBlocks, ulong[] addresses, bool cache)
        {
            return Run(() => ForEach(i => ReadRegister(FindRegister(ipBlocks[i], addresses[i]), cache), ipBlocks, addresses));
        }

        public Result<ulong[]> WriteMultipleBitFieldsByName(string[] uids, ulong[] data, bool cache)
        {
            return Run(() => ForEach(i => WriteField(FindField(uids[i]), data[i], cache), uids, data));
        }

        public Result<ulong[]> ReadMultipleBitFieldsByName(string[] uids, bool cache)
        {
            return Run(() => ForEach(i => ReadField(FindField(uids[i]), cache), uids));
        }

        //Writes the value of the field's named value definition
        public Result<ulong[]> WriteBitFieldByDefinition(string uid, string definitionName, bool cache)
        {
            return Run(() =>
            {
                FieldState field = FindField(uid);
                // A field with no definitions is treated as having none, so the lookup fails with
                // the exception below.
                ValueDefinition definition = (field.Field.ValueDefinitions ?? new List<ValueDefinition>()).FirstOrDefault(d => d.Name == definitionName);
                if (definition == null)
                {
                    throw new Exception("Field '" + uid + "' has no value definition '" + definitionName + "'");
                }
                return new[] { WriteField(field, definition.Value, cache) };
            });
        }

        //Writes the cached value of every dirty register to the device
        public Result<ulong[]> WriteDirtyToDevice()
        {
            // ToArray runs inside Run, so the lazy device writes happen inside its try. The first
            // failing write stops the rest; the writes before it remain done and their registers
            // are no longer dirty. The result is empty when no register is dirty.
            return Run(() => registers.Values.Where(r => r.Dirty).Select(r => WriteToDevice(r, r.CachedValue)).ToArray());
        }

        //Takes every dirty register's cached value back to the value last known on the device
        public Result<ulong[]> FlushDirty()
        {
            return Run(() => registers.Values.Where(r => r.Dirty).Select(r =>
            {
                // Only the cache changes; the device is not accessed.
                r.CachedValue = r.DeviceValue;
                r.Dirty = false;
                return r.CachedValue;
            }).ToArray());
        }

        //Takes every register back to its default in the cache and, when the routing is set, on the device
        public void ResetDeviceState()
        {
            foreach (RegisterState register in registers.Values)
            {
                // DeviceValue is not touched here, so without routing only the cache returns to
                // its defaults.
                register.CachedValue = register.Register.DefaultValue;
                register.Dirty = false;
            }
            if (registerRouting != null)
            {
                // The result of Run is discarded, so a failed device write is only logged;
                // registers written before the failure are already synchronized.
                Run(() => registers.Values.Select(r => WriteToDevice(r, r.Register.DefaultValue)).ToArray());
            }
        }

        //Register UID to its address, in map order
        public Result<IDictionary<string, ulong>> GetRegisterAddresses()
        {
            return Run<IDictionary<string, ulong>>(() => registers.ToDictionary(r => r.Key, r => r.Value.Register.Address));
        }

        //The names and values of the field's value definitions, and how many there are
        public Result<Tuple<string[], ulong[], int>> GetFieldDefinitionDetails(string uid)
        {
            return Run(() =>
            {
                List<ValueDefinition> definitions = FindField(uid).Field.ValueDefinitions ?? new List<ValueDefinition>();
                // The count always equals the length of both arrays.
                return Tuple.Create(definitions.Select(d => d.Name).ToArray(), definitions.Select(d => d.Value).ToArray(), definitions.Count);
            });
        }

        //Register UIDs, field UIDs and pin names
        public Tuple<string[], string[], string[]> GetDeviceStateKeys()
        {
            return Tuple.Create(registers.Keys.ToArray(), fields.Keys.ToArray(), pins.Keys.ToArray());
        }

        public Result<string> ReadFromDIOPin(string pin, bool cache)
        {
            return Run(() =>
            {
                // The pin is checked against the DIO map first, so an unknown pin fails before any
                // routing lookup.
                string state = FindPin(pin);
                if (!cache)
                {
                    Tuple<CommsAdaptorModule, string> route = GetPinRoute(pin);
                    state = route.Item1.ReadPin(route.Item2);
                    // A device read also updates the cached state.
                    pins[pin] = state;
                }
                return state;
            });
        }

        public Result<string> WriteToDIOPin(string pin, string state, bool cache)
        {
            return Run(() =>
            {
                FindPin(pin);
                if (!cache)
                {
                    Tuple<CommsAdaptorModule, string> route = GetPinRoute(pin);
                    route.Item1.WritePin(route.Item2, state);
                }
                // The cache is set only after a successful device write, so a failed write leaves
                // the old state in place.
                pins[pin] = state;
                return state;
            });
        }

        //Runs a call, turning its exception into a failed result and an error log entry
        private static Result<T> Run<T>(Func<T> call)
        {
            Result<T> result = new Result<T>();
            try
            {
                // On failure, value keeps the default it was constructed with.
                result.value = call();
            }
            catch (Exception e)
            {
                result.errorCode = -1;
                result.errorMessage = e.Message;
                LogManager.AddLog(LogType.Error, e.Message);
            }
            return result;
        }

        //Calls the access for each index of the arrays in turn, after checking that they are of equal length
        private static ulong[] ForEach(Func<int, ulong> access, params Array[] arrays)
        {
            if (arrays.Any(array => array.Length != arrays[0].Length))
            {
                throw new Exception("The arrays given are not of equal length");
            }
            // Empty arrays give an empty result without any access.
            ulong[] results = new ulong[arrays[0].Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = access(i);
            }
            return results;
        }

        private RegisterState FindRegister(string uid)
        {
            return Find(registers, uid, "Register '" + uid + "' does not exist in the register map");
        }

        private RegisterState FindRegister(string ipBlock, ulong address)
        {
            // The first register in map order with that IP block and address.
            RegisterState register = registers.Values.FirstOrDefault(r => r.IPBlockName == ipBlock && r.Register.Address == address);
            if (register == null)
            {
                throw new Exception("IP block '" + ipBlock + "' has no register at address 0x" + address.ToString("X"));
            }
            return register;
        }

        private FieldState FindField(string uid)
        {
            return Find(fields, uid, "Field '" + uid + "' does not exist in the register map");
        }

        private string FindPin(string pin)
        {
            return Find(pins, pin, "Pin '" + pin + "' does not exist in the DIO map");
        }

        private static T Find<T>(IDictionary<string, T> items, string key, string missingMessage)
        {
            T item;
            if (!items.TryGetValue(key, out item))
            {
                throw new Exception(missingMessage);
            }
            return item;
        }

        private ulong WriteRegister(RegisterState register, ulong data, bool cache)
        {
            if (!cache)
            {
                // A device write bypasses the cache-only path and synchronizes both values through
                // WriteToDevice.
                return WriteToDevice(register, data);
            }
            register.CachedValue = data;
            register.Dirty = true;
            return data;
        }

        private ulong ReadRegister(RegisterState register, bool cache)
        {
            if (cache)
            {
                return register.CachedValue;
            }
            CommsProtocol protocol = GetRegisterRoute(register);
            // The device value overwrites any pending cached value and clears Dirty.
            return Synchronized(register, protocol.ReadRegister(register.IPBlockName, register.Register.Address));
        }

        private ulong WriteToDevice(RegisterState register, ulong data)
        {
            // The device write comes first, so if it throws, the register's state is unchanged.
            GetRegisterRoute(register).WriteRegister(register.IPBlockName, register.Register.Address, data);
            return Synchronized(register, data);
        }

        //Records a value now known on the device as both the cached and the device value
        private static ulong Synchronized(RegisterState register, ulong data)
        {
            register.CachedValue = data;
            register.DeviceValue = data;
            register.Dirty = false;
            return data;
        }

        //Read-modify-write of the field's bits in the register's cached value
        private ulong WriteField(FieldState field, ulong data, bool cache)
        {
            ulong widthMask = WidthMask(field.Field);
            // With Width 3, the mask is 0x7; a data value of 8 leaves bit 3 set outside the mask
            // and is rejected.
            if ((data & ~widthMask) != 0)
            {
                throw new Exception("Value 0x" + data.ToString("X") + " does not fit in the " + field.Field.Width + " bits of field '" + field.Field.Name + "'");
            }
            // For StartBit 4, Width 3, data 5 and a cached value of 0xFF: 0xFF & ~0x70 = 0x8F, 5
            // << 4 = 0x50, so the new value is 0xDF. The other bits always come from the cache,
            // even when cache is false.
            ulong registerValue = (field.Register.CachedValue & ~(widthMask << field.Field.StartBit)) | (data << field.Field.StartBit);
            WriteRegister(field.Register, registerValue, cache);
            return data;
        }

        private ulong ReadField(FieldState field, bool cache)
        {
            // With StartBit 4 and Width 3, a register value of 0xDF gives (0xDF >> 4) & 0x7 = 5.
            return (ReadRegister(field.Register, cache) >> field.Field.StartBit) & WidthMask(field.Field);
        }

        private static ulong WidthMask(BitField field)
        {
            // C# masks a ulong shift count to 6 bits, so 1UL << 64 would give 1 and a mask of 0;
            // width 64 is therefore handled separately. Width 0 gives a mask of 0.
            return field.Width >= 64 ? ulong.MaxValue : (1UL << field.Width) - 1;
        }

        private CommsProtocol GetRegisterRoute(RegisterState register)
        {
            return Route(registerRouting, register.GroupKey, "Register group '" + register.GroupKey + "'");
        }

        private Tuple<CommsAdaptorModule, string> GetPinRoute(string pin)
        {
            return Route(dioRouting, pin, "Pin '" + pin + "'");
        }

        //The routing of the key; fails while the hardware configuration is not running or when the key is unmapped
        private static T Route<T>(IDictionary<string, T> routing, string key, string name)
        {
            // Routing is null until the setter is called, and also when null is passed to it.
            if (routing == null)
            {
                throw new Exception(name + " cannot be reached: the hardware configuration is not running");
            }
            return Find(routing, key, name + " is not mapped to an interface");
        }
    }
}
