using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Describes the data type corresponding to a block so the host process knows how
    /// to process the resulting response.
    /// </summary>
    /// <remarks>
    /// This enumeration does not include diagnostics because those read via a
    /// different function contain both coils and input registers. In any case,
    /// diagnostics do not require conversion before sharing to the user interface.
    /// </remarks>
    public enum ModbusPrimaryDataType
    {
        /// <summary>
        /// Values equal the leading digit of a register name, so GetModbusRegisterType can cast
        /// registerName[0] - '0' directly. Changing them breaks that parsing.
        /// </summary>
        Coil = 0x00,
        DiscreteInput = 0x01,
        InputRegister = 0x03,
        HoldingRegister = 0x04,
        /// <summary>
        /// Alias with the same value as HoldingRegister; switches that handle HoldingRegister also
        /// handle this.
        /// </summary>
        PrimaryRegister = HoldingRegister,
        /// <summary>
        /// GetModbusRegisterName returns an empty name for Void and Unspecified and throws for
        /// Invalid.
        /// </summary>
        Void = 0xFD,
        Unspecified = 0xFE,
        Invalid = 0xFF
    }
}
