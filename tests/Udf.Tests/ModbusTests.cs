/*
 * Checks the Modbus support code in several areas: tag processors that read and write blocks or
 * scattered registers through handler delegates, and conversions between register names, numbers
 * and addresses. It also covers packing numbers, dates and ASCII into 16-bit words, building and
 * checking read PDUs, and parsing read-device-identification responses. Register names use a class
 * digit and a 1-based number, so "400011" is holding register address 10. A fake device over a
 * simulated IM400 map lets the processors do real reads and writes; the other tests call static
 * helpers only.
 */
using System;
using System.Collections.Generic;
using MELSALIO.DataAcquisition.HostStandIn;
using MELSALIO.DataAcquisition.Udf.Plugins;
using Xunit;

namespace MELSALIO.DataAcquisition.Udf.Tests
{
    public class ModbusTests
    {
        /// <summary>
        /// Reads two registers from the given index as an unsigned 32-bit number, high word first.
        /// </summary>
        private static readonly GetValueFromBlockHandler GetCount = (registers, index) =>
            new ResultFromPluginDouble(ModbusUtilities.GetUInt32(((ResultToPluginRegisters)registers).Value, index));

        [Fact]
        public void ReferenceTagProcessorsReadAndWriteThroughTheirHandlersAndCountRecorderInputs()
        {
            var simulated = new SimulatedIM400();
            // Holding registers 10 to 13 start as 1, 2, 0 and 4.
            Hosts.Set(simulated, 10, 1, 2, 0, 4);
            var device = new FakeDevice(simulated);
            // Writes the value as the low word of a two-register pair with a zero high word; start
            // and end are both set false.
            SetValueToBlockHandler setCount = (out bool start, out bool end, object value, ModbusRegisterSegment segment, string user, string password) =>
            {
                start = end = false;
                return new RequestFromPluginModbusWrite(segment.RegisterClass, segment.RegisterAddress, new short[] { 0, (short)(double)value });
            };

            var block = new TagModbusBlockValue("count", "400011", 2, GetCount, setCount, true);
            // "400011" with length 2 covers addresses 10 and 11, so the handler reads 1 × 65536 +
            // 2 = 65538.
            Assert.Equal(65538, Assert.IsType<ResultFromPluginDouble>(block.ReadValue(device)).Value);
            // Writing 5 goes through setCount, leaving 0 at address 10 and 5 at address 11.
            Assert.Equal(CompletionStatus.Okay, block.WriteValue(device, 5, null, null).Status);
            Assert.Equal(5, simulated.Registers[11]);
            // The block claims its 2 inputs when the listed registers match its own run; the gap
            // before 400013 makes it claim none.
            Assert.Equal(2, block.GetNumberOfInputRegistersHandled(new[] { new ModbusRegisterId("400011"), new ModbusRegisterId("400012") }, 0));
            Assert.Equal(0, block.GetNumberOfInputRegistersHandled(new[] { new ModbusRegisterId("400011"), new ModbusRegisterId("400013") }, 0));
            // GetNumericFromBlock applies the same read handler to a raw block.
            Assert.Equal(9, block.GetNumericFromBlock(new short[] { 0, 9 }, 0));
            // Without handlers, reads and writes answer INVALID_TAG_REQUEST and no inputs are
            // claimed.
            var unhandled = new TagModbusBlockValue("count", ModbusPrimaryDataType.HoldingRegister, 10, 2, null, null, false);
            Assert.Equal(CompletionStatus.INVALID_TAG_REQUEST, unhandled.ReadValue(device).Status);
            Assert.Equal(CompletionStatus.INVALID_TAG_REQUEST, unhandled.WriteString(device, "5", null, null).Status);
            Assert.Equal(0, unhandled.GetNumberOfInputRegistersHandled(new[] { new ModbusRegisterId("400011") }, 0));

            // Reads 400012 (now 5) and 400014 (still 4) into one two-word block, giving 5 × 65536
            // + 4.
            var scattered = new TagScatteredReadValue("scattered", new[] { "400012", "400014" }, GetCount, true);
            Assert.Equal((5 << 16) + 4, Assert.IsType<ResultFromPluginDouble>(scattered.ReadValue(device)).Value);
            // Addresses 11 and 13 are the same two registers given as numbers; a list that doesn't
            // cover both is not claimed.
            Assert.Equal(2, scattered.GetNumberOfInputRegistersHandled(new[] { new ModbusRegisterId(11, ModbusPrimaryDataType.HoldingRegister), new ModbusRegisterId(13, ModbusPrimaryDataType.HoldingRegister) }, 0));
            Assert.Equal(0, scattered.GetNumberOfInputRegistersHandled(new[] { new ModbusRegisterId("400011") }, 0));
            Assert.Equal(CompletionStatus.INVALID_TAG_REQUEST, new TagScatteredReadValue("scattered", new ushort[] { 10 }, null, false).ReadValue(device).Status);
        }

        [Fact]
        public void ModbusHelpersPackAndReadRegisters()
        {
            var map = new ushort[12];
            // 218000 is stored as an IEEE float across two words, high word first.
            ModbusUtilities.Pack(map, 0, 218000f);
            Assert.Equal(new ushort[] { 0x4854, 0xE400 }, new[] { map[0], map[1] });
            Assert.Equal(218000f, ModbusUtilities.GetFloat(map, 0));
            // A long takes four words and reads back with its sign.
            ModbusUtilities.Pack(map, 0, -2L);
            Assert.Equal(-2L, ModbusUtilities.GetInt64(map, 0));
            var date = new DateTime(2026, 12, 9, 8, 21, 12, 500);
            // PackDateTime4 answers the count of words it wrote at index 4; the three-word reading
            // of the same words loses the 500 ms.
            Assert.Equal(4, ModbusUtilities.PackDateTime4(map, 4, date));
            Assert.Equal(date, ModbusUtilities.GetDateTime4(map, 4));
            Assert.Equal(date.AddMilliseconds(-500), ModbusUtilities.GetDateTime3(map, 4));
            // "400009" is address 8, so the five characters fill map[8] to map[10], two per word.
            ModbusUtilities.PutAscii(map, "400009", 3, "IM400");
            Assert.Equal("IM400", ModbusUtilities.GetAscii(new[] { map[8], map[9], map[10] }));

            // Names are 1-based: address 9 is "400010", and "300005" is input register address 4.
            Assert.Equal("400010", ModbusUtilities.GetModbusRegisterName(9, ModbusPrimaryDataType.HoldingRegister));
            Assert.Equal(ModbusPrimaryDataType.InputRegister, ModbusUtilities.GetModbusRegisterType("300005"));
            Assert.Equal(4, ModbusUtilities.GetModbusRegisterAddress("300005"));
            var register = new ModbusRegisterId("300005");
            Assert.Equal(new object[] { (ushort)4, ModbusPrimaryDataType.InputRegister, "300005" }, new object[] { register.Address, register.RegisterClass, register.Name });
            // A segment of 3 from 400010 spans holding addresses 9 to 11; address 12 and any input
            // register fall outside it.
            var segment = new ModbusRegisterSegment("400010", 3);
            Assert.True(segment.Includes(new ModbusRegisterId(11, ModbusPrimaryDataType.HoldingRegister)));
            Assert.False(segment.Includes(new ModbusRegisterId("400013")));
            Assert.False(segment.Includes(new ModbusRegisterId("300011")));
            Assert.Equal("400010-400012", segment.ToString());

            // A read response is the function code, a byte count of 4, then each word high byte
            // first; parsing it back gives the same words.
            var response = ModbusUtilities.PackBlockReadResponsePdu(CompletionStatus.Okay, 3, new ushort[] { 1, 0x1234 });
            Assert.Equal(new byte[] { 3, 4, 0, 1, 0x12, 0x34 }, response);
            Assert.Equal(new short[] { 1, 0x1234 }, ModbusUtilities.GetRegistersFromReadBlockResultPdu(response));
            var request = new byte[] { 3, 0, 10, 0, 2 };
            // Parsed from the request bytes: function 3, start address 0x000A = 10, quantity 2.
            Assert.Equal(new[] { 3, 10, 2 }, new[] { ModbusUtilities.GetFunctionCodeFromPdu(request), ModbusUtilities.GetStartAddressFromReadBlockPdu(request), ModbusUtilities.GetNumberOfRegistersFromReadBlockPdu(request) });
            // On an error status, the response takes the exception form: the function code with
            // its high bit set (0x83), then code 2 for illegal data address.
            Assert.Equal(new byte[] { 0x83, 2 }, ModbusUtilities.PackBlockReadResponsePdu(CompletionStatus.ModbusExceptionIllegalDataAddress, 3, null));
            Assert.Equal(CompletionStatus.Okay, ModbusUtilities.GetVerbatimResponseStatus(new ResultToPluginBytes(CompletionStatus.Okay, response), request));

            var status = CompletionStatus.Okay;
            // After function 43, MEI type 14 and the header bytes come 2 objects: id 0 with length
            // 2 ("SE") and id 1 with length 1 ("I").
            var objects = ModbusUtilities.ProcessFC4314Response(new byte[] { 43, 14, 1, 0x81, 0, 0, 2, 0, 2, 83, 69, 1, 1, 73 }, ref status);
            Assert.Equal(CompletionStatus.Okay, status);
            // The text form labels each object by its standard name; the compact form joins the
            // bare values with commas.
            Assert.Equal("VendorName: SE, ProductCode: I", ModbusUtilities.WriteFC4314Response(objects, false));
            Assert.Equal("SE,I", ModbusUtilities.WriteFC4314Response(objects, true));
            Assert.Equal("{\"VendorName\":\"SE\",\"Custom200\":\"a\\\"\\u003c\"}", ModbusUtilities.WriteFC4314ResponseAsJson(new Dictionary<byte, object> { { 0, "SE" }, { 200, "a\"<" } }));

            IModbusRegisterList list = new ModbusList(new ushort[6]);
            list.SetRegisters(1, new ushort[] { 1, 2, 3 });
            // MoveRegisters takes a start, a count and a shift, so registers 1 to 3 move 2 places
            // up. Index 5 ends up 3, so an overlapping source is copied as if from a snapshot, not
            // word by word forward.
            list.MoveRegisters(1, 3, 2);
            Assert.Equal(new ushort[] { 0, 1, 2, 1, 2, 3 }, list.GetRegisters(0, 6));
            // Shifting 3 registers from index 3 up by one runs past the end, and the one that
            // would land at index 6 is dropped, giving 0,1,2,1,1,2. Then 4 registers from index 1
            // move down one, giving 1,2,1,1,1,2.
            list.MoveRegisters(3, 3, 1);
            list.MoveRegisters(1, 4, -1);
            Assert.Equal(new ushort[] { 1, 2, 1, 1, 1, 2 }, list.GetRegisters(0, 6));
            list.SetRegister(0, 9);
            Assert.Equal(9, list.GetRegister(0));
        }

        [Fact]
        public void ValueDecodingAndPackingRules()
        {
            var map = new ushort[4];
            // The 64-bit value round-trips through this four-word encoding with its sign intact.
            ModbusUtilities.PutS64M10k2187(map, 0, -123456789012);
            Assert.Equal(-123456789012, ModbusUtilities.GetS64M10k2187(map, 0));
            ModbusUtilities.PackAsInt32(map, 0, 0xDEADBEEF);
            Assert.Equal(0xDEADBEEF, ModbusUtilities.GetUInt32(map, 0));
            // Words given as signed shorts are read as unsigned, so −1 is 0xFFFF, and two words
            // combine high word first.
            Assert.Equal(0xFFFFu, ModbusUtilities.GetUInt16(new short[] { -1 }, 0));
            Assert.Equal(0xDEADBEEFu, ModbusUtilities.GetUInt32(new short[] { unchecked((short)0xDEAD), unchecked((short)0xBEEF) }, 0));
            // Invalid packed dates decode to DateTime.MinValue rather than throwing.
            Assert.Equal(DateTime.MinValue, ModbusUtilities.GetDateTime4(new short[] { 0x0D01, 0x7A00, 0, 0 }, 0));
            Assert.Equal(DateTime.MinValue, ModbusUtilities.GetDateTime3(new ushort[] { 0x021E, 0x7A00, 0 }, 0));
            // 2026 is not a leap year, so 29 February fails.
            Assert.False(ModbusUtilities.AreDateTimeComponentsValid(2026, 2, 29, 0, 0, 0, 0));

            // With true, the first character goes to the high byte, and an odd length is padded
            // with a zero byte.
            Assert.Equal(new short[] { 0x4142, 0x4300 }, ModbusUtilities.PackAscii("ABC", true));
            // With false, the low byte comes first, so 0x4241 reads as "AB" and 0x0043 as "C".
            Assert.Equal("ABC", ModbusUtilities.GetAscii(new short[] { 0x4241, 0x0043 }, false));
            var truncated = new short[3];
            // Only what fits from index 1 to the end of the three-word array is written: "ABCD",
            // with element 0 left alone.
            ModbusUtilities.PackAscii(truncated, 1, 5, "ABCDEF", true);
            Assert.Equal(new short[] { 0, 0x4142, 0x4344 }, truncated);
            // Asking for 2 registers from a 1-register array answers ErrorSystemInternal; in the
            // next line a zero word ends the text after "AB".
            Assert.Equal(CompletionStatus.ErrorSystemInternal, ModbusUtilities.GetAsciiValue(new ushort[] { 1 }, 0, 2).Status);
            Assert.Equal("AB", ModbusUtilities.GetAsciiValue(new ushort[] { 0x4142, 0 }).Value);
            Assert.True(ModbusUtilities.IsResultOkay(new ResultToPluginRegisters(CompletionStatus.Okay, new short[2]), 2));
            // An Okay result carrying fewer registers than expected is not okay.
            Assert.False(ModbusUtilities.IsResultOkay(new ResultToPluginRegisters(CompletionStatus.Okay, new short[1]), 2));
            // ErrorInvalidRequestArguments is turned into ErrorSystemInternal.
            Assert.Equal(CompletionStatus.ErrorSystemInternal, ModbusUtilities.GetOperationStatus(new ResultToPluginJustStatus(CompletionStatus.ErrorInvalidRequestArguments)));
            // Exception code 9 has no status of its own and maps to ModbusExceptionUnknown.
            Assert.Equal(CompletionStatus.ModbusExceptionUnknown, ModbusUtilities.GetModbusExceptionCode((byte)9));
            // A block of 2 from index 1 runs past a 2-register list and throws.
            Assert.Throws<ArgumentException>(() => ModbusUtilities.GetBlock(new ModbusList(new ushort[2]), 1, 2));
        }

        [Fact]
        public void InvalidRegisterNames()
        {
            // Rejected names are null, too short, seven digits, class digit 5, number 0, number
            // 65537, and one containing a non-digit.
            foreach (var name in new[] { null, "4", "4000001", "500001", "400000", "465537", "4x0001" })
            {
                Assert.Equal(ModbusPrimaryDataType.Invalid, ModbusUtilities.GetModbusRegisterType(name));
            }
            // 465536 is the highest valid holding register name.
            Assert.Equal(ModbusPrimaryDataType.HoldingRegister, ModbusUtilities.GetModbusRegisterType("465536"));
            Assert.Throws<ArgumentException>(() => ModbusUtilities.GetModbusRegisterNumber("500001"));
            Assert.Throws<ArgumentException>(() => ModbusUtilities.GetModbusRegisterName(0, ModbusPrimaryDataType.Invalid));
            // Void has no name and gives an empty string, while Invalid throws.
            Assert.Equal(string.Empty, ModbusUtilities.GetModbusRegisterName(0, ModbusPrimaryDataType.Void));
            Assert.Equal(ModbusPrimaryDataType.Invalid, new ModbusRegisterSegment("500001", 1).RegisterClass);
            // A segment that runs past register 65536 is marked Invalid, as is one with a bad
            // class digit.
            Assert.Equal(ModbusPrimaryDataType.Invalid, new ModbusRegisterSegment("400001", 65537).RegisterClass);
            Assert.Equal(ModbusPrimaryDataType.Invalid, new ModbusRegisterId("x").RegisterClass);
        }

        /// <summary>
        /// The cases are, in order: the response ends before the object count; count 1 with no
        /// object bytes; MEI type 13 instead of 14; object length 9 with one byte; an object id
        /// without a length; count 0 with objects following; and a second object repeating id 0.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 43, 14, 1, 0x81, 0, 0 }, CompletionStatus.ModbusResponseUnexpectedLength)]
        [InlineData(new byte[] { 43, 14, 1, 0x81, 0, 0, 1 }, CompletionStatus.ModbusResponseUnexpectedLength)]
        [InlineData(new byte[] { 43, 13, 1, 0x81, 0, 0, 1, 0, 1, 65 }, CompletionStatus.ModbusResponseFunctionMismatch)]
        [InlineData(new byte[] { 43, 14, 1, 0x81, 0, 0, 1, 0, 9, 65 }, CompletionStatus.ModbusResponseInvalid)]
        [InlineData(new byte[] { 43, 14, 1, 0x81, 0, 0, 1, 0 }, CompletionStatus.ModbusResponseInvalid)]
        [InlineData(new byte[] { 43, 14, 1, 0x81, 0, 0, 0, 0, 1, 65, 1, 1, 66 }, CompletionStatus.ModbusResponseInvalid)]
        [InlineData(new byte[] { 43, 14, 1, 0x81, 0, 0, 2, 0, 1, 65, 0, 1, 66 }, CompletionStatus.ModbusResponseInvalid)]
        public void ShortOrMalformedIdentificationResponses(byte[] pdu, CompletionStatus expected)
        {
            // Status starts Okay, so any other value comes from the parser.
            var status = CompletionStatus.Okay;
            ModbusUtilities.ProcessFC4314Response(pdu, ref status);
            Assert.Equal(expected, status);
        }

        [Fact]
        public void VerbatimResponseValidation()
        {
            // A read of 2 registers from address 10, so a normal response carries 4 data bytes.
            var request = new byte[] { 3, 0, 10, 0, 2 };
            Func<CompletionStatus, byte[], CompletionStatus> validate = (status, response) =>
                ModbusUtilities.GetVerbatimResponseStatus(new ResultToPluginBytes(status, response), request);
            // A two-byte exception response yields its exception status, and a third byte makes it
            // invalid.
            Assert.Equal(CompletionStatus.ModbusExceptionIllegalDataAddress, validate(CompletionStatus.Okay, new byte[] { 0x83, 2 }));
            Assert.Equal(CompletionStatus.ModbusResponseInvalid, validate(CompletionStatus.Okay, new byte[] { 0x83, 2, 0 }));
            // A byte count of 2 disagrees with the 4 bytes the request needs.
            Assert.Equal(CompletionStatus.ModbusResponseUnexpectedLength, validate(CompletionStatus.Okay, new byte[] { 3, 2, 0, 1 }));
            // A byte count of 5 disagrees with the 4 data bytes that follow it.
            Assert.Equal(CompletionStatus.ModbusResponseInvalid, validate(CompletionStatus.Okay, new byte[] { 3, 5, 0, 1, 0, 2 }));
            Assert.Equal(CompletionStatus.ModbusResponseInvalid, validate(CompletionStatus.Okay, new byte[] { 3 }));
            // For function 16, the response echoes the write's start address and quantity; here
            // the echo is passed first and the full write request second.
            Assert.Equal(CompletionStatus.Okay, ModbusUtilities.GetVerbatimResponseStatus(new ResultToPluginBytes(CompletionStatus.Okay, new byte[] { 16, 0, 10, 0, 2 }), new byte[] { 16, 0, 10, 0, 2, 4, 0, 1, 0, 2 }));
            // A transport status such as a timeout passes through, but
            // ErrorInvalidRequestArguments becomes ErrorSystemInternal.
            Assert.Equal(CompletionStatus.CommStatusResponseTimeout, validate(CompletionStatus.CommStatusResponseTimeout, null));
            Assert.Equal(CompletionStatus.ErrorSystemInternal, validate(CompletionStatus.ErrorInvalidRequestArguments, null));
            // A request too short to hold its quantity answers ErrorSystemInternal, even with a
            // well-formed response.
            Assert.Equal(CompletionStatus.ErrorSystemInternal, ModbusUtilities.GetVerbatimResponseStatus(new ResultToPluginBytes(CompletionStatus.Okay, new byte[] { 3, 4, 0, 1, 0, 2 }), new byte[] { 3, 0, 10 }));
        }
    }
}
