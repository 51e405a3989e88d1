using System;

namespace MELSALIO.DataAcquisition.Udf.Common
{
	/// <summary>
	/// Common utility functions for Dallatia device modules and device modules that communicate
	/// with Dallatia devices over networks using Modbus and other protocols.
	/// </summary>
	public static class DallatiaUtilities
	{
		/// <summary>Get timestamp value from six Modbus registers encoded in the Dallatia proprietary way.</summary>
		/// <param name="block">Data read from the device with the <see cref="Plugins.DeviceConnection.ReadRegisters(int, int)"/> function.</param>
		/// <param name="index">Zero-based index to the first item in <paramref name="block"/> which formats the timestamp.</param>
		/// <returns>
		/// Valid that represents the timestamp in a format exactly as it should be returned to UDF;
		/// <see cref="DateTime.MinValue"/> which represents a timestamp in a format that cannot be returned to the
		/// UDF (it is not within range) and it should be interpreted as a timestamp that is not valid and not available.
		/// </returns>
		public static DateTime GetDallatiaTimestamp(ushort[] block, int index)
		{
			// Wraps the array so both array kinds share the single decoding path of the list
			// overload.
			return GetDallatiaTimestamp(new Plugins.ModbusList(block), index);
		}

		/// <summary>Get timestamp value from six Modbus registers encoded in the Dallatia proprietary way.</summary>
		/// <param name="block">Data read from the device with the <see cref="Plugins.DeviceConnection.ReadRegisters(int, int)"/> function.</param>
		/// <param name="index">Zero-based index to the first item in <paramref name="block"/> which formats the timestamp.</param>
		/// <returns>
		/// Valid that represents the timestamp in a format exactly as it should be returned to UDF;
		/// <see cref="DateTime.MinValue"/> which represents a timestamp in a format that cannot be returned to the
		/// UDF (it is not within range) and it should be interpreted as a timestamp that is not valid and not available.
		/// </returns>
		public static DateTime GetDallatiaTimestamp(Plugins.IModbusRegisterList block, int index)
		{
			// Register layout from index: month, day, year, hour, minute, then seconds and
			// milliseconds. PackDallatiaTimestamp writes the same order, so change both together.
			int month = (int)Plugins.ModbusUtilities.GetUInt16(block, index);
			int day = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 1);
			int year = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 2);
			int hour = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 3);
			int minute = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 4);
			// The sixth register holds seconds * 1000 + milliseconds; for example 45250 splits
			// into second 45 and millisecond 250.
			uint millisecond = Plugins.ModbusUtilities.GetUInt16(block, index + 5);
			int second = (int)millisecond / 1000;
			millisecond = millisecond - ((uint)second * 1000);
			// Components that fail validation give DateTime.MinValue, the "not available" value,
			// rather than an exception.
			if (!Plugins.ModbusUtilities.AreDateTimeComponentsValid(year, month, day, hour, minute, second, (int)millisecond)) return DateTime.MinValue;

			// The registers are taken as local time and converted to UTC. The catch still maps any
			// component set that validation let through but DateTime rejects (for example a second
			// of 60 or more, which a register value of 60000 or above produces) to
			// DateTime.MinValue.
			try { return new DateTime(year, month, day, hour, minute, second, (int)millisecond).ToUniversalTime(); }
			catch (ArgumentOutOfRangeException) { return DateTime.MinValue; }
		}

		/// <summary>Get timestamp value from six Modbus registers encoded in the Dallatia proprietary way.</summary>
		/// <param name="block">Data received from the device via Modbus protocol for either a read or a write holding registers transaction.</param>
		/// <param name="index">Zero-based index to the first item in <paramref name="block"/> which formats the timestamp.</param>
		/// <returns>
		/// Valid that represents the timestamp in a format exactly as it should be returned to UDF;
		/// <see cref="DateTime.MinValue"/> which represents a timestamp in a format that cannot be returned to the
		/// UDF (it is not within range) and it should be interpreted as a timestamp that is not valid and not available.
		/// </returns>
		public static DateTime GetDallatiaTimestamp(short[] block, int index)
		{
			// Same decoding as the list overload, written out again for short[]; a change to the
			// register layout must be made here too.
			int month = (int)Plugins.ModbusUtilities.GetUInt16(block, index);
			int day = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 1);
			int year = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 2);
			int hour = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 3);
			int minute = (int)Plugins.ModbusUtilities.GetUInt16(block, index + 4);
			uint millisecond = Plugins.ModbusUtilities.GetUInt16(block, index + 5);
			int second = (int)millisecond / 1000;
			millisecond = millisecond - ((uint)second * 1000);
			if (!Plugins.ModbusUtilities.AreDateTimeComponentsValid(year, month, day, hour, minute, second, (int)millisecond)) return DateTime.MinValue;

			try { return new DateTime(year, month, day, hour, minute, second, (int)millisecond).ToUniversalTime(); }
			catch (ArgumentOutOfRangeException) { return DateTime.MinValue; }
		}

		/// <summary>Store a UDF timestamp in six 16-bit Modbus registers.</summary>
		/// <param name="block">List of Modbus registers to write or receive data from the device.</param>
		/// <param name="index">Zero-based index in <paramref name="block"/> of first register that contains timestamp components encoded in the Dallatia proprietary way.</param>
		/// <param name="timestamp">Timestamp value which has already been unpacked from the UDF client software.</param>
		/// <returns>The number of Modbus registers which contain the encoded timestamp.</returns>
		public static int PackDallatiaTimestamp(ushort[] block, int index, DateTime timestamp)
		{
			return PackDallatiaTimestamp(new Plugins.ModbusList(block), index, timestamp);
		}

		/// <summary>Store a UDF timestamp in six 16-bit Modbus registers.</summary>
		/// <param name="map">List of Modbus registers to write or receive data from the device.</param>
		/// <param name="index">Zero-based index in <paramref name="map"/> of first register that contains timestamp components encoded in the Dallatia proprietary way.</param>
		/// <param name="timestamp">Timestamp value which has already been unpacked from the UDF client software.</param>
		/// <returns>The number of Modbus registers which contain the encoded timestamp.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="map"/> is null.</exception>
		public static int PackDallatiaTimestamp(Plugins.IModbusRegisterList map, int index, DateTime timestamp)
		{
			// Only the list itself is checked; the index range is left to the list's indexer.
			if (map == null) throw new ArgumentNullException("map");

			// base core protection functions use unsigned integer values from 1-based integer constants
			map[index] = (ushort)(timestamp.Month);
			// Components are written as they stand in timestamp, with no time zone conversion.
			map[index + 1] = (ushort)(timestamp.Day);
			// Full year value, not an offset.
			map[index + 2] = (ushort)(timestamp.Year);
			map[index + 3] = (ushort)(timestamp.Hour);
			map[index + 4] = (ushort)(timestamp.Minute);
			// Seconds and milliseconds share one register: 45 s 250 ms gives 45250. The largest
			// value, 59999, still fits in a ushort.
			map[index + 5] = (ushort)((timestamp.Second * 1000) + timestamp.Millisecond);
			// Always six registers, so callers can advance their index by the return value.
			return 6;
		}
	}
}
