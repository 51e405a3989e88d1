#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Miscellaneous utilities for common processing of Modbus register.
    /// </summary>
    public static class ModbusUtilities
    {
        #region core data types

        /// <summary>
        /// Get a 32 bit floating point value from a block of integers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding floating point value.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
        public static float GetFloat(ushort[] block, int index)
        {
            // The array is wrapped, not copied.
            return GetFloat(new ModbusList(block), index);
        }

        /// <summary>
        /// Get a 32 bit floating point value from a block of integers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding floating point value.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
        public static float GetFloat(short[] block, int index)
        {
            // The union reinterprets the 32 bits without numeric conversion: registers 0x3F80,
            // 0x0000 give 1.0f.
            UIntFloat uif = new UIntFloat();

            // Sign extension of short elements is masked off inside GetUInt32, so negative
            // registers do not corrupt the upper word.
            uint asUint = GetUInt32(block, index);
            uif.IntValue = asUint;

            return uif.FloatValue;
        }

        /// <summary>
        /// Get a 32 bit floating point value from a block of integers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding floating point value.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
        public static float GetFloat(IModbusRegisterList block, int index)
        {
            UIntFloat uif = new UIntFloat();

            // Same bit layout as the short[] overload: block[index] supplies the upper 16 bits of
            // the IEEE 754 pattern.
            uint asUint = GetUInt32(block, index);
            uif.IntValue = asUint;

            return uif.FloatValue;
        }

        /// <summary>
        /// Converts a 32 bit floating point number to an unsigned 32 bit integer without changing bit patterns.
        /// </summary>
        /// <param name="value">The floating point value to be converted</param>
        /// <returns>The result of the conversion.</returns>
        public static uint ToUInt32Bytes(float value)
        {
            // Inverse of GetFloat: 1.0f becomes 0x3F800000, which Pack then splits into 0x3F80,
            // 0x0000.
            UIntFloat uif = new UIntFloat();
            uif.FloatValue = value;
            return uif.IntValue;
        }
        
        /// <summary>
        /// Get a 64 bit integer (long) value from a block of integers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding 64 bit integer value.</returns>
        public static long GetInt64(ushort[] block, int index)
        {
            // Wraps the array without copying.
            return GetInt64(new ModbusList(block), index);
        }

        /// <summary>
        /// Get a 64 bit integer (long) value from a block of integers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding 64 bit integer value.</returns>
        public static long GetInt64(IModbusRegisterList block, int index)
        {
            // sizeof(uint)/2 is 2, the number of registers in one 32-bit half. The four registers
            // are read most significant first: 0x0000, 0x0001, 0x0000, 0x0002 give
            // 0x0000000100000002.
            return (((long)GetUInt32(block, index)) << 32) | GetUInt32(block, index + sizeof(uint)/2);
        }

        /// <summary>
        /// Get an unsigned 32 bit integer value from a block of registers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding unsigned 32 bit integer value.</returns>
        public static uint GetUInt32(ushort[] block, int index)
        {
            return GetUInt32(new ModbusList(block), index);
        }

        /// <summary>
        /// Get an unsigned 32 bit integer value from a block of registers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding unsigned 32 bit integer value.</returns>
        public static uint GetUInt32(short[] block, int index)
        {
            // Elements are sign-extended to int before masking. The two masks keep exactly 16 bits
            // of each element, so block {-1, 0} gives 0xFFFF0000 with no stray sign bits. The
            // first register becomes the upper word.
            return (uint)(((block[index] & 0xff00) << 16) | ((block[index] & 0x00ff) << 16) | (block[index + 1] & 0xff00) | (block[index + 1] & 0x00ff));
        }

        /// <summary>
        /// Get an unsigned 32 bit integer value from a block of registers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register to be processed.</param>
        /// <returns>The corresponding unsigned 32 bit integer value.</returns>
        public static uint GetUInt32(IModbusRegisterList block, int index)
        {
            // The two masks together keep all 16 bits of each register. block[index] is the upper
            // word and block[index + 1] the lower, so registers 0x1234, 0x5678 give 0x12345678.
            return ((block[index] & 0xff00u) << 16) | ((block[index] & 0x00ffu) << 16) | (block[index + 1] & 0xff00u) | (block[index + 1] & 0x00ffu);
        }

        /// <summary>
        /// Get an unsigned 16 bit integer value from a block of registers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the register to be processed.</param>
        /// <returns>The corresponding unsigned 16 bit integer value.</returns>
        public static uint GetUInt16(short[] block, int index)
        {
            // Masking keeps only the 16 register bits, so a short of -1 yields 65535, not a
            // sign-extended value.
            return (uint)((block[index] & 0xff00) | (block[index] & 0x00ff));
        }

        /// <summary>
        /// Get an unsigned 16 bit integer value from a block of registers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the register to be processed.</param>
        /// <returns>The corresponding unsigned 16 bit integer value.</returns>
        public static uint GetUInt16(ushort[] block, int index)
        {
            return GetUInt16(new ModbusList(block), index);
        }

        /// <summary>
        /// Get an unsigned 16 bit integer value from a block of registers.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the register to be processed.</param>
        /// <returns>The corresponding unsigned 16 bit integer value.</returns>
        public static uint GetUInt16(IModbusRegisterList block, int index)
        {
            // The masks bound the result to 0..65535.
            return (block[index] & 0xff00u) | (block[index] & 0x00ffu);
        }

        /// <summary>
        /// Checks if the given integers are valid components of a DateTime value.
        /// </summary>
        /// <param name="year">Year component - between DateTime.MinValue.Year and DateTime.MaxValue.Year</param>
        /// <param name="month">Month component - between 1 and 12</param>
        /// <param name="day">Day component - between 1 and number of days in the month.</param>
        /// <param name="hour">Hour component - between 0 amd 23</param>
        /// <param name="minute">Minute component - between 0 and 59</param>
        /// <param name="second">Second component - between 0 and 59</param>
        /// <param name="millisecond">Millisecond component - between 0 and 999</param>
        /// <returns><b>true</b> if all the given components are valid. Otherwise returns <b>false</b>.</returns>
        public static bool AreDateTimeComponentsValid(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            // Year and month must be checked before DateTime.DaysInMonth, which throws
            // ArgumentOutOfRangeException for values outside its range.
            if (year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
            {
                return false;
            }

            if (month < 1 || month > 12)
            {
                return false;
            }

            // DaysInMonth covers leap years, so 29 February passes only in a leap year.
            if (day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                return false;
            }

            if (hour < 0 || hour > 23)
            {
                return false;
            }

            if (minute < 0 || minute > 59)
            {
                return false;
            }

            // A leap second of 60 is rejected, matching what the DateTime constructor accepts.
            if (second < 0 || second > 59)
            {
                return false;
            }

            if (millisecond < 0 || millisecond > 999)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extract timestamp from a block of registers where year and day are packed into one register each and
        /// hour, month, second and millisecond are packed into one register each.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register.</param>
        /// <returns>Timestamp.</returns>
        public static DateTime GetDateTime4(ushort[] block, int index)
        {
            // The cast through object reinterprets the same array as short[] without copying.
            // Register values of 0x8000 and above are then seen as negative.
            return GetDateTime4((short[])(object)block, index);
        }

        /// <summary>
        /// Extract timestamp from a block of registers where year and day are packed into one register each and
        /// hour, month, second and millisecond are packed into one register each after masking off high-order bytes
        /// and incrementing year by 1900.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register.</param>
        /// <returns>Timestamp.</returns>
        public static DateTime GetDateTime4(short[] block, int index)
        {
            // Register layout is [month | day], [year-1900 | hour], [minute | second],
            // [millisecond], upper byte first. Example: 0x0C1F, 0x7D17, 0x3B3B, 0x03E7 decode to
            // 31 December 2025 23:59:59.999.
            int month = block[index] >> 8;
            int day = block[index] & 0xff;

            // The upper byte stores the year as an offset from 1900.
            int year = (block[index + 1] >> 8) + 1900;
            int hour = block[index + 1] & 0xff;

            int minute = block[index + 2] >> 8;
            int second = block[index + 2] & 0xff;

            // The whole register is the millisecond; values above 999 fail validation.
            int millisecond = block[index + 3];

            // Invalid components produce DateTime.MinValue instead of an exception. Callers must
            // compare with MinValue to detect a bad timestamp.
            if (AreDateTimeComponentsValid(year, month, day, hour, minute, second, millisecond) == false)
            {
                return DateTime.MinValue;
            }

            // The constructor is still guarded, and any rejection it raises maps to the same
            // MinValue result.
            try
            {
                return new DateTime(year, month, day, hour, minute, second, millisecond);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Extract timestamp from a block of registers where year and day are packed into one register each and
        /// hour, month and second are packed into one register each.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register.</param>
        /// <returns>Timestamp.</returns>
        public static DateTime GetDateTime3(ushort[] block, int index)
        {
            // Same reinterpreting cast as GetDateTime4(ushort[], int).
            return GetDateTime3((short[])(object)block, index);
        }

        /// <summary>
        /// Extract timestamp from a block of registers where year and day are packed into one register each and
        /// hour, month and second are packed into one register each after masking off high-order bytes
        /// and incrementing year by 1900.
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index of the first register.</param>
        /// <returns>Timestamp.</returns>
        public static DateTime GetDateTime3(short[] block, int index)
        {
            // Same first three registers as GetDateTime4; milliseconds are fixed at 0.
            int month = block[index] >> 8;
            int day = block[index] & 0xff;

            int year = (block[index + 1] >> 8) + 1900;
            int hour = block[index + 1] & 0xff;

            int minute = block[index + 2] >> 8;
            int second = block[index + 2] & 0xff;

            if (AreDateTimeComponentsValid(year, month, day, hour, minute, second, 0) == false)
            {
                return DateTime.MinValue;
            }

            try
            {
                return new DateTime(year, month, day, hour, minute, second, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Extract timestamp from a block of registers where year and day are packed into one register each and
        /// hour, month, second and millisecond are packed into one register each.
        /// </summary>
        /// <param name="map">A block of registers.</param>
        /// <param name="index">Index of the first register.</param>
        /// <returns>Timestamp.</returns>
        public static DateTime GetDateTime4(IModbusRegisterList map, int index)
        {
            // Same register layout and validation as the array overloads.
            int month = map[index] >> 8;
            int day = map[index] & 0xff;

            int year = (map[index + 1] >> 8) + 1900;
            int hour = map[index + 1] & 0xff;

            int minute = map[index + 2] >> 8;
            int second = map[index + 2] & 0xff;

            int millisecond = map[index + 3];

            if (AreDateTimeComponentsValid(year, month, day, hour, minute, second, millisecond) == false)
            {
                return DateTime.MinValue;
            }

            try
            {
                return new DateTime(year, month, day, hour, minute, second, millisecond);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Extract timestamp from a block of registers where year and day are packed into one register each and
        /// hour, month and second are packed into one register each.
        /// </summary>
        /// <param name="map">A block of registers.</param>
        /// <param name="index">Index of the first register.</param>
        /// <returns>Timestamp.</returns>
        public static DateTime GetDateTime3(IModbusRegisterList map, int index)
        {
            // Same three-register layout as GetDateTime3(short[], int); milliseconds are 0.
            int month = map[index] >> 8;
            int day = map[index] & 0xff;

            int year = (map[index + 1] >> 8) + 1900;
            int hour = map[index + 1] & 0xff;

            int minute = map[index + 2] >> 8;
            int second = map[index + 2] & 0xff;

            if (AreDateTimeComponentsValid(year, month, day, hour, minute, second, 0) == false)
            {
                return DateTime.MinValue;
            }

            try
            {
                return new DateTime(year, month, day, hour, minute, second, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Pack the given timestamp into four registers starting at the given index in the given block.
        /// Packed registers will contain timestamp information as follows:
        /// Register 0: month, day
        /// Register 1: year, hour
        /// Register 2: minute, second
        /// Register 3: millisecond
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index where packed version of the <em>timestamp</em> is to be placed.</param>
        /// <param name="timestamp">The timestamp to be packed.</param>
        /// <returns>Number of registers used to pack the timestamp.</returns>
        public static int PackDateTime4(ushort[] block, int index, DateTime timestamp)
        {
            // Writes into the caller's array through the wrapping list.
            return PackDateTime4(new ModbusList(block), index, timestamp);
        }

        /// <summary>
        /// Pack the given timestamp into four registers starting at the given index in the given block.
        /// Packed registers will contain timestamp information as follows:
        /// Register 0: month, day
        /// Register 1: year, hour
        /// Register 2: minute, second
        /// Register 3: millisecond
        /// </summary>
        /// <param name="map">A block of registers.</param>
        /// <param name="index">Index where packed version of the <em>dateTime</em> is to be placed.</param>
        /// <param name="dateTime">The timestamp to be packed.</param>
        /// <returns>Number of registers used to pack the timestamp.</returns>
        public static int PackDateTime4(IModbusRegisterList map, int index, DateTime dateTime)
        {
            // Inverse of GetDateTime4. Only years 1900 to 2155 fit the upper byte of the second
            // register; other years do not read back unchanged. 31 December 2025 23:59:59.999
            // packs to 0x0C1F, 0x7D17, 0x3B3B, 0x03E7.
            map[index] = (ushort)((dateTime.Month << 8) + dateTime.Day);
            map[index + 1] = (ushort)(((dateTime.Year - 1900) << 8) + dateTime.Hour);
            map[index + 2] = (ushort)((dateTime.Minute << 8) + dateTime.Second);
            // Milliseconds are 0..999 and always fit.
            map[index + 3] = (ushort)dateTime.Millisecond;

            // Returned so callers can advance their index past the packed value.
            return 4;
        }

        /// <summary>
        /// Pack the given timestamp into three registers starting at the given index in the given block.
        /// Packed registers will contain timestamp information as follows:
        /// Register 0: month, day
        /// Register 1: year, hour
        /// Register 2: minute, second
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index where packed version of the <em>timestamp</em> is to be placed.</param>
        /// <param name="timestamp">The timestamp to be packed.</param>
        /// <returns>Number of registers used to pack the timestamp.</returns>
        public static int PackDateTime3(ushort[] block, int index, DateTime timestamp)
        {
            return PackDateTime3(new ModbusList(block), index, timestamp);
        }

        /// <summary>
        /// Pack the given timestamp into three registers starting at the given index in the given block.
        /// Packed registers will contain timestamp information as follows:
        /// Register 0: month, day
        /// Register 1: year, hour
        /// Register 2: minute, second
        /// </summary>
        /// <param name="map">A block of registers.</param>
        /// <param name="index">Index where packed version of the <em>timestamp</em> is to be placed.</param>
        /// <param name="dateTime">The timestamp to be packed.</param>
        /// <returns>Number of registers used to pack the timestamp.</returns>
        public static int PackDateTime3(IModbusRegisterList map, int index, DateTime dateTime)
        {
            // Inverse of GetDateTime3, with the same year range as PackDateTime4. Milliseconds are
            // dropped.
            map[index] = (ushort)((dateTime.Month << 8) + dateTime.Day);
            map[index + 1] = (ushort)(((dateTime.Year - 1900) << 8) + dateTime.Hour);
            map[index + 2] = (ushort)((dateTime.Minute << 8) + dateTime.Second);

            return 3;
        }

        /// <summary>
        /// Converts a subset of a block of holding registers in to a value according to the following algorithm:<br/>
        /// y=x1 + 10000 * x2 + 100000000 * x3 + 1000000000000 * x4<br/>
        /// where reg is an array of four bytes a-d then<br/>
        /// x1 = (a[n]<br/>
        /// x2 = (b[n+1]<br/>
        /// x3 = (c[n+2]<br/>
        /// x4 = (d[n+3]<br/>
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index in <em>block</em> where the algorithm must start.</param>
        /// <returns>Unpacked value.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "k")]
        public static double GetS64M10k2187(ushort[] block, int index)
        {
            // The long result is converted to double, so magnitudes above 2^53 may lose precision.
            return GetS64M10k2187(new ModbusList(block), index);
        }

        /// <summary>
        /// Converts a subset of a block of holding registers in to a value according to the following algorithm:<br/>
        /// y=x1 + 10000 * x2 + 100000000 * x3 + 1000000000000 * x4<br/>
        /// where reg is an array of four bytes a-d then<br/>
        /// x1 = (a[n]<br/>
        /// x2 = (b[n+1]<br/>
        /// x3 = (c[n+2]<br/>
        /// x4 = (d[n+3]<br/>
        /// </summary>
        /// <param name="map">A block of registers.</param>
        /// <param name="index">Index in <em>block</em> where the algorithm must start.</param>
        /// <returns>Unpacked value.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "k")]
        public static long GetS64M10k2187(IModbusRegisterList map, int index)
        {
            // Each register is read as a signed 16-bit group and weighted by 1, 10^4, 10^8 and
            // 10^12. Registers 1234, 5678, 0, 0 give 56781234, and 0xFFFF in the first register
            // counts as -1. The second product uses int arithmetic and stays in range because a
            // group is at most 32768 in magnitude.
            return ((short)(ushort)GetUInt16(map, index)) + 10000 * ((short)(ushort)GetUInt16(map, index + 1)) + 100000000L * ((short)(ushort)GetUInt16(map, index + 2)) + 1000000000000 * ((short)(ushort)GetUInt16(map, index + 3));
        }

        /// <summary>
        /// Packs a given 64 bit integer value into four holding registers according to the following algorithm:<br/>
        /// x1 = value mod 10 000<br/>
        /// x2 = (value - x1) / 10 000 mod 10 000<br/>
        /// x3 = (value - x1 - x2) / 100 000 000 mod 10 000<br/>
        /// x4 = (value - x1 - x2 - x3) / 1 000 000 000 000 mod 10 000
        /// </summary>
        /// <param name="block">A block of registers.</param>
        /// <param name="index">Index in <em>block</em> where the algorithm must start.</param>
        /// <param name="value">The value to be packed.</param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "k")]
        public static void PutS64M10k2187(ushort[] block, int index, long value)
        {
            // Writes into the caller's array through the wrapping list.
            PutS64M10k2187(new ModbusList(block), index, value);
        }

        /// <summary>
        /// Packs a given 64 bit integer value into four holding registers according to the following algorithm:<br/>
        /// x1 = value mod 10 000<br/>
        /// x2 = (value - x1) / 10 000 mod 10 000<br/>
        /// x3 = (value - x1 - x2) / 100 000 000 mod 10 000<br/>
        /// x4 = (value - x1 - x2 - x3) / 1 000 000 000 000 mod 10 000
        /// </summary>
        /// <param name="map">A block of registers.</param>
        /// <param name="index">Index in <em>block</em> where the algorithm must start.</param>
        /// <param name="value">The value to be packed.</param>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "k")]
        public static void PutS64M10k2187(IModbusRegisterList map, int index, long value)
        {
            // Integer division truncates toward zero, so a negative value yields groups that are
            // all zero or negative. Example: -12345 packs to -2345 (0xF6D7), -1 (0xFFFF), 0, 0,
            // which GetS64M10k2187 reads back as -12345.
            long remainder = value;
            for (int i = 0; i < 3; i++)
            {
                long lastRemainder = remainder;
                remainder = lastRemainder / 10000;
                // unchecked keeps the low 16 bits of the group's two's complement; each of these
                // three groups lies within -9999..9999.
                map[index + i] = unchecked((ushort)(short)(lastRemainder - (remainder * 10000)));
            }

            // The top group is what remains after three divisions and is not reduced modulo 10000.
            // It round-trips only while it lies within -32768..32767.
            map[index + 3] = unchecked((ushort)(short)remainder);
        }
        #endregion

        /// <summary>
        /// Interpret the completion status of an operation as plugin or common status
        /// when the connection is bypassed.
        /// </summary>
        /// <param name="result">The operation result.</param>
        /// <returns>Completion status of the operation.</returns>
        public static CompletionStatus GetOperationStatus(ResultToPlugin result)
        {
            // Result returned for a null result.
            CompletionStatus status = CompletionStatus.ErrorSystemInternal;

            if (result != null)
            {
                // An argument error from the lower layer is reported as an internal error; every
                // other status passes through unchanged.
                if (result.Status == CompletionStatus.ErrorInvalidRequestArguments)
                {
                    status = CompletionStatus.ErrorSystemInternal;
                }
                else
                {
                    status = result.Status;
                }
            }

            return status;
        }

        /// <summary>
        /// Interpret the contents of register result for data access plugin operations.
        /// </summary>
        /// <param name="result">The operation result.</param>
        /// <param name="numberOfRegisters">Expected number of registers in the returned block.</param>
        /// <returns>True if the result can be presented to the caller.</returns>
        public static bool IsResultOkay(ResultToPluginRegisters result, int numberOfRegisters)
        {
            // A result with Okay status but a different register count is still rejected.
            return result != null &&
                result.Value != null &&
                result.Value.Length == numberOfRegisters &&
                result.Status == CompletionStatus.Okay;
        }

        /// <summary>
        /// Construct the register logical name from specified Modbus register class and number.
        /// </summary>
        /// <param name="registerAddress">Register address in range [0, 65535].</param>
        /// <param name="registerClass">Register class.</param>
        /// <returns>Register name.</returns>
        public static string GetModbusRegisterName(ushort registerAddress, ModbusPrimaryDataType registerClass)
        {
            char code;
            switch (registerClass)
            {
                case ModbusPrimaryDataType.Coil:
                    code = '0';
                    break;
                case ModbusPrimaryDataType.DiscreteInput:
                    code = '1';
                    break;
                case ModbusPrimaryDataType.InputRegister:
                    code = '3';
                    break;
                case ModbusPrimaryDataType.HoldingRegister:
                    code = '4';
                    break;
                case ModbusPrimaryDataType.Void:
                case ModbusPrimaryDataType.Unspecified:
                    // No name exists for these classes. Invalid and values outside the enumeration
                    // throw.
                    return string.Empty;
                default:
                    throw new ArgumentException("Invalid Modbus register class", "registerClass");
            }

            // The class digit is followed by the one-based register number, padded to five digits.
            // Holding address 0 gives "400001", coil address 9 gives "000010", and holding address
            // 65535 gives "465536".
            return string.Format(CultureInfo.InvariantCulture, "{0}{1,5:00000}", code, registerAddress + 1);
        }
        
        /// <summary>
        /// Pack the given 32 bit unsigned integer value into one register making sure that any
        /// data in the upper sixteen bits is discarded.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void PackAsInt16(ushort[] map, int index, uint value)
        {
            // Writes into the caller's array through the wrapping list.
            PackAsInt16(new ModbusList(map), index, value);
        }

        /// <summary>
        /// Pack the given 32 bit unsigned integer value into one register making sure that any
        /// data in the upper sixteen bits is discarded.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void PackAsInt16(IModbusRegisterList map, int index, uint value)
        {
            // The two masked writes together store value & 0xFFFF, so 0x12345678 becomes 0x5678.
            // The second statement ORs into the register the first one set.
            map[index] = (ushort)(value & 0xff00);
            map[index] |= (ushort)(value & 0x00ff);
        }

        /// <summary>
        /// Pack the given 32 bit unsigned integer value into two registers.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void PackAsInt32(ushort[] map, int index, uint value)
        {
            PackAsInt32(new ModbusList(map), index, value);
        }

        /// <summary>
        /// Pack the given 32 bit unsigned integer value into two registers.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void PackAsInt32(IModbusRegisterList map, int index, uint value)
        {
            // Upper word goes into the first register and the lower word into the second, the
            // layout GetUInt32 reads: 0x12345678 becomes 0x1234, 0x5678.
            map[index] = (ushort)((value & 0xff000000) >> 16);
            map[index] |= (ushort)((value & 0x00ff0000) >> 16);
            map[index + 1] = (ushort)(value & 0xff00);
            map[index + 1] |= (ushort)(value & 0x00ff);
        }

        /// <summary>
        /// Pack the given 32 bit floating point value into two registers.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void Pack(ushort[] map, int index, float value)
        {
            Pack(new ModbusList(map), index, value);
        }

        /// <summary>
        /// Pack the given 32 bit floating point value into two registers.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void Pack(IModbusRegisterList map, int index, float value)
        {
            // Stores the IEEE 754 bit pattern, so GetFloat at the same index returns the same
            // float.
            uint ieeeValue = ToUInt32Bytes(value);
            PackAsInt32(map, index, ieeeValue);
        }

        /// <summary>
        /// Copy a sub-set of the given register map into a new array.
        /// </summary>
        /// <param name="map">Source register map.</param>
        /// <param name="index">Index of the first register to copy.</param>
        /// <param name="size">Number of registers to copy.</param>
        /// <returns>Copied registers.</returns>
        public static ushort[] GetBlock(IModbusRegisterList map, int index, int size)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // The start must lie inside the map even when size is 0, so an empty map always
            // throws.
            if (index < 0 || index >= map.Length)
            {
                throw new ArgumentException(string.Format("Invalid value. Valid values are between 0 and {0}", map.Length), "index");
            }

            // A size of 0 yields an empty array. Otherwise the range index..index+size-1 must end
            // inside the map.
            if (size < 0 || size > map.Length - index)
            {
                throw new ArgumentException(string.Format("Invalid value. Valid values are between 0 and {0}", map.Length - index), "size");
            }

            ushort[] result = new ushort[size];
            for (int i = 0; i < size; i++)
            {
                result[i] = map[index + i];
            }

            return result;
        }

        /// <summary>
        /// Set a sub-set of the given register map to zero; registers beyond the end of the map are ignored.
        /// </summary>
        /// <param name="map">Register map to clear.</param>
        /// <param name="index">Index of the first register to clear.</param>
        /// <param name="size">Number of registers to clear.</param>
        public static void Clear(IModbusRegisterList map, int index, int size)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Unlike size, the start index must lie inside the map.
            if (index < 0 || index >= map.Length)
            {
                throw new ArgumentException(string.Format("Invalid value. Valid values are between 0 and {0}", map.Length), "index");
            }

            if (size < 0)
            {
                throw new ArgumentException("Invalid value. Valid values are not negative.", "size");
            }

            // The end is clipped to the map length, so a size running past the end clears only up
            // to the last register.
            int end = index + size;
            if (end > map.Length)
            {
                end = map.Length;
            }

            for (int i = index; i < end; i++)
            {
                map[i] = 0;
            }
        }

        /// <summary>
        /// Move a sub-set of the given register map by the given distance; registers moved outside the map are dropped.
        /// </summary>
        /// <param name="map">Register map to process.</param>
        /// <param name="index">Index of the first register to move.</param>
        /// <param name="size">Number of registers to move.</param>
        /// <param name="distance">Number of registers to move by; negative values move towards the start.</param>
        public static void ShiftBlock(IModbusRegisterList map, int index, int size, int distance)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            if (index < 0 || index >= map.Length)
            {
                throw new ArgumentException(string.Format("Invalid value. Valid values are between 0 and {0}", map.Length), "index");
            }

            // A range running past the end is accepted only with distance 0, where nothing is
            // moved.
            if (size < 0 || (distance != 0 && size + index > map.Length))
            {
                throw new ArgumentException(string.Format("{0} is invalid size", size), "size");
            }

            // Rejects a destination that starts at or past the end of the map, or that ends before
            // position 0.
            if (index + distance + size < 0 || index + distance >= map.Length)
            {
                throw new ArgumentException(string.Format("Invalid value. Valid values are between {0} and {1}", -index - size, map.Length - index), "distance");
            }

            if (distance > 0)
            {
                // Moving towards the end copies from the last register backwards, so overlapping
                // source registers are read before they are overwritten. Example: index 0, size 3,
                // distance 1 copies map[2] to map[3], then map[1] to map[2], then map[0] to
                // map[1].
                for (int i = size - 1; i >= 0; i--)
                {
                    // Destinations beyond the end are dropped.
                    if (index + distance + i < map.Length)
                    {
                        map[index + distance + i] = map[index + i];
                    }
                }

                return;
            }

            if (distance < 0)
            {
                // Moving towards the start copies from the first register forwards, for the same
                // overlap reason, and destinations before 0 are dropped. Source registers that are
                // not overwritten keep their values.
                for (int i = 0; i < size; i++)
                {
                    if (index + distance + i >= 0)
                    {
                        map[index + distance + i] = map[index + i];
                    }
                }
            }
        }

        /// <summary>
        /// Pack the given 64 bit signed integer value into four registers.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void Pack(ushort[] map, int index, long value)
        {
            Pack(new ModbusList(map), index, value);
        }

        /// <summary>
        /// Pack the given 64 bit signed integer value into four registers.
        /// </summary>
        /// <param name="map">Block of registers where the value is to be packed.</param>
        /// <param name="index">Index where the value is to be packed.</param>
        /// <param name="value">Value to be packed.</param>
        public static void Pack(IModbusRegisterList map, int index, long value)
        {
            // The upper 32 bits go into the first two registers: 0x0001000200030004 packs to 1, 2,
            // 3, 4, the order GetInt64 reads.
            PackAsInt32(map, index, (uint)(value >> 32));
            PackAsInt32(map, index + 2, (uint)(value & 0xffffffff));
        }

        /// <summary>
        /// Pack the given DateTime value into 6 successive registers starting at the given index,
        /// one register for each of the following: month, day, year, hour, minute and
        /// "seconds * 1000 + milliseconds".
        /// All values not fitting into 16 bits are truncated.
        /// </summary>
        /// <param name="map">Register block to place timestamp into.</param>
        /// <param name="index">Index where timestamp is to be placed.</param>
        /// <param name="timestamp">Timestamp to be packed</param>
        public static void Pack(ushort[] map, int index, DateTime timestamp)
        {
            Pack(new ModbusList(map), index, timestamp);
        }

        /// <summary>
        /// Pack the given DateTime value into 6 successive registers starting at the given index,
        /// one register for each of the following: month, day, year, hour, minute and
        /// "seconds * 1000 + milliseconds".
        /// All values not fitting into 16 bits are truncated.
        /// </summary>
        /// <param name="map">Register block to place timestamp into.</param>
        /// <param name="index">Index where timestamp is to be placed.</param>
        /// <param name="timestamp">Timestamp to be packed</param>
        public static void Pack(IModbusRegisterList map, int index, DateTime timestamp)
        {
            // Six registers, one value each; PackAsInt16 keeps the low 16 bits.
            PackAsInt16(map, index, (uint)timestamp.Month);
            PackAsInt16(map, index + 1, (uint)timestamp.Day);
            PackAsInt16(map, index + 2, (uint)timestamp.Year);
            PackAsInt16(map, index + 3, (uint)timestamp.Hour);
            PackAsInt16(map, index + 4, (uint)timestamp.Minute);
            // Seconds and milliseconds share one register: 59.999 seconds becomes 59999, which is
            // below 65536.
            PackAsInt16(map, index + 5, (uint)((timestamp.Second * 1000) + timestamp.Millisecond));
        }

        /// <summary>
        /// Convert a Modbus register name (as specified by Modbus Application Protocol Specification V1.1b3)
        /// to Modbus address as specified in PDU (i.e. between 0 and 65534 inclusive).
        /// </summary>
        /// <param name="registerName">Modbus register name; see Remarks.</param>
        /// <returns>Modbus register address.</returns>
        /// <remarks>
        /// Modbus registers are addressed with an index starting from 0; to convert to Modbus
        /// address 1 needs to be added. Reserved register ranges are still allocated
        /// going to full 16 bit address space.<br/>
        /// Input registers:   30001->1-9999<br/>
        /// Input- discrete:   10001->10001-19999<br/>
        /// Output- discrete:  00001->20001-29999<br/>
        /// Holding registers: 40001->30001-49999 and 50001-65536 (treatment of 50001-65536 varies)
        /// </remarks>
        public static ushort GetModbusRegisterAddress(string registerName)
        {
            // The number is validated to 1..65536, so subtracting 1 gives 0..65535: "400001" gives
            // 0 and "465536" gives 65535. The class digit does not change the address.
            return unchecked((ushort)(GetModbusRegisterNumber(registerName) - 1));
        }

        /// <summary>
        /// Convert a Modbus register name (as specified by Modbus Application Protocol Specification V1.1b3)
        /// to Modbus register number (address + 1) according to the standard specification
        /// </summary>
        /// <remarks>
        /// This function returns register number according to the standard specification. Note that <see cref="GetModbusRegisterAddress"/>
        /// provides semantic translation applicable to many legacy implementations.
        /// </remarks>
        /// <param name="registerName">Modbus register name; see Remarks.</param>
        /// <returns>Modbus register number according to the specification.</returns>
        /// <remarks>
        /// Modbus registers are addressed with an index starting from 0; to convert to Modbus
        /// address 1 needs to be added. Reserved register ranges are still allocated
        /// going to full 16 bit address space.<br />
        /// Input registers:   30001->1-9999<br />
        /// Input- discrete:   10001->10001-19999<br />
        /// Output- discrete:  00001->20001-29999<br />
        /// Holding registers: 40001->30001-49999 and 50001-65536 (treatment of 50001-65536 varies)
        /// </remarks>
        public static int GetModbusRegisterNumber(string registerName)
        {
            // Validation comes first because GetRegisterNumberUnsafe assumes a name of the checked
            // form.
            if (GetModbusRegisterType(registerName) == ModbusPrimaryDataType.Invalid)
            {
                throw new ArgumentException("Registers are expected to be in the format \"(0,1,3,4)nnnn\" and the number to be between 1 and 65536.", "registerName");
            }

            return GetRegisterNumberUnsafe(registerName);
        }

        /// <summary>
        /// Determine whether the given register name is valid and return its primary table.
        /// </summary>
        /// <param name="registerName">Modbus register name; see Remarks.</param>
        /// <returns>Register primary table.</returns>
        /// <remarks>
        /// Modbus registers are addressed with an index starting from 0; to convert to Modbus
        /// address 1 needs to be added. Reserved register ranges are still allocated
        /// going to full 16 bit address space.<br/>
        /// Input registers:   30001->1-9999<br/>
        /// Input- discrete:   10001->10001-19999<br/>
        /// Output- discrete:  00001->20001-29999<br/>
        /// Holding registers: 40001->30001-49999 and 50001-65536 (treatment of 50001-65536 varies)
        /// </remarks>
        public static ModbusPrimaryDataType GetModbusRegisterType(string registerName)
        {
            ModbusPrimaryDataType result = ModbusPrimaryDataType.Invalid;
            // Five or six characters: a class digit followed by four or five digits, so "40001"
            // and "400001" both name holding register number 1. Null or any other length is
            // Invalid.
            if (registerName != null && (registerName.Length == 5 || registerName.Length == 6))
            {
                int number = -1;

                // Works because the enumeration values equal the digits 0, 1, 3 and 4. '2', other
                // digits and non-digit characters fall to the default case.
                result = (ModbusPrimaryDataType)(registerName[0] - '0');
                switch (result)
                {
                    case ModbusPrimaryDataType.Coil:
                    case ModbusPrimaryDataType.DiscreteInput:
                    case ModbusPrimaryDataType.InputRegister:
                    case ModbusPrimaryDataType.HoldingRegister:
                        number = GetRegisterNumberUnsafe(registerName);
                        // 65536 is allowed because numbers are one-based; the highest address is
                        // 65535.
                        if (number < 1 || number > UInt16.MaxValue + 1)
                        {
                            result = ModbusPrimaryDataType.Invalid;
                        }
                        break;
                    default:
                        result = ModbusPrimaryDataType.Invalid;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Convert the characters of the given string after the first character to register number.
        /// </summary>
        /// <param name="registerName">String to convert.</param>
        /// <returns>Converted number or -1 if CLR was unable to convert the string.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Globalization.NumberStyles,System.IFormatProvider,System.Int32@)", Justification = "The caller checks the register name format before calling to do conversion.")]
        private static int GetRegisterNumberUnsafe(string registerName)
        {
            int number = -1;
            // TryParse sets number to 0 when parsing fails, so the -1 set above does not survive.
            // GetModbusRegisterType rejects 0 through its lower bound of 1. NumberStyles.Any also
            // lets signs, spaces and similar formatting through, subject to the same range check.
            Int32.TryParse(registerName.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out number);
            return number;
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>maximumNumberOfRegisters * 2</em> into the holding
        /// register <em>block</em> starting at the given <em>startingRegister</em> index.
        /// <em>maximumNumberOfRegisters</em> and target register block length will determine how many
        /// registers are utilized. Data will be left-padded with a nul which will be interpreted as
        /// the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register block.</param>
        /// <param name="startingRegister">Starting register number where the <em>value</em> is to be packed;
        /// accepted format is "(4)nnnn".</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="value">Value to pack.</param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PutAscii(ushort[] map, string startingRegister, int maximumNumberOfRegisters, string value)
        {
            // Defaults to big-endian packing.
            PutAscii(new ModbusList(map), startingRegister, maximumNumberOfRegisters, value);
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>maximumNumberOfRegisters * 2</em> into the holding
        /// register <em>block</em> starting at the given <em>startingRegister</em> index.
        /// <em>maximumNumberOfRegisters</em> and target register block length will determine how many
        /// registers are utilized. Data will be left-padded with a nul which will be interpreted as
        /// the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register block.</param>
        /// <param name="startingRegister">Starting register number where the <em>value</em> is to be packed;
        /// accepted format is "(4)nnnn".</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="value">Value to pack.</param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PutAscii(IModbusRegisterList map, string startingRegister, int maximumNumberOfRegisters, string value)
        {
            // The default is isBigEndian true: the first character of each pair goes into the
            // upper byte.
            PutAscii(map, startingRegister, maximumNumberOfRegisters, value, true);
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>endingRegister - startingRegister + 1</em> into the holding
        /// register <em>block</em> starting at the given <em>startingRegister</em> index.
        /// <em>endingRegister</em> and <em>startingRegister</em> will determine how many registers are utilized.
        /// Data will be left-padded with a nul which will be interpreted as the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register block.</param>
        /// <param name="startingRegister">Starting register number where the <em>value</em> is to be packed;
        /// accepted format is "(0,1,3,4)nnnn and nnnn between 1 and 65536.</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="value">Value to pack.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be packed left to right.
        /// If this variable is false register bytes will be packed right to left.
        /// </param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list> If the function is used when <em>isBigEndian</em> is true it is packed as
        /// <list type="bullet">
        /// <item>Register 0: 3 | 7</item>
        /// <item>Register 1: 8 | NULL padding</item>
        /// </list> If 2 registers were specified to contain the above sample then the string is packed as
        /// <list type="bullet">
        /// <item>Register 0: NULL padding | 3</item>
        /// <item>Register 1: 7 | 8</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PutAscii(short[] map, string startingRegister, int maximumNumberOfRegisters, string value, bool isBigEndian)
        {
            // The cast reinterprets the array without copying, so writes land in the caller's
            // short[].
            PutAscii((ushort[])(object)map, startingRegister, maximumNumberOfRegisters, value, isBigEndian);
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>endingRegister - startingRegister + 1</em> into the holding
        /// register <em>block</em> starting at the given <em>startingRegister</em> index.
        /// <em>endingRegister</em> and <em>startingRegister</em> will determine how many registers are utilized.
        /// Data will be left-padded with a nul which will be interpreted as the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register block.</param>
        /// <param name="startingRegister">Starting register number where the <em>value</em> is to be packed;
        /// accepted format is "(0,1,3,4)nnnn and nnnn between 1 and 65536.</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="value">Value to pack.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be packed left to right.
        /// If this variable is false register bytes will be packed right to left.
        /// </param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list> If the function is used when <em>isBigEndian</em> is true it is packed as
        /// <list type="bullet">
        /// <item>Register 0: 3 | 7</item>
        /// <item>Register 1: 8 | NULL padding</item>
        /// </list> If 2 registers were specified to contain the above sample then the string is packed as
        /// <list type="bullet">
        /// <item>Register 0: NULL padding | 3</item>
        /// <item>Register 1: 7 | 8</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PutAscii(ushort[] map, string startingRegister, int maximumNumberOfRegisters, string value, bool isBigEndian)
        {
            PutAscii(new ModbusList(map), startingRegister, maximumNumberOfRegisters, value, isBigEndian);
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>endingRegister - startingRegister + 1</em> into the holding
        /// register <em>block</em> starting at the given <em>startingRegister</em> index.
        /// <em>endingRegister</em> and <em>startingRegister</em> will determine how many registers are utilized.
        /// Data will be left-padded with a nul which will be interpreted as the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register map.</param>
        /// <param name="startingRegister">Starting register number where the <em>value</em> is to be packed;
        /// accepted format is "(0,1,3,4)nnnn and nnnn between 1 and 65536.</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="value">Value to pack.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be packed left to right.
        /// If this variable is false register bytes will be packed right to left.
        /// </param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list> If the function is used when <em>isBigEndian</em> is true it is packed as
        /// <list type="bullet">
        /// <item>Register 0: 3 | 7</item>
        /// <item>Register 1: 8 | NULL padding</item>
        /// </list> If 2 registers were specified to contain the above sample then the string is packed as
        /// <list type="bullet">
        /// <item>Register 0: NULL padding | 3</item>
        /// <item>Register 1: 7 | 8</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PutAscii(IModbusRegisterList map, string startingRegister, int maximumNumberOfRegisters, string value, bool isBigEndian)
        {
            // The register number is turned into a zero-based index. Only the number part matters,
            // so "400010" and "000010" both start at index 9. An invalid name throws
            // ArgumentException.
            PackAscii(map, GetModbusRegisterNumber(startingRegister) - 1, maximumNumberOfRegisters, value, isBigEndian);
        }

        /// <summary>
        /// Encode the given string into a block of holding registers.
        /// </summary>
        /// <param name="data">Data to encode.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be packed left to right.
        /// If this variable is false register bytes will be packed right to left.
        /// </param>
        /// <returns>Encoded data.</returns>
        public static short[] PackAscii(string data, bool isBigEndian)
        {
            // One register per two characters, rounded up: "378" needs 2 registers. When the
            // length is even, no register is left for the terminating NUL. Null data throws
            // NullReferenceException.
            int registerCount = data.Length / 2;
            if (data.Length % 2 != 0)
            {
                ++registerCount;
            }

            short[] result = new short[registerCount];
            // Packs into a fresh zero-filled array, so unused halves are 0.
            PackAscii(result, 0, registerCount, data, isBigEndian);

            return result;
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>maximumNumberOfRegisters * 2</em> into the holding
        /// register <em>block</em> starting at the given <em>index</em> index.
        /// <em>maximumNumberOfRegisters</em> and target register block length will determine how many
        /// registers are utilized. Data will be left-padded with a nul which will be interpreted as
        /// the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register block.</param>
        /// <param name="index">Starting register index where the <em>data</em> is to be packed.</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="data">Data to pack.</param>
        /// <param name="isBigEndian">
        /// If this variable is true bytes of even-numbered registers will be packed in the most significant
        /// byte of the register and bytes of odd-numbered registers will be packed in the least significant byte.
        /// If this variable is false bytes of even-numbered registers will be packed in the least significant
        /// byte of the register and bytes of odd-numbered registers will be packed in the most significant byte.
        /// </param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list> If the function is used when <em>isBigEndian</em> is true it is packed as
        /// <list type="bullet">
        /// <item>Register 0: 3 | 7</item>
        /// <item>Register 1: 8 | NULL padding</item>
        /// </list> If 2 registers were specified to contain the above sample then the string is packed as
        /// <list type="bullet">
        /// <item>Register 0: NULL padding | 3</item>
        /// <item>Register 1: 7 | 8</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PackAscii(short[] map, int index, int maximumNumberOfRegisters, string data, bool isBigEndian)
        {
            PackAscii((ushort[])(object)map, index, maximumNumberOfRegisters, data, isBigEndian);
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>maximumNumberOfRegisters * 2</em> into the holding
        /// register <em>block</em> starting at the given  <em>index</em> index.
        /// <em>maximumNumberOfRegisters</em> and target register block length will determine how many
        /// registers are utilized. Data will be left-padded with a nul which will be interpreted as
        /// the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register block.</param>
        /// <param name="index">Starting register index where the <em>data</em> is to be packed.</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="data">Data to pack.</param>
        /// <param name="isBigEndian">
        /// If this variable is true bytes of even-numbered registers will be packed in the most significant
        /// byte of the register and bytes of odd-numbered registers will be packed in the least significant byte.
        /// If this variable is false bytes of even-numbered registers will be packed in the least significant
        /// byte of the register and bytes of odd-numbered registers will be packed in the most significant byte.
        /// </param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list> If the function is used when <em>isBigEndian</em> is true it is packed as
        /// <list type="bullet">
        /// <item>Register 0: 3 | 7</item>
        /// <item>Register 1: 8 | NULL padding</item>
        /// </list> If 2 registers were specified to contain the above sample then the string is packed as
        /// <list type="bullet">
        /// <item>Register 0: NULL padding | 3</item>
        /// <item>Register 1: 7 | 8</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PackAscii(ushort[] map, int index, int maximumNumberOfRegisters, string data, bool isBigEndian)
        {
            PackAscii(new ModbusList(map), index, maximumNumberOfRegisters, data, isBigEndian);
        }

        /// <summary>
        /// Pack the given ASCII encoded string into a sub-set of the given holding register.
        /// Function will pack a string of up to the <em>maximumNumberOfRegisters * 2</em> into the holding
        /// register <em>block</em> starting at the given  <em>index</em> index.
        /// <em>maximumNumberOfRegisters</em> and target register block length will determine how many
        /// registers are utilized. Data will be left-padded with a nul which will be interpreted as
        /// the end-of-string when decoding.
        /// </summary>
        /// <param name="map">Destination register map.</param>
        /// <param name="index">Starting register index where the <em>data</em> is to be packed.</param>
        /// <param name="maximumNumberOfRegisters">Maximum number of registers to use out of the given block.</param>
        /// <param name="data">Data to pack.</param>
        /// <param name="isBigEndian">
        /// If this variable is true bytes of even-numbered registers will be packed in the most significant
        /// byte of the register and bytes of odd-numbered registers will be packed in the least significant byte.
        /// If this variable is false bytes of even-numbered registers will be packed in the least significant
        /// byte of the register and bytes of odd-numbered registers will be packed in the most significant byte.
        /// </param>
        /// <remarks>
        /// <para>
        /// Two-byte registers are packed right-to-left unless otherwise specified.
        /// The least significant bit of each byte is least significant bit of the
        /// packed value.<br />
        /// eg. string "378" is packed as:
        /// <list type="bullet">
        /// <item>Register 0: null padding | 8</item>
        /// <item>Register 1: 3 | 7</item>
        /// </list> If the function is used when <em>isBigEndian</em> is true it is packed as
        /// <list type="bullet">
        /// <item>Register 0: 3 | 7</item>
        /// <item>Register 1: 8 | NULL padding</item>
        /// </list> If 2 registers were specified to contain the above sample then the string is packed as
        /// <list type="bullet">
        /// <item>Register 0: NULL padding | 3</item>
        /// <item>Register 1: 7 | 8</item>
        /// </list>
        /// </para>
        /// </remarks>
        public static void PackAscii(IModbusRegisterList map, int index, int maximumNumberOfRegisters, string data, bool isBigEndian)
        {
            // Null or empty data and a null or empty map write nothing.
            if (data == null || data.Length < 1 || map == null || map.Length < 1)
            {
                return;
            }

            // Registers past the end of the map are removed from the allowance.
            int overflow = index + maximumNumberOfRegisters - map.Length;
            if (overflow > 0)
            {
                maximumNumberOfRegisters -= overflow;
            }

            // Nothing fits, for instance when index is at or past the end of the map.
            if (maximumNumberOfRegisters < 1)
            {
                return;
            }

            // One extra byte for a NUL terminator, dropped when the registers are full. "378" into
            // 2 registers packs 4 bytes: '3', '7', '8', NUL. "ABCDE" into 2 registers packs only
            // "ABCD", with no terminator.
            int byteCount = data.Length + 1;
            if (byteCount > maximumNumberOfRegisters * sizeof(short))
            {
                byteCount = maximumNumberOfRegisters * sizeof(short);
            }

            // A new array is zero-filled, so the byte after the text is the NUL terminator.
            byte[] encodedData = new byte[byteCount];

            if (byteCount > data.Length)
            {
                // Only the text's own characters are encoded; the extra byte stays 0.
                byteCount = data.Length;
            }

            // Encoding.ASCII replaces characters above 0x7F with '?'.
            Encoding.ASCII.GetBytes(data, 0, byteCount, encodedData, 0);
            // encodedData holds at most twice the allowed registers, so PackUnsafe stays within
            // the map.
            PackUnsafe(encodedData, map, index, isBigEndian);
        }

        /// <summary>
        /// Packs the given ASCII encoded data into the given register block.
        /// </summary>
        /// <param name="data">Data buffer in ASCII format.</param>
        /// <param name="destination">Destination register map.</param>
        /// <param name="destinationIndex">Index into destination map where packing is to start.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be packed left to right.
        /// If this variable is false register bytes will be packed right to left.
        /// </param>
        private static void PackUnsafe(byte[] data, IModbusRegisterList destination, int destinationIndex, bool isBigEndian)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Even byte positions count as high bytes. Big-endian puts them in the upper half
                // of the register, otherwise they go in the lower half. "378" plus NUL packs to
                // 0x3337, 0x3800 big-endian and to 0x3733, 0x0038 otherwise.
                bool isHighByte = (i % 2) == 0;
                if ((isHighByte && isBigEndian) || (isHighByte == false && isBigEndian == false))
                {
                    // Only the half being written is cleared. With an odd byte count, the other
                    // half of the last register keeps its old content.
                    destination[destinationIndex + (i / 2)] &= 0xff;
                    destination[destinationIndex + (i / 2)] |= (ushort)(data[i] << 8);
                }
                else
                {
                    destination[destinationIndex + (i / 2)] &= 0xff00;
                    destination[destinationIndex + (i / 2)] |= data[i];
                }
            }
        }

        /// <summary>
        /// Extract textual data from the given block of registers.
        /// </summary>
        /// <param name="block">Source register block.</param>
        /// <param name="index">Index of the first register to process.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be extracted from left to right.
        /// If this variable is false register bytes will be extracted from right to left.
        /// </param>
        /// <param name="numberOfRegisters">Total number of registers to examine.</param>
        /// <param name="resultLength">Expected length of the resultning array.</param>
        /// <returns>Extracted data.</returns>
        private static unsafe byte[] GetBytesUnsafe(ushort[] block, int index, int numberOfRegisters, bool isBigEndian, out int resultLength)
        {
            resultLength = 0;

            // Evaluates to isBigEndian on any host. Register values are split with shifts, which
            // do not depend on host byte order.
            bool useHigherByte = (BitConverter.IsLittleEndian && isBigEndian) || (!BitConverter.IsLittleEndian && isBigEndian);

            // Sized for every register from index to the end. That is at least twice
            // numberOfRegisters only when the caller keeps numberOfRegisters within block.Length -
            // index. The pointer loop does no bounds checks, so that limit and index <
            // block.Length are preconditions.
            byte[] result = new byte[(block.Length - index) * 2];
            
                // Pinned so the garbage collector cannot move either array while raw pointers walk
                // them.
                fixed (ushort* source = &block[index])
                {
                    fixed (byte* destination = result)
                    {
                        ushort* limit = source + numberOfRegisters;
                        byte* resultPointer = destination;

                        for (ushort* sourcePointer = source; sourcePointer < limit; sourcePointer++)
                        {
                            // With useHigherByte the upper byte of each register comes first, so
                            // 0x3132 reads as "12".
                            if (useHigherByte)
                            {
                                *resultPointer = (byte)(*sourcePointer >> 8);
                            }
                            else
                            {
                                *resultPointer = (byte)*sourcePointer;
                            }

                            // The first NUL ends the text. It is written to the buffer but not
                            // counted in resultLength.
                            if (*resultPointer++ == 0)
                            {
                                break;
                            }

                            ++resultLength;

                            if (useHigherByte)
                            {
                                *resultPointer = (byte)*sourcePointer;
                            }
                            else
                            {
                                *resultPointer = (byte)(*sourcePointer >> 8);
                            }

                            if (*resultPointer++ == 0)
                            {
                                break;
                            }

                            ++resultLength;
                        }
                    }
                }

            return result;
        }

        /// <summary>
        /// Extract an ASCII string from all registers of the given block.
        /// </summary>
        /// <param name="block">Source register block.</param>
        /// <returns>The corresponding string value.</returns>
        public static ResultFromPluginString GetAsciiValue(ushort[] block)
        {
            // A null block passes 0 registers and is reported as an error by the overload below.
            return GetAsciiValue(block, 0, block == null ? 0 : block.Length);
        }

        /// <summary>
        /// Extract an ASCII string from a block of registers.
        ///
        /// Each ASCII character occupies specified number of registers. Data extraction starts from leftmost
        /// bytes (bits) of a register block. When the end of a register is reached, data is acquired from
        /// register registers until termination is encountered, all registers are processed
        /// or requested number of registers has been exhausted.<br/>
        /// Consider a register block of a three registers with the following content <b>[ "12", "", "3" ]</b>.
        /// Invocation
        /// <code>
        /// ModbusUtilities.GetAscii(block, 0, block.Length);
        /// </code>
        /// will return the string <b>"12"</b>.<br/>
        /// Invocation 
        /// <code>ModbusUtilities.GetAscii(block, 0, 3);</code> will return the string <b>""</b>
        ///
        /// </summary>
        /// <param name="block">Source register block.</param>
        /// <param name="index">Index of the first register to process.</param>
        /// <param name="numberOfRegisters">Total number of registers to examine.</param>
        /// <returns>The corresponding string value.</returns>
        public static ResultFromPluginString GetAsciiValue(ushort[] block, int index, int numberOfRegisters)
        {
            CompletionStatus status;
            string value = null;

            // A null block, a negative index or a range past the end gives ErrorSystemInternal
            // with a null value.
            if (block == null || index < 0 || numberOfRegisters > block.Length - index)
            {
                status = CompletionStatus.ErrorSystemInternal;
            }
            else
            {
                status = CompletionStatus.Okay;
                // Zero or negative register counts, or an index at the end of the block, give Okay
                // with an empty string.
                if (numberOfRegisters < 1 || block.Length - index < 1)
                {
                    value = string.Empty;
                }
                else
                {
                    int length;
                    // Always reads the upper byte first: registers 0x3132, 0x3300 give "123".
                    byte[] bytes = GetBytesUnsafe(block, index, numberOfRegisters, true, out length);
                    // Decoded as UTF-8, which matches ASCII for bytes below 0x80.
                    value = Encoding.UTF8.GetString(bytes, 0, length);
                }
            }

            return new ResultFromPluginString(status, value);
        }

        /// <summary>
        /// Extract an ASCII string from a block of registers.
        /// </summary>
        /// <param name="block">Source data block.</param>
        /// <returns>Extracted string.</returns>
        public static string GetAscii(ushort[] block)
        {
            // Defaults to upper byte first.
            return GetAscii(block, true);
        }

        /// <summary>
        /// Extract an ASCII string from a block of registers.
        /// </summary>
        /// <param name="block">Source register block.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be extracted from left to right.
        /// If this variable is false register bytes will be extracted from right to left.
        /// </param>
        /// <returns>Extracted string.</returns>
        public static ResultFromPluginString GetAsciiValue(short[] block, bool isBigEndian)
        {
            CompletionStatus status;
            string value = null;

            if (block == null)
            {
                status = CompletionStatus.ErrorSystemInternal;
            }
            else
            {
                status = CompletionStatus.Okay;
                // block is non-null here, so value is never null when status is Okay.
                value = GetAscii(block, isBigEndian);
            }

            return new ResultFromPluginString(status, value);
        }

        /// <summary>
        /// Extract an ASCII string from a block of registers.
        /// </summary>
        /// <param name="block">Source register block.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be extracted from left to right.
        /// If this variable is false register bytes will be extracted from right to left.
        /// </param>
        /// <returns>Extracted string.</returns>
        public static string GetAscii(short[] block, bool isBigEndian)
        {
            if (block == null)
            {
                return null;
            }

            if (block.Length < 1)
            {
                return string.Empty;
            }

            byte[] bytes = new byte[block.Length * 2];

            int length = bytes.Length;
            // BlockCopy copies the in-memory representation, so on a little-endian host each
            // register's low byte comes first.
            Buffer.BlockCopy(block, 0, bytes, 0, length);

            if (isBigEndian)
            {
                for (int i = 0; i < block.Length; i++)
                {
                    // Position i*2+1 holds the register's upper byte on a little-endian host. A
                    // NUL there ends the text before this register.
                    byte value = bytes[(i * 2) + 1];
                    if (value == 0)
                    {
                        length = i * 2;
                        break;
                    }

                    // Swap so the upper byte comes first in the output.
                    bytes[(i * 2) + 1] = bytes[i * 2];
                    bytes[i * 2] = value;

                    // After the swap, position i*2+1 holds the lower byte. A NUL there keeps only
                    // the upper byte of this register.
                    if (bytes[(i * 2) + 1] == 0)
                    {
                        length = (i * 2) + 1;
                        break;
                    }
                }
            }
            else
            {
                // Bytes are scanned in memory order, so on a little-endian host the lower byte of
                // each register comes first.
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (bytes[i] == 0)
                    {
                        length = i;
                        break;
                    }
                }
            }

            // Without any NUL, the whole block is decoded.
            return Encoding.UTF8.GetString(bytes, 0, length);
        }

        /// <summary>
        /// Extract an ASCII string from a block of registers.
        /// </summary>
        /// <param name="block">Source register block.</param>
        /// <param name="isBigEndian">
        /// If this variable is true register bytes will be extracted from left to right.
        /// If this variable is false register bytes will be extracted from right to left.
        /// </param>
        /// <returns>Extracted string.</returns>
        /// <remarks>
        /// Each ASCII character occupies specified number of registers. Data extraction starts from leftmost
        /// bytes (bits) of a register block. When the end of a register is reached, data is acquired from
        /// register registers until termination is encountered, all registers are processed
        /// or requested number of registers has been exhausted.<br/>
        /// Consider a register block of a three registers with the following content <b>[ "12", "", "3" ]</b>.
        /// Invocation
        /// <code>
        /// ModbusUtilities.GetAscii(block, 0, block.Length);
        /// </code>
        /// will return the string <b>"12"</b>.<br/>
        /// Invocation <code>ModbusUtilities.GetAscii(block, 0, 3);</code> will return the string <b>""</b>.
        /// </remarks>
        public static string GetAscii(ushort[] block, bool isBigEndian)
        {
            if (block == null)
            {
                return null;
            }

            if (block.Length < 1)
            {
                return string.Empty;
            }

            int resultLength;
            // Scans the whole block; the text ends at the first NUL byte or at the end of the
            // block.
            byte[] bytes = GetBytesUnsafe(block, 0, block.Length, isBigEndian, out resultLength);

            return Encoding.UTF8.GetString(bytes, 0, resultLength);
        }

        #region Modbus ADU/PDU handling utilities

        /// <summary>
        /// Extract function code from the given Modbus Protocol Data Unit.
        /// </summary>
        /// <param name="protocolDataUnit">Protocol Data Unit to extract function code from.</param>
        /// <returns>Function code.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="protocolDataUnit"/> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="protocolDataUnit"/> is too small.</exception>
        public static int GetFunctionCodeFromPdu(byte[] protocolDataUnit)
        {
            if (protocolDataUnit == null)
            {
                throw new ArgumentNullException("protocolDataUnit");
            }

            if (protocolDataUnit.Length < 1)
            {
                throw new ArgumentException("PDD length is smaller than 1 byte.", "protocolDataUnit");
            }

            // Masking with 0x7F removes the exception flag, so an exception response 0x83 still
            // yields function code 3.
            return (protocolDataUnit[0] & 0x7f);
        }

        /// <summary>
        /// Get block read request start address from the given protocol data unit.
        /// </summary>
        /// <param name="protocolDataUnit">Protocol Data Unit to extract address from.</param>
        /// <returns>Read block start address.</returns>
        public static int GetStartAddressFromReadBlockPdu(byte[] protocolDataUnit)
        {
            if (protocolDataUnit == null)
            {
                throw new ArgumentNullException("protocolDataUnit");
            }

            // A read request PDU is the function code, then start address and register count, each
            // upper byte first. 03 00 6B 00 03 reads 3 registers from address 107.
            if (protocolDataUnit.Length < 5)
            {
                throw new ArgumentException("PDD length is smaller than 5 bytes.", "protocolDataUnit");
            }

            return (protocolDataUnit[1] * 256) + protocolDataUnit[2];
        }

        /// <summary>
        /// Get block read request size from the given protocol data unit.
        /// </summary>
        /// <param name="protocolDataUnit">Protocol Data Unit to extract size from.</param>
        /// <returns>Request size expressed in number of registers.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="protocolDataUnit"/> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="protocolDataUnit"/> is too small.</exception>
        public static int GetNumberOfRegistersFromReadBlockPdu(byte[] protocolDataUnit)
        {
            if (protocolDataUnit == null)
            {
                throw new ArgumentNullException("protocolDataUnit");
            }

            if (protocolDataUnit.Length < 5)
            {
                throw new ArgumentException("PDD length is smaller than 5 bytes.", "protocolDataUnit");
            }

            // Register count from bytes 3 and 4, upper byte first; in the example above it is 3.
            return (protocolDataUnit[3] * 256) + protocolDataUnit[4];
        }

        /// <summary>
        /// Process block read response.
        /// </summary>
        /// <param name="protocolDataUnit">Protocol Data Unit to read data from.</param>
        /// <returns>
        /// Array of registers from the given block or null if the response was an exception message.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="protocolDataUnit"/> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="protocolDataUnit"/> is too small.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="protocolDataUnit"/> size does not match the embedded value.</exception>
        public static short[] GetRegistersFromReadBlockResultPdu(byte[] protocolDataUnit)
        {
            if (protocolDataUnit == null)
            {
                throw new ArgumentNullException("protocolDataUnit");
            }

            if (protocolDataUnit.Length < 2)
            {
                throw new ArgumentException("PDD length is smaller than 2 bytes.", "protocolDataUnit");
            }

            // The exception flag is tested before the length check, since an exception response is
            // just function code and exception code.
            if ((protocolDataUnit[0] & 0x80) != 0)
            {
                return null;
            }

            // Byte 1 is the byte count of the register data and must match the PDU length exactly.
            if (protocolDataUnit.Length != 2 + protocolDataUnit[1])
            {
                throw new ArgumentException("PDD length does not match the length field value.", "protocolDataUnit");
            }

            // Each register takes two bytes, and an odd byte count drops the last byte. 03 04 00
            // 0A 01 02 gives {10, 258}.
            short[] result = new short[protocolDataUnit[1] / 2];
            for (int i = 0; i < result.Length; i++)
            {
                // Values of 0x8000 and above wrap to negative shorts in the cast.
                result[i] = (short)((protocolDataUnit[2 + (i * 2)] * 256) + protocolDataUnit[3 + (i * 2)]);
            }

            return result;
        }

        /// <summary>
        /// Construct Modbus exception code from the given operation result.
        /// </summary>
        /// <param name="completionStatus">The result to construct code from.</param>
        /// <returns>Modbus exception code if the code describes one or zero otherwise.</returns>
        public static byte GetModbusExceptionCode(CompletionStatus completionStatus)
        {
            // 0 means no exception. Statuses without a Modbus counterpart also return 0, so
            // PackBlockReadResponsePdu sends them as normal responses.
            switch (completionStatus)
            {
                case CompletionStatus.None:
                case CompletionStatus.Okay:
                    return 0;
                case CompletionStatus.ModbusExceptionIllegalFunction:
                    return 1;
                case CompletionStatus.ModbusExceptionIllegalDataAddress:
                    return 2;
                case CompletionStatus.ModbusExceptionIllegalDataValue:
                    return 3;
                case CompletionStatus.ModbusExceptionSlaveDeviceFailure:
                    return 4;
                case CompletionStatus.ModbusExceptionAcknowledge:
                    return 5;
                case CompletionStatus.ModbusExceptionSlaveDeviceBusy:
                    return 6;
                case CompletionStatus.ModbusExceptionNegativeAcknowledge:
                    return 7;
                case CompletionStatus.ModbusExceptionMemoryParityError:
                    return 8;
                case CompletionStatus.ModbusExceptionGatewayPathUnavailable:
                    return 0x0A;
                case CompletionStatus.ModbusExceptionGatewayTargetDeviceFailedToRespond:
                    return 0x0B;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Construct Modbus exception code from Modbus exception code.
        /// </summary>
        /// <param name="modbusException">Modbus exception code.</param>
        /// <returns>Operation status.</returns>
        public static CompletionStatus GetModbusExceptionCode(byte modbusException)
        {
            // Inverse of the overload above for codes 1-8, 0x0A and 0x0B. 0 maps to Okay, and any
            // other code, including 9, maps to ModbusExceptionUnknown.
            switch (modbusException)
            {
                case 0:
                    return CompletionStatus.Okay;
                case 1:
                    return CompletionStatus.ModbusExceptionIllegalFunction;
                case 2:
                    return CompletionStatus.ModbusExceptionIllegalDataAddress;
                case 3:
                    return CompletionStatus.ModbusExceptionIllegalDataValue;
                case 4:
                    return CompletionStatus.ModbusExceptionSlaveDeviceFailure;
                case 5:
                    return CompletionStatus.ModbusExceptionAcknowledge;
                case 6:
                    return CompletionStatus.ModbusExceptionSlaveDeviceBusy;
                case 7:
                    return CompletionStatus.ModbusExceptionNegativeAcknowledge;
                case 8:
                    return CompletionStatus.ModbusExceptionMemoryParityError;
                case 0x0a:
                    return CompletionStatus.ModbusExceptionGatewayPathUnavailable;
                case 0x0b:
                    return CompletionStatus.ModbusExceptionGatewayTargetDeviceFailedToRespond;
                default:
                    return CompletionStatus.ModbusExceptionUnknown;
            }
        }

        /// <summary>
        /// Format an hold/input register block read response.<br/>
        /// If the given status value is one of the allowed exceptions according to Modbus Application Protocol Specification
        /// this function returns the PDU for the corresponding exception. Otherwise it packs the given register block
        /// into the required (documented) PDU format and returns it to the caller.
        /// </summary>
        /// <param name="status">Operation status.</param>
        /// <param name="functionCode">Protocol Function Code (e.g. 3, 4, etc.)</param>
        /// <param name="block">Register block read back from device.</param>
        /// <returns>Response Protocol Data Unit.</returns>
        public static byte[] PackBlockReadResponsePdu(CompletionStatus status, int functionCode, ushort[] block)
        {
            // An exception response is the function code with 0x80 set, followed by the code:
            // IllegalDataAddress for function 3 gives 83 02.
            byte exceptionCode = GetModbusExceptionCode(status);
            if (exceptionCode != 0)
            {
                return new byte[] { (byte)(functionCode | 0x80), exceptionCode };
            }

            // A null block gives a two-byte response with a byte count of 0.
            byte[] result = new byte[2 + ((block == null ? 0 : block.Length) * 2)];
            result[0] = (byte)functionCode;
            // The byte count is a single byte, so it is exact only for blocks of up to 127
            // registers.
            result[1] = (byte)(result.Length - 2);
            for (int i = 0; i < (result.Length - 2) / 2; i++)
            {
                // Each register is sent upper byte first.
                result[2 + (i * 2)] = (byte)(block[i] / 256);
                result[3 + (i * 2)] = (byte)(block[i] & byte.MaxValue);
            }

            return result;
        }

        /// <summary>
        /// Validate FC 43-14 response and convert it to a dictionary of object id to their values.
        /// </summary>
        /// <param name="pdu">Protocol Data Unit to parse</param>
        /// <param name="status">Completion status.</param>
        /// <returns>
        /// Dictionary of object ids, keyed by object id to object value as a UTF8 string or null value
        /// or <b>null</b> if the response cannot be parsed properly. 
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#", Justification = "Convenience")]
        public static IDictionary<byte, object> ProcessFC4314Response(byte[] pdu, ref CompletionStatus status)
        {
            // Read Device Identification response layout: byte 1 is MEI type 0x0E and byte 6 the
            // number of objects. Objects start at byte 7, each as id, length and value bytes. pdu
            // must not be null. status is written only on failure, so on success the caller's
            // value is left unchanged.
            IDictionary<byte, object> result = null;
            bool processingComplete = false;

            // Both conditions have to be satisfied:
            // a) The first condition determines that the response received from the field device has
            // the minimal length required to hold one object.
            // b) The second prevents reading past the end of a packet that announces objects but is truncated.
            if (pdu.Length < 7)
            {
                status = CompletionStatus.ModbusResponseUnexpectedLength;
            }
            else if (pdu[6] > 0 && pdu.Length < 8)
            {
                status = CompletionStatus.ModbusResponseUnexpectedLength;
            }
            else if (pdu[1] != 0x0E)
            {
                status = CompletionStatus.ModbusResponseFunctionMismatch;
            }
            else
            {
                // Used only as the initial capacity and as the limit on how many objects are read.
                int objectCountEstimate = pdu[6];
                result = new Dictionary<byte, object>(objectCountEstimate);
                int objectCount = 0;

                int i = 7;
                while (i != pdu.Length)
                {
                    if (objectCount++ > objectCountEstimate)
                    {
                        status = CompletionStatus.ModbusResponseInvalid;
                        break;
                    }

                    // An id byte and then a length byte; the loop stops as soon as either would be
                    // read past the end.
                    byte id = pdu[i++];
                    if (i >= pdu.Length)
                    {
                        status = CompletionStatus.ModbusResponseInvalid;
                        break;
                    }

                    int length = pdu[i++];
                    // A value that overruns the PDU, or a repeated object id, makes the whole
                    // response invalid.
                    if (i + length > pdu.Length || result.ContainsKey(id))
                    {
                        status = CompletionStatus.ModbusResponseInvalid;
                        break;
                    }

                    byte[] data = new byte[length];
                    Buffer.BlockCopy(pdu, i, data, 0, length);

                    // Bytes above 0x7F decode as '?'.
                    string value = System.Text.Encoding.ASCII.GetString(data);
                    result.Add(id, value);

                    i += length;
                }

                if (i == pdu.Length)
                {
                    processingComplete = true;
                }
            }

            // Stopping anywhere before the last byte discards the partial results. A response
            // announcing 0 objects with nothing after byte 6 returns an empty dictionary.
            if (!processingComplete)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Format FC 43-14 response as JSON.
        /// </summary>
        /// <param name="idObjects">Identified objects.</param>
        /// <returns>
        /// JSON representation of the identified object dictionary, mapped object id to object names
        /// if well known and vendor specific object name (CustomNNN) otherwise.
        /// </returns>
        public static string WriteFC4314ResponseAsJson(IDictionary<byte, object> idObjects)
        {
            // A null dictionary becomes the JSON literal null, while an empty one becomes {}.
            if (idObjects == null)
            {
                return "null";
            }

            StringBuilder buffer = new StringBuilder();
            buffer.Append("{");

            int counter = 0;
            foreach (KeyValuePair<byte, object> pair in idObjects)
            {
                if (counter++ > 0)
                {
                    buffer.Append(",");
                }

                buffer.Append("\"");
                int id = pair.Key;
                // Ids 0-6 use the well-known names, 7-127 become ReservedN and 128-255 become
                // CustomN, so id 0x80 is written as "Custom128".
                if (id < c_FC4314ObjectNames.Length)
                {
                    buffer.Append(c_FC4314ObjectNames[id]);
                }
                else if (id <= 127)
                {
                    buffer.Append("Reserved" + id);
                }
                else
                {
                    buffer.Append("Custom" + id);
                }

                buffer.Append("\"");
                buffer.Append(":");
                if (pair.Value == null)
                {
                    buffer.Append("null");
                }
                else
                {
                    buffer.Append("\"");
                    // Values are written via ToString and escaped, so non-string values also
                    // appear as JSON strings.
                    AppendJsonStringContent(buffer, pair.Value.ToString());
                    buffer.Append("\"");
                }
            }

            buffer.Append("}");
            return buffer.ToString();
        }

        /// <summary>
        /// Append the given text as the content of a JSON string literal.
        /// </summary>
        /// <param name="buffer">Destination buffer.</param>
        /// <param name="value">Text to append.</param>
        private static void AppendJsonStringContent(StringBuilder buffer, string value)
        {
            if (value == null)
            {
                return;
            }

            foreach (char c in value)
            {
                switch (c)
                {
                    case '"':
                        buffer.Append("\\\"");
                        break;
                    case '\\':
                        buffer.Append("\\\\");
                        break;
                    default:
                        if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                        {
                            buffer.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            buffer.Append(c);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Format FC 43-14 response as human readable text.
        /// </summary>
        /// <param name="idObjects">Identified objects.</param>
        /// <param name="justValue">
        /// If <b>true</b> produce a comma separated value only. Otherwise include object names where available.
        /// </param>
        /// <returns>
        /// Human readable representation of the identified object dictionary, mapped object id to object names
        /// if well known and vendor specific object name (CustomNNN) otherwise.
        /// </returns>
        public static string WriteFC4314Response(IDictionary<byte, object> idObjects, bool justValue)
        {
            // Null and empty both give an empty string, unlike the JSON form.
            if (idObjects == null || idObjects.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder buffer = new StringBuilder();
            int counter = 0;
            foreach (KeyValuePair<byte, object> pair in idObjects)
            {
                // The named form is "Name: value, Name: value". With justValue, the values are
                // joined by bare commas.
                if (!justValue)
                {
                    if (counter++ > 0)
                    {
                        buffer.Append(',');
                        buffer.Append(' ');
                    }

                    int id = pair.Key;
                    if (id < c_FC4314ObjectNames.Length)
                    {
                        buffer.Append(c_FC4314ObjectNames[id]);
                    }
                    else if (id <= 127)
                    {
                        buffer.Append("Reserved" + id);
                    }
                    else
                    {
                        buffer.Append("Custom" + id);
                    }

                    buffer.Append(':');
                    buffer.Append(' ');
                }
                else if (counter++ > 0)
                {
                    buffer.Append(',');
                }

                // Null values appear as "(null)".
                buffer.Append(pair.Value == null ? "(null)" : pair.Value.ToString());
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Names of the well known Modbus MEI-14 objects.
        /// </summary>
        private static string[] c_FC4314ObjectNames = new string[] { "VendorName", "ProductCode", "MajorMinorRevision", "VendorUrl", "ProductName", "ModelName", "UserApplicationName" };

        #region UInt/Int/Float converter abuse
        /// <summary>
        /// Mapping of floating point to unsigned int datastructure
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct UIntFloat
        {
            /// <summary>
            /// Both fields start at offset 0 and share the same four bytes. Writing one and reading
            /// the other reinterprets the bits.
            /// </summary>
            [FieldOffset(0)]
            public float FloatValue;

            [FieldOffset(0)]
            public uint IntValue;
        }
        #endregion

        /// <summary>
        /// Validate basic properties of a Modbus response.
        /// </summary>
        /// <param name="result">Result to validate.</param>
        /// <param name="requestPdu">Corresponding request PDU that generated the response.</param>
        /// <returns><b>Okay</b> if the response is valid and <b>CompletionStatus</b> describing validity otherwise.</returns>
        public static CompletionStatus GetVerbatimResponseStatus(ResultToPluginBytes result, byte[] requestPdu)
        {
            CompletionStatus status = CompletionStatus.ErrorSystemInternal;
            // A null result, or a null or empty request, leaves ErrorSystemInternal.
            if (result != null && requestPdu != null && requestPdu.Length != 0)
            {
                if (result.Status == CompletionStatus.ErrorInvalidRequestArguments)
                {
                    status = CompletionStatus.ErrorSystemInternal;
                }
                else
                {
                    status = result.Status;
                }
            }

            // Okay is reachable only when result is non-null, so result.Value can be read here.
            if (status == CompletionStatus.Okay)
            {
                status = ValidateModbusResponsePdu(result.Value, requestPdu);
                // ValidateModbusResponsePdu has already ensured at least two bytes, so the
                // exception code in byte 1 exists.
                if (status == CompletionStatus.Okay && (result.Value[0] & 0x80) != 0)
                {
                    status = GetModbusExceptionCode(result.Value[1]);
                }
            }

            return status;
        }

        /// <summary>
        /// Validates minimal response requirements for a given Modbus response.
        /// </summary>
        /// <param name="responsePdu">Response to validate.</param>
        /// <param name="requestPdu">Request that generated the response.</param>
        /// <returns>Validation status.</returns>
        private static CompletionStatus ValidateModbusResponsePdu(byte[] responsePdu, byte[] requestPdu)
        {

            // The shortest valid response is two bytes, as in an exception response.
            if (responsePdu == null || responsePdu.Length < 2)
            {
                return CompletionStatus.ModbusResponseInvalid;
            }

            CompletionStatus status;
            if ((responsePdu[0] & 0x80) != 0)
            {
                // An exception response is exactly function code plus exception code. Okay here
                // lets GetVerbatimResponseStatus translate the code.
                status = responsePdu.Length == 2 ? CompletionStatus.Okay : CompletionStatus.ModbusResponseInvalid;
            }
            else
            {
                status = ValidateFunctionSpecificResponse(responsePdu, requestPdu);
            }

            return status;
        }

        /// <summary>
        /// Validates minimal response requirements for suppoted Modbus operations.
        /// </summary>
        /// <remarks>Extend this function to support validation of more function codes.</remarks>
        /// <param name="responsePdu">Response to validate.</param>
        /// <param name="requestPdu">Request that generated the response.</param>
        /// <returns>Validation status.</returns>
        private static CompletionStatus ValidateFunctionSpecificResponse(byte[] responsePdu, byte[] requestPdu)
        {
            CompletionStatus status;
            // The request's function code decides the check; any code other than 3 and 4 passes
            // without checks.
            byte functionCode = requestPdu[0];
            switch (functionCode)
            {
                case (byte)ModbusFunctionCode.ReadHoldingRegister:
                case (byte)ModbusFunctionCode.ReadInputRegister:
                    status = ValidateFC3FC4Response(responsePdu, requestPdu);
                    break;
                default:
                    status = CompletionStatus.Okay;
                    break;
            }

            return status;
        }

        /// <summary>
        /// Validates a response to a register read; its length must match the number of registers requested.
        /// </summary>
        /// <param name="responsePdu">Response to validate.</param>
        /// <param name="requestPdu">Request that generated the response.</param>
        /// <returns>Validation status.</returns>
        private static CompletionStatus ValidateFC3FC4Response(byte[] responsePdu, byte[] requestPdu)
        {
            // A read request is five bytes; anything else cannot yield a register count.
            if (requestPdu.Length != 5)
            {
                return CompletionStatus.ErrorSystemInternal;
            }

            // The expected size is function code, byte count and two bytes per register, so 3
            // registers give 8 bytes.
            int requestResponseLength = ((requestPdu[3] * 256) + requestPdu[4]) * 2 + 2;
            CompletionStatus status;

            if (responsePdu.Length != requestResponseLength)
            {
                status = CompletionStatus.ModbusResponseUnexpectedLength;
            }
            else if (responsePdu.Length != responsePdu[1] + 2)
            {
                status = CompletionStatus.ModbusResponseInvalid;
            }
            else
            {
                status = CompletionStatus.Okay;
            }

            return status;
        }

        #endregion Modbus ADU/PDU handling utilities
    }
}
