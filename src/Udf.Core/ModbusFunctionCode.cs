namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Modbus function codes that the plugins validate responses for.
    /// </summary>
    public enum ModbusFunctionCode : byte
    {
        /// <summary>
        /// Values are the Modbus function codes. ValidateFunctionSpecificResponse applies length
        /// checks only to these two.
        /// </summary>
        ReadHoldingRegister = 3,
        ReadInputRegister = 4
    }
}
