namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Handles the Modbus request, all Modbus responses associated with
    /// it, and finally puts output to <see cref="ResultFromPlugin"/>.
    /// </summary>
    public class TagModbusBlockValue : TagProcessor, ITagRecorderInput
    {
        private bool _handlesDataLogs;
        private GetValueFromBlockHandler _getValueFromBlock;
        private SetValueToBlockHandler _setValueToBlock;
        /// <summary>
        /// See definition of <see cref="ModbusRegisterSegment"/>.
        /// </summary>
        public ModbusRegisterSegment RegisterBlock { get; private set; }
        #region constructors
        /// <summary>
        /// Initializes an instance of <see cref="TagModbusBlockValue"/> class.
        /// </summary>
        /// <param name="tag">Tag name.</param>
        /// <param name="register">Indicates a register that contains the value of interest.
        /// It starts with one of the characters 4, 3, 1, 0 if it follows a recommended formatting</param>
        /// <param name="numberOfRegisters">This is a number of registers to read and to send to
        /// the registered callback objects.</param>
        /// <param name="getValueFromBlock">Provides a callback to convert a read block into a meaningful value.</param>
        /// <param name="setValueToBlock">Provides a callback to transform a command into a sequence of bytes to
        /// write to the device.</param>
        /// <param name="handlesDataLogs">Specifies whether the tag processor may handle data logs.</param>
        public TagModbusBlockValue(string tag, string register, ushort numberOfRegisters,
            GetValueFromBlockHandler getValueFromBlock, SetValueToBlockHandler setValueToBlock,
            bool handlesDataLogs)
            : base(tag)
        {
            RegisterBlock = new ModbusRegisterSegment(register, numberOfRegisters);
            // Either callback may be null; ReadValue and the write methods then answer
            // INVALID_TAG_REQUEST and send nothing.
            _getValueFromBlock = getValueFromBlock;
            _setValueToBlock = setValueToBlock;
            _handlesDataLogs = handlesDataLogs;
        }
        /// <summary>
        /// Initializes an instance of <see cref="TagModbusBlockValue"/> class.
        /// </summary>
        /// <param name="tag">Tag name.</param>
        /// <param name="registerClass">This is an enum that distinguishes register addresses
        /// that might coincide across different register classes.</param>
        /// <param name="registerAddress">Indicates a register that contains the value of interest.
        /// It starts with one of the characters 4, 3, 1, 0 if it follows a recommended formatting</param>
        /// <param name="numberOfRegisters">This is a number of registers to read and to send to
        /// the registered callback objects.</param>
        /// <param name="getValueFromBlock">Provides a callback to convert a read block into a meaningful value.</param>
        /// <param name="setValueToBlock">Provides a callback to transform a command into a sequence of bytes to
        /// write to the device.</param>
        /// <param name="handlesDataLogs">Specifies whether the tag processor may handle data logs.</param>
        public TagModbusBlockValue(string tag, ModbusPrimaryDataType registerClass,
            ushort registerAddress, ushort numberOfRegisters,
            GetValueFromBlockHandler getValueFromBlock, SetValueToBlockHandler setValueToBlock,
            bool handlesDataLogs)
            : base(tag)
        {
            RegisterBlock = new ModbusRegisterSegment(registerAddress, numberOfRegisters,
                registerClass);
            _getValueFromBlock = getValueFromBlock;
            _setValueToBlock = setValueToBlock;
            _handlesDataLogs = handlesDataLogs;
        }
        #endregion
        /// <summary>
        /// Represents an operation of reading a block of registers from an HRed device.
        /// </summary>
        /// <param name="device">Meter server or a device attached with a serial port
        /// that can produce Modbus responses.</param>
        /// <returns>The result of a read operation.</returns>
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            if (_getValueFromBlock == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.INVALID_TAG_REQUEST);
            }
            // The read always covers the whole segment. The callback gets index 0, so it parses
            // from the first register of the reply.
            ResultToPlugin response = device.Send(
                new RequestFromPluginModbusRead(RegisterBlock.RegisterClass,
                RegisterBlock.RegisterAddress, (ushort)RegisterBlock.NumberOfRegisters));
            // Whatever the callback returns is passed on unchanged, so the callback also decides
            // how a failed reply status is reported.
            return _getValueFromBlock(response, 0);
        }
        /// <summary>
        /// Represents an operation of writing a block of registers to an HRed device.
        /// </summary>
        /// <param name="device">Meter server or a device attached with a serial port
        /// that can support writing registers</param>
        /// <param name="value">The value that should be written. It is also passed
        /// to the registered callback <see cref="SetValueToBlockHandler"/>.</param>
        /// <param name="user">User name of the current agent</param>
        /// <param name="password">Password of the currrent user (may be <c>null</c>,
        /// it is passed to the plugin exactly as it is communicated to the agent)</param>
        /// <returns>Result of the write operation which conveys the communication
        /// status - if any output was present it is treated as a communication error
        /// in this case (only success or failure is recognized - variant replies are
        /// not accounted for).</returns>
        public override ResultFromPlugin WriteValue(IDevice device, double value, string user, string password)
        {
            if (_setValueToBlock == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.INVALID_TAG_REQUEST);
            }
            bool requiresResponse, requiresConfirmation;
            // The callback sets, through the out flags, whether the send waits for a response and
            // whether it waits for confirmation.
            RequestFromPluginModbusWrite modbusWriteRequest = _setValueToBlock(out requiresResponse, out requiresConfirmation,
                value, RegisterBlock, user, password);
            ResultToPlugin response = device.Send(requiresResponse, requiresConfirmation, modbusWriteRequest);
            // Only the reply status is passed on; any payload in the reply is dropped.
            return new ResultFromPluginJustStatus(response.Status);
        }
        /// <summary>
        /// Represents an operation of writing a block of registers to an HRed device.
        /// </summary>
        /// <param name="device">Meter server or a device attached with a serial port
        /// that can support writing registers</param>
        /// <param name="value">The value that should be written. It is also passed
        /// to the registered callback <see cref="SetValueToBlockHandler"/>.</param>
        /// <param name="user">User name of the current agent</param>
        /// <param name="password">Password of the currrent user (may be <c>null</c>,
        /// it is passed to the plugin exactly as it is communicated to the agent)</param>
        /// <returns>Result of the write operation which conveys the communication
        /// status - if any output was present it is treated as a communication error
        /// in this case (only success or failure is recognized - variant replies are
        /// not accounted for).</returns>
        public override ResultFromPlugin WriteString(IDevice device, string value, string user, string password)
        {
            if (_setValueToBlock == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.INVALID_TAG_REQUEST);
            }
            bool requiresResponse, requiresConfirmation;
            // The string overload of the callback signals that it could not build a write by
            // returning null. That is reported as an invalid tag request and nothing is sent.
            RequestFromPluginModbusWrite modbusWriteRequest = _setValueToBlock(out requiresResponse, out requiresConfirmation,
                value, RegisterBlock, user, password);
            if (modbusWriteRequest == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.INVALID_TAG_REQUEST);
            }
            ResultToPlugin response = device.Send(requiresResponse, requiresConfirmation, modbusWriteRequest);
            return new ResultFromPluginJustStatus(response.Status);
        }
        /// <summary>See definition of <see cref="ITagRecorderInput.HandlesDataLogs"/>.</summary>
        public bool HandlesDataLogs { get { return _handlesDataLogs; } }
        /// <summary>See definition of <see cref="ITagRecorderInput.GetNumericFromBlock"/>.</summary>
        public double GetNumericFromBlock(short[] block, int index)
        {
            // Logged blocks are wrapped as an Okay register result. This lets the same callback
            // that parses live reads parse recorder data, with index selecting where in the block
            // to start.
            ResultFromPluginDouble result = _getValueFromBlock(new ResultToPluginRegisters(CompletionStatus.Okay, block),
                index) as ResultFromPluginDouble;
            // A callback result that is not a double (a status only, a string, or null) becomes
            // NaN.
            return result == null ? double.NaN : result.Value;
        }
        /// <summary>See definition of <see cref="ITagRecorderInput.GetNumberOfInputRegistersHandled"/>.</summary>
        public int GetNumberOfInputRegistersHandled(ModbusRegisterId[] recorderInputs, int index)
        {
            // Counts how many consecutive recorder inputs from index this tag covers. The answer
            // is either the full register count or 0, never a partial count.
            int numHandled = 0;
            // Only a data-log tag whose first register matches the input at index, by both address
            // and class, can claim anything.
            if (HandlesDataLogs &&
                RegisterBlock.RegisterAddress == recorderInputs[index].Address &&
                RegisterBlock.RegisterClass == recorderInputs[index].RegisterClass)
            {
                numHandled = RegisterBlock.NumberOfRegisters;
                ushort firstRegisterNumber = RegisterBlock.RegisterAddress;
                // Each following input must hold the next address in the same class. For example,
                // a 3-register block at 100 needs inputs 100, 101 and 102 at index, index+1 and
                // index+2.
                for (int i = index + 1; i < index + numHandled; i++)
                {
                    // Running past the array end, an address gap or a class change voids the whole
                    // claim.
                    if (i < recorderInputs.Length &&
                        recorderInputs[i].Address == ++firstRegisterNumber &&
                        recorderInputs[i].RegisterClass == RegisterBlock.RegisterClass)
                    {
                        continue;
                    }
                    numHandled = 0;
                    break;
                }
            }
            return numHandled;
        }
    }
}
