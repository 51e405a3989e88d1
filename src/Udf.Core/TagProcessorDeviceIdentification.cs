/*
 * Reads Modbus device identification for one tag. It builds a function 43/14 request from the
 * configured object ID, sends it, and turns the reply into either a bare status or a string
 * result. ReadValue just delegates to ReadDeviceIdentification. An ID of -1, which
 * Device.GetTagProcessor passes, asks for all objects and returns them as JSON. A single valid ID
 * returns that one object's text.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public class TagProcessorDeviceIdentification : TagProcessor
    {
        private int _objectId;
        #region constructor
        public TagProcessorDeviceIdentification(string tag, int objectId) : base(tag)
        {
            _objectId = objectId;
        }
        #endregion
        #region overrides
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            return ReadDeviceIdentification(device);
        }

        public override ResultFromPlugin ReadDeviceIdentification(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Valid IDs are -1 and 0 to 255, minus the 0x07–0x7F block. For example, 5 and 0x80
            // pass, while 0x10 and -2 are rejected before anything is sent.
            if (_objectId < -1 ||
                _objectId > byte.MaxValue ||
                (_objectId >= 0x7 && _objectId <= 0x7F)) // reserved-for-future using
            {
                return new ResultFromPluginJustStatus(CompletionStatus.INVALID_TAG_REQUEST);
            }

            // For -1, the request asks for object 0 with code 0x1, the basic stream. For an ID
            // such as 5, it asks for object 5 with code 0x4, one specific object.
            bool readAllObjects = _objectId < 0;
            byte objectId = (byte)(readAllObjects ? 0 : _objectId);
            byte readDeviceIdCode = (byte)(readAllObjects ? 0x1 : 0x4);
            var request = new RequestFromPluginModbusVerbatim(new byte[]
                { 43, // encapsulated interface transport
                    14, // read device identification
                    readDeviceIdCode,
                    objectId });
            ResultToPlugin result = device.Send(request);
            ResultFromPlugin resultFromPlugin;
            CompletionStatus status = result.Status;
            if (status != CompletionStatus.Okay)
            {
                resultFromPlugin = new ResultFromPluginJustStatus(status);
            }
            else
            {
                // The parser reports problems through status. Any parse failure is reported as
                // RESPONSE_BLOCK_INCORRECT, not as the parser's own status.
                IDictionary<byte, object> idObjects =
                    ModbusUtilities.ProcessFC4314Response((result as ResultToPluginBytes).Value, ref status);
                if (status != CompletionStatus.Okay)
                {
                    resultFromPlugin = new ResultFromPluginJustStatus(CompletionStatus.RESPONSE_BLOCK_INCORRECT);
                }
                else
                {
                    // A single-object read must yield exactly one object, or the reply is treated
                    // as malformed.
                    if (!readAllObjects && idObjects.Count != 1)
                    {
                        resultFromPlugin = new ResultFromPluginJustStatus(CompletionStatus.RESPONSE_BLOCK_INCORRECT);
                    }
                    else
                    {
                        resultFromPlugin = new ResultFromPluginString(status,
                            readAllObjects
                                ? ModbusUtilities.WriteFC4314ResponseAsJson(idObjects)
                                : ModbusUtilities.WriteFC4314Response(idObjects, true));
                    }
                }
            }
            return resultFromPlugin;
        }
        #endregion
    }
}
