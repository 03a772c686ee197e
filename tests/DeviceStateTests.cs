/*
 * Exercises the register cache against the device through the session, using TestSession's map.
 * CTRL is at 16 with default 5, CTRL_EN is bit 0, and CTRL_MODE is bits 4 to 6. STATUS is at 17
 * and is covered entirely by STATUS_ALL, a 64-bit field. The tests cover reads and writes by name,
 * by address and by field, along with bulk calls, pins and the log.
 */
using System;
using System.Linq;
using SemiconductorDeviceControl;
using Xunit;

namespace SemiDeviceControl.Tests
{
    public class DeviceStateTests
    {
        private readonly SemiDeviceControlSession session = TestSession.Load();

        [Fact]
        public void Registers_ThroughTheCacheAndOnTheDevice()
        {
            // The cache works before Start, but a device read before Start throws with "not
            // running".
            session.WriteRegisterByName_Cache("CTRL", 0x21);
            Assert.Equal(0x21UL, session.ReadRegisterByName_Cache("CTRL"));
            Exception e = Assert.Throws<Exception>(() => session.ReadRegisterByName_Device("CTRL"));
            Assert.Contains("not running", e.Message);

            session.Start();
            // Copies the cached 0x21 to the device.
            session.WriteFromCacheToDevice();
            Assert.Equal(0x21UL, session.ReadRegisterByName_Device("CTRL"));

            session.WriteRegisterByName_Cache("CTRL", 0x7);
            // The unwritten 0x7 is dropped, and the cache reads 0x21 again, the value last sent to
            // the device.
            session.ClearCache();
            Assert.Equal(0x21UL, session.ReadRegisterByName_Cache("CTRL"));

            // Sets both the cache and the device to CTRL's DefaultValue of 5.
            session.ResetToDefaultState();
            Assert.Equal(5UL, session.ReadRegisterByName_Cache("CTRL"));
            Assert.Equal(5UL, session.ReadRegisterByName_Device("CTRL"));
        }

        [Fact]
        public void Registers_ByAddress()
        {
            session.Start();
            // Address 17 belongs to STATUS, so a cache read by name gives the same 3.
            session.WriteRegisterByAddress_Cache("PMIC", 17, 3);
            Assert.Equal(3UL, session.ReadRegisterByAddress_Cache("PMIC", 17));
            Assert.Equal(3UL, session.ReadRegisterByName_Cache("STATUS"));
            session.WriteRegisterByAddress_Device("PMIC", 16, 0x40);
            Assert.Equal(0x40UL, session.ReadRegisterByAddress_Device("PMIC", 16));
            // No register in the map sits at address 18.
            Assert.Throws<Exception>(() => session.ReadRegisterByAddress_Cache("PMIC", 18));

            RegisterAddressInfo[] addresses = session.GetRegisterAddresses();
            // Both arrays follow the map's order: CTRL at 16, then STATUS at 17.
            Assert.Equal(new[] { "CTRL", "STATUS" }, addresses.Select(a => a.UniqueID));
            Assert.Equal(new[] { 16UL, 17UL }, addresses.Select(a => a.Address));
        }

        [Fact]
        public void Fields_WriteOnlyTheirBits()
        {
            // CTRL starts at its default 0x05. Writing 6 into bits 4 to 6 adds 0x60, which gives
            // 0x65 and leaves CTRL_EN's bit 0 at 1.
            session.WriteFieldByName_Cache("CTRL_MODE", 6);
            Assert.Equal(0x65UL, session.ReadRegisterByName_Cache("CTRL"));
            Assert.Equal(1UL, session.ReadFieldByName_Cache("CTRL_EN"));

            session.Start();
            // "Off" has the value 0 and clears only bit 0. The device ends at 0x64, with CTRL_MODE
            // still 6.
            session.WriteFieldByValueDefinition_Device("CTRL_EN", "Off");
            Assert.Equal(0x64UL, session.ReadRegisterByName_Device("CTRL"));
            Assert.Equal(6UL, session.ReadFieldByName_Device("CTRL_MODE"));

            FieldValueDefinitionInfo definitions = session.GetFieldDefinitionDetails("CTRL_EN");
            Assert.Equal(new[] { "Off", "On" }, definitions.DisplayValues);
            Assert.Equal(new[] { 0UL, 1UL }, definitions.Values);
            // Size is the number of value definitions, here "Off" and "On".
            Assert.Equal(2, definitions.Size);

            // A field as wide as the register takes every bit
            session.WriteFieldByName_Cache("STATUS_ALL", ulong.MaxValue);
            Assert.Equal(ulong.MaxValue, session.ReadFieldByName_Cache("STATUS_ALL"));

            // A 3-bit field holds 0 to 7, so 8 is refused. "Half" is not one of CTRL_EN's
            // definitions.
            Assert.Throws<Exception>(() => session.WriteFieldByName_Cache("CTRL_MODE", 8));
            Assert.Throws<Exception>(() => session.WriteFieldByValueDefinition_Cache("CTRL_EN", "Half"));
        }

        [Fact]
        public void ManyAtOnce()
        {
            session.Start();
            // Names and values are parallel arrays.
            session.WriteMultipleRegistersByName_Device(new[] { "CTRL", "STATUS" }, new ulong[] { 1, 2 });
            Assert.Equal(new ulong[] { 1, 2 }, session.ReadMultipleRegistersByName_Device(new[] { "CTRL", "STATUS" }));

            // Blocks and addresses pair up by index, so these are ("PMIC", 16) and ("PMIC", 17).
            session.WriteMultipleRegistersByAddress_Cache(new[] { "PMIC", "PMIC" }, new ulong[] { 16, 17 }, new ulong[] { 3, 4 });
            Assert.Equal(new ulong[] { 3, 4 }, session.ReadMultipleRegistersByAddress_Cache(new[] { "PMIC", "PMIC" }, new ulong[] { 16, 17 }));

            session.WriteMultipleFieldsByName_Cache(new[] { "CTRL_EN", "CTRL_MODE" }, new ulong[] { 0, 7 });
            Assert.Equal(new ulong[] { 0, 7 }, session.ReadMultipleFieldsByName_Cache(new[] { "CTRL_EN", "CTRL_MODE" }));

            // Arrays of different lengths throw.
            Assert.Throws<Exception>(() => session.WriteMultipleRegistersByName_Cache(new[] { "CTRL" }, new ulong[] { 1, 2 }));
        }

        [Fact]
        public void Pins()
        {
            session.Start();
            // RESET is mapped to Digital1 channel 3. ENABLE is in the map's DIO list but has no
            // DIO mapping.
            session.WritePinState("RESET", PinState.High);
            Assert.Equal(PinState.High, session.ReadPinState("RESET"));
            Exception e = Assert.Throws<Exception>(() => session.ReadPinState("ENABLE"));
            Assert.Contains("not mapped", e.Message);

            // Once the session has stopped, pin access throws.
            session.Stop();
            Assert.Throws<Exception>(() => session.ReadPinState("RESET"));
        }

        [Fact]
        public void GetLogs_HoldsTheFailures()
        {
            Assert.Throws<Exception>(() => session.WriteRegisterByName_Cache("NO_SUCH_REGISTER", 1));

            // Column 0 of each row holds the log type and column 2 its text. The failed write
            // leaves an Error row that names the register.
            string[,] logs = session.GetLogs();
            Assert.Contains(Enumerable.Range(0, logs.GetLength(0)), row => logs[row, 0] == "Error" && logs[row, 2].Contains("NO_SUCH_REGISTER"));
        }
    }
}
