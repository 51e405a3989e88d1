/*
 * Lists the outcome codes a plugin reports for device calls, stored as a 16-bit unsigned value.
 * Codes fall into bands with gaps between them: general states 0 to 8, errors 10 to 16,
 * communication status 31 to 35, Modbus exceptions 51 to 62, response faults 63 to 65 and other
 * outcomes 66 to 73.
 */
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Describes the various outcomes of a plugin's calling an <see cref="IDevice"/>
    /// method.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1027:MarkEnumsWithFlags",
        Justification="False positive.")]
    [SuppressMessage(
        "Microsoft.Design",
        "CA1028:EnumStorageShouldBeInt32",
        Justification="It is an interop contract type. It is serialized as a 16-bit integer. Keeping underlying type as a 16-bit prevents programming errors.")]
    public enum CompletionStatus : ushort
    {
        /// <summary>
        /// None is zero, the default of any unassigned field of this type, and is distinct from
        /// Okay.
        /// </summary>
        None = 0,
        Okay = 1,
        /// <summary>
        /// Good and Success share Okay's value 1, so formatting the number 1 may produce any of the
        /// three names.
        /// </summary>
        Good = Okay,
        Success = Okay,
        Unknown = 2,
        Disposing = 3,
        InProgress = 4,
        NotAvailable = 5,
        Uncertain = 6,
        PartialResult = 7,
        Warning = 8,
        ErrorDeviceSpecific = 10,
        ErrorDevice = 11,
        ErrorDriver = 12,
        ErrorSystemInternal = 13,
        ErrorInvalidRequestArguments = 14,
        ErrorNotImplemented = 15,
        ErrorDeviceMisconfigured = 16,
        CommStatusResponseTimeout = 31,
        CommStatusResponseBadPacket = 32,
        CommStatusResponseSiteNotConnected = 33,
        CommStatusResponseSiteNotResponding = 34,
        CommStatusResponseNone = 35,
        /// <summary>
        /// Each Modbus exception member equals 50 plus the standard Modbus exception code, e.g.
        /// IllegalDataAddress 52 = 50 + 2 and GatewayPathUnavailable 60 = 50 + 10; 59 has no
        /// member.
        /// </summary>
        ModbusExceptionIllegalFunction = 51,
        ModbusExceptionIllegalDataAddress = 52,
        ModbusExceptionIllegalDataValue = 53,
        ModbusExceptionSlaveDeviceFailure = 54,
        ModbusExceptionAcknowledge = 55,
        ModbusExceptionSlaveDeviceBusy = 56,
        ModbusExceptionNegativeAcknowledge = 57,
        ModbusExceptionMemoryParityError = 58,
        ModbusExceptionGatewayPathUnavailable = 60,
        ModbusExceptionGatewayTargetDeviceFailedToRespond = 61,
        ModbusExceptionUnknown = 62,
        ModbusResponseFunctionMismatch = 63,
        ModbusResponseUnexpectedLength = 64,
        ModbusResponseInvalid = 65,
        NotSupportedGeneral = 66,
        NotSupportedRequest = 67,
        INVALID_TAG_REQUEST = 68,
        RESPONSE_BLOCK_INCORRECT = 69,
        BadDevice = 70,
        RequestNotHandled = 71,
        NotOkay = 72,
        ErrorPluginInternal = 73
    }
}
