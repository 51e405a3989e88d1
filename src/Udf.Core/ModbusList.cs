using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  Plain address block is a block of registers, given by its start address and number of registers.
  ///</summary>
  [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Instances of the type will not be compared to each other")]
  public struct AddressBlock
  {
    ///<summary>
    ///  Address of first register in block.
    ///</summary>
    public ushort StartAddress { get; set; }

    /// <summary>
    ///   Number of registers within this block.
    /// </summary>
    public ushort NumberOfRegisters { get; set; }

    ///<summary>
    ///  Create a new block of registers, where the starting register address and the count
    ///  of registers is specific.
    ///</summary>
    ///<param name="startAddress">Address of first register included in this block.</param>
    ///<param name="numberOfRegisters">Number of registers this block contains.</param>
    public AddressBlock(ushort startAddress, ushort numberOfRegisters)
    {
      StartAddress = startAddress;
      NumberOfRegisters = numberOfRegisters;
    }
  }

  ///<summary>
  ///  One segment of modbus registers, i.e. a actual list of register values inside a block.
  ///</summary>
  [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
  public struct ModbusList : IModbusRegisterList
  {
    ///<summary>
    ///  The list of actual register values, not mapped to any addresses.
    ///</summary>
    private ushort[] _data;

    ///<summary>
    ///  Wrap a register list around data array.
    ///</summary>
    ///<param name="data">The register values.</param>
    public ModbusList(ushort[] data)
    {
      // The array is wrapped, not copied, so every write through this list changes the caller's
      // array. This is how the ushort[] overloads in ModbusUtilities fill their argument. Copies
      // of this struct share the same array.
      _data = data;
    }

    ///<summary>
    ///  Indexed get and set, index refer to position, which is non-mapped version of address range.
    ///</summary>
    public ushort this[int index]
    {
      get { return _data[index]; }
      set { _data[index] = value; }
    }

    ///<summary>
    ///  Amount of registers in the list.
    ///</summary>
    public int Length => _data.Length;

    ///<summary>
    ///  The register at an address, which is its position in the list.
    ///</summary>
    public ushort GetRegister(ushort address)
    {
      // The address is used directly as the array position, with no offset. An address past the
      // end throws IndexOutOfRangeException.
      return _data[address];
    }

    ///<summary>
    ///  A copy of consecutive registers from an address.
    ///</summary>
    public ushort[] GetRegisters(ushort address, int numberOfRegisters)
    {
      // GetBlock throws ArgumentException when the range does not lie inside the list.
      return ModbusUtilities.GetBlock(this, address, numberOfRegisters);
    }

    ///<summary>
    ///  Move consecutive registers from an address by a distance, see <see cref="ModbusUtilities.ShiftBlock"/>.
    ///</summary>
    public void MoveRegisters(ushort address, int numberOfRegisters, int distance)
    {
      // Registers left behind by the move keep their old values.
      ModbusUtilities.ShiftBlock(this, address, numberOfRegisters, distance);
    }

    ///<summary>
    ///  Set the register at an address.
    ///</summary>
    public void SetRegister(ushort address, ushort value)
    {
      _data[address] = value;
    }

    ///<summary>
    ///  Set consecutive registers from an address.
    ///</summary>
    public void SetRegisters(ushort address, ushort[] values)
    {
      // Throws when values does not fit between address and the end of the array.
      values.CopyTo(_data, address);
    }
  }
}
