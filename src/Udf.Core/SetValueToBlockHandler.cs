namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Represents a set of algorithms that know how to convert values into a sequence
    /// of Modbus register values.
    /// </summary>
    /// <param name="startWithSetImmediate">When true, implies that the request to be
    /// generated will overlap two pages in HOTWIRE MEMORY. Because the PORTCFG (i.e.,
    /// PORTCONFIG SESSIONTERM) setting might not be set to cross-boundary
    /// packets, a pair of SET ADDRESS (page - 1 Modbus) & (page + 1 Modbus) +
    /// IMMEDIATE commands will be sent.</param>
    /// <param name="endWithSetImmediate">See the description for <paramref
    /// name="startWithSetImmediate"/>.</param>
    /// <param name="stringOrDouble">When <see cref="Block.PrimaryDataType"/> is <see
    /// cref="ModbusPrimaryDataType.HoldingRegister"/>, receives output from the <see
    /// cref="GetValueFromBlockHandler"/> delegate, and is expected to contain zero
    /// one, or many <see cref="double"/> values. When <see
    /// cref="Block.PrimaryDataType"/> is <see cref="ModbusPrimaryDataType.Coil"/>,
    /// receives output from the <see cref="GetValueFromBlockHandler"/> delegate, and is
    /// expected to contain a single <see cref="bool"/> value. Implementations have
    /// broad discretion regarding how they share state between the <see
    /// cref="GetValueFromBlockHandler"/> and <see cref="SetValueToBlockHandler"/>
    /// delegates.</param>
    /// <param name="registerBlock">The array of registers into which the value is to be
    /// translated and used to populate <see
    /// cref="RequestFromPluginModbusWrite.Bytes"/>.</param>
    /// <returns>A populated Modbus Write request.</returns>
    /// <remarks>
    /// <para>The <see cref="ModbusRegisterId.DeviceResourceId"/> indicates the highest
    /// state number in which the information is visible to the user. The host process
    /// is free to access the encompassed resources associated with lower state numbers
    /// regardless of this value. For example, setting thresholds (part of GFD1, 2, and
    /// 3) can be performed regardless of whether PTL is complete or not. Likewise,
    /// viewing the raw state information is possible in any state.</para>
    /// <h4>IMPORTANT: General Guidance for Protective Equipment</h4>
    /// <para><strong>The following DeviceResourceId values cannot be sent when PTL is
    /// complete; instead, they must be sent when the devices reports that PTL is
    /// incomplete. In other words, the host process should ensure the value of the
    /// PTLGENERAL resource is false before sending any DeviceResourceId represented by
    /// this list:</strong></para>
    /// <list type="bullet">
    /// <item><description><see cref="ModbusDeviceResourceId.Leda1"/></description></item>
    /// <item><description><see cref="ModbusDeviceResourceId.Leda2"/></description></item>
    /// <item><description><see cref="ModbusDeviceResourceId.PtlGeneral"/></description></item>
    /// </list>
    /// <para><strong>The following DeviceResourceId values cannot be sent when PTL is
    /// incomplete; instead, they must be sent when the devices reports that PTL is
    /// complete:</strong></para>
    /// <list type="bullet">
    /// <item><description><see cref="ModbusDeviceResourceId.T87AllowUnrestrictedControl"/></description></item>
    /// <item><description><see cref="ModbusDeviceResourceId.Gfd4Reset"/></description></item>
    /// <item><description><see cref="ModbusDeviceResourceId.GfD4Test"/></description></item>
    /// <item><description><see cref="ModbusDeviceResourceId.OutputU03"/></description></item> 
    /// </list>
    /// <para>In addition, implementations should prevent the user from writing to Output
    /// U03 in an incomplete PTL state at all, and for certain devices and builds,
    /// prevent the USER from writing it (by some method as yet undefined).</para>
    /// </remarks>
    public delegate RequestFromPluginModbusWrite SetValueToBlockHandler(out bool startWithSetImmediate, out bool endWithSetImmediate, object stringOrDouble, ModbusRegisterSegment registerBlock, string user, string password);
}
