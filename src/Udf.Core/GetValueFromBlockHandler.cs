namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Represents the method that converts a block of Modbus values to a <see
    /// cref="ResultFromPlugin"/>.
    /// </summary>
    /// <param name="registers">Contains the Modbus registers read from a device.
    /// The values are in the same format as they appear on the wire.</param>
    /// <param name="index">The subscript at which the block of values begins.</param>
    /// <returns>The result of decoding the block of registers.</returns>
    public delegate ResultFromPlugin GetValueFromBlockHandler(ResultToPlugin registers, int index);
}
