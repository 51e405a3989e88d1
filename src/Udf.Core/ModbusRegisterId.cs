namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  Identifies one Modbus register by its zero-based address and its register class.
  ///</summary>
  public class ModbusRegisterId
  {
    ///<summary>
    ///  The zero-based address of the register.
    ///</summary>
    public ushort Address { get; private set; }

    ///<summary>
    ///  The class of the register, invalid for an invalid register name.
    ///</summary>
    public ModbusPrimaryDataType RegisterClass { get; private set; }

    ///<summary>
    ///  Text representation of the register, such as 400001.
    ///</summary>
    public string Name
    {
      // Throws ArgumentException when RegisterClass is Invalid, as it is for an id built from a
      // name that failed to parse.
      get { return ModbusUtilities.GetModbusRegisterName(Address, RegisterClass); }
    }

    ///<summary>
    ///  Construct a register id from a register name, such as 400001.
    ///</summary>
    ///<param name="registerName">Register name: the register class digit followed by the register number.</param>
    public ModbusRegisterId(string registerName)
    {
      // An invalid name leaves Address at 0 and RegisterClass at Invalid instead of throwing, so
      // callers must check RegisterClass.
      RegisterClass = ModbusUtilities.GetModbusRegisterType(registerName);
      if (RegisterClass != ModbusPrimaryDataType.Invalid)
      {
        // Address is the register number minus one, so "400001" gives 0 and "465536" gives 65535.
        Address = ModbusUtilities.GetModbusRegisterAddress(registerName);
      }
    }

    ///<summary>
    ///  Construct a register id from a zero-based address and a register class.
    ///</summary>
    ///<param name="address">Register address in the range [0-65535], inclusive both.</param>
    ///<param name="registerClass">The type of register addressed.</param>
    public ModbusRegisterId(ushort address, ModbusPrimaryDataType registerClass)
    {
      // Any class value is accepted here; Name throws later if the class is Invalid or not a known
      // member.
      Address = address;
      RegisterClass = registerClass;
    }
  }
}
