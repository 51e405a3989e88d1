using System.Globalization;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  A modbus segment has a range of registers given by its first register and the number of registers,
  ///  all of the same register class.
  ///</summary>
  public class ModbusRegisterSegment
  {
    ///<summary>
    ///  Stores register name after <see cref="RegisterName"/> has been called, and in that case
    ///  reuse the lazy register name, instead of resolving (looking up in tables) for each 
    ///  accesses.
    ///</summary>
    private string _lazyRegisterName;

    ///<summary>
    ///  A modbus register number, one more than the zero-based <see cref="RegisterAddress"/>.
    ///</summary>
    public int RegisterNumber { get; private set; }

    /// <summary>
    ///  The zero-based address of the first register of this segment.
    /// </summary>
    public ushort RegisterAddress => (ushort)(RegisterNumber - 1);

    /// <summary>
    ///   Count of registers allocated for this segment, where RegisterAddress and NumberRegisters jointly define the complete
    /// segment.
    /// </summary>
    public int NumberOfRegisters { get; private set; }

    ///<summary>
    ///  The class of the registers in this segment, invalid for an invalid segment.
    ///</summary>
    public ModbusPrimaryDataType RegisterClass { get; private set; }

    /// <summary>
    ///   Text representation of the first register of the segment.
    /// </summary>
    public string RegisterName
    {
      get
      {
        // Computed once on first access. Address and class have private setters set only by the
        // constructors, so the cached name cannot go stale.
        if (_lazyRegisterName == null)
        {
          _lazyRegisterName = ModbusUtilities.GetModbusRegisterName(RegisterAddress, RegisterClass);
        }
        return _lazyRegisterName;
      }
    }

    /// <summary>
    ///   Construct a register segment starting at a specific register (name) and proceeding for arbitrary length range.
    /// </summary>
    /// <param name="registerName"> (first) Register, such as R122, or HR1. </param>
    /// <param name="numberOfRegisters"> Amount of registers in this segment. </param>
    public ModbusRegisterSegment(string registerName, int numberOfRegisters)
    {
      // An unrecognised name leaves RegisterNumber and NumberOfRegisters at 0 and the class
      // Invalid, so callers must check RegisterClass.
      RegisterClass = ModbusUtilities.GetModbusRegisterType(registerName);
      if (RegisterClass != ModbusPrimaryDataType.Invalid)
      {
        RegisterNumber = ModbusUtilities.GetModbusRegisterNumber(registerName);
        NumberOfRegisters = numberOfRegisters;

        // The protocol maximum is 65536 registers.
        if (NumberOfRegisters > 65536)
        {
          // 65536 is the whole 16-bit address space. A larger count marks the segment Invalid
          // instead of throwing. Zero and negative counts pass unchecked.
          RegisterClass = ModbusPrimaryDataType.Invalid;
        }
      }
    }

    /// <summary>
    ///   Construct a register segment with zero-based address of first register and count of consecutive registers in the segment.
    /// </summary>
    /// <param name="registerAddress">Register address in the range [0-65535], inclusive both.</param>
    /// <param name="numberOfRegisters">Count of registers in the segment.</param>
    /// <param name="registerClass">The type of register addressed.</param>
    public ModbusRegisterSegment(ushort registerAddress, int numberOfRegisters, ModbusPrimaryDataType registerClass)
    {
      // RegisterNumber is an int, so address 65535 gives 65536 without overflow.
      RegisterNumber = registerAddress + 1;
      NumberOfRegisters = numberOfRegisters;
      RegisterClass = registerClass;

      // The protocol maximum is 65536 registers.
      if (NumberOfRegisters > 65536)
      {
        // Same limit and Invalid marking as the name-based constructor.
        RegisterClass = ModbusPrimaryDataType.Invalid;
      }
    }

    ///<summary>
    ///  Evaluate if the current register segment includes a certain register in its address space.
    ///</summary>
    ///<param name="register">The register to look for.</param>
    ///<returns>True if the register is of the same class and inside the address range of the segment.</returns>
    public bool Includes(ModbusRegisterId register)
    {
      // When the register class is different it can not be in 
      // the segment at any address, address space of registers are per type.
      if (RegisterClass != register.RegisterClass)
      {
        return false;
      }
      // Both sides compare as int, so the exclusive end cannot wrap. Address 10 with 5 registers
      // includes 10 through 14, and a segment at 65535 with 1 register ends at 65536.
      return register.Address >= RegisterAddress && register.Address < RegisterAddress + NumberOfRegisters;
    }

    ///<summary>
    ///  Print both first and last register in segment.
    ///</summary>
    ///<returns>Something like "I1-I5".</returns>
    public override string ToString()
    {
      // The last address is first + count - 1. For example, address 0 with 5 registers ends at
      // address 4.
      return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", RegisterName, new ModbusRegisterId((ushort)(RegisterAddress + NumberOfRegisters - 1), RegisterClass).Name);
    }
  }
}
