namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Handles the Modbus request for reading of scattered registers, all
    /// Modbus responses associated with it, and finally puts output to
    /// <see cref="ResultFromPlugin"/>.
    /// </summary>
    public class TagScatteredReadValue : TagProcessor, ITagRecorderInput
    {
        private ushort[] _registers;
        private bool _handlesDataLogs;
        private GetValueFromBlockHandler _getValueFromBlock;

        #region constructors
        /// <summary>
        /// Initializes an instance of <see cref="TagScatteredReadValue"/> class.
        /// </summary>
        /// <param name="tag">
        /// Tag name.</param>
        /// <param name="registers">
        /// Indicates the register array specified explicitly. They are specified
        /// as strings, for example "400003". The all therefore must transformed with
        /// <see cref="ModbusRegisterId.ModbusRegisterId(string)"/> before the plugin is operational.</param>
        /// <param name="getValueFromBlock">
        /// Provides a callback to convert a read block into a meaningful value.</param>
        public TagScatteredReadValue(string tag, string[] registers, GetValueFromBlockHandler getValueFromBlock,
            bool handlesDataLogs)
            : base(tag)
        {
            _getValueFromBlock = getValueFromBlock;
            _handlesDataLogs = handlesDataLogs;
            // A null array gives zero registers. Only the numeric Address of each parsed string is
            // kept.
            _registers = new ushort[registers == null ? 0 : registers.Length];
            for (int i = 0; i < _registers.Length; i++)
            {
                _registers[i] = new ModbusRegisterId(registers[i]).Address;
            }
        }
        /// <summary>
        /// Initializes an instance of <see cref="TagScatteredReadValue"/> class.
        /// </summary>
        /// <param name="tag">Tag name.</param>
        /// <param name="registers">This is an array of Modbus addresses to read, combined into
        /// a scattered array.</param>
        /// <param name="getValueFromBlock">Provides a callback to convert a read block into a meaningful value.</param>
        /// <param name="handlesDataLogs">Specifies whether the tag processor may handle data logs.</param>
        public TagScatteredReadValue(string tag, ushort[] registers, GetValueFromBlockHandler getValueFromBlock,
            bool handlesDataLogs)
            : base(tag)
        {
            _getValueFromBlock = getValueFromBlock;
            _handlesDataLogs = handlesDataLogs;
            // The caller's array is stored by reference, so later changes to it by the caller
            // change what ReadValue sends.
            _registers = registers == null ? new ushort[0] : registers;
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
            // Without a converter the device is never contacted, and the result reports an invalid
            // tag request instead.
            if (_getValueFromBlock == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.INVALID_TAG_REQUEST);
            }
            ResultToPlugin response = device.Send(new RequestFromPluginModbusRead(_registers));
            // Conversion starts at offset 0 because the response holds exactly the registers in
            // _registers.
            return _getValueFromBlock(response, 0);
        }
        /// <summary>See definition of <see cref="ITagRecorderInput.HandlesDataLogs"/>.</summary>
        public bool HandlesDataLogs { get { return _handlesDataLogs; } }
        /// <summary>See definition of <see cref="ITagRecorderInput.GetNumericFromBlock"/>.</summary>
        public double GetNumericFromBlock(short[] block, int index)
        {
            // The recorder block is wrapped as a successful register result so the same converter
            // serves live reads and data logs. Any result that is not a double comes back as NaN.
            ResultFromPluginDouble result = _getValueFromBlock(new ResultToPluginRegisters(CompletionStatus.Okay, block),
                index) as ResultFromPluginDouble;
            return result == null ? double.NaN : result.Value;
        }
        /// <summary>See definition of <see cref="ITagRecorderInput.GetNumberOfInputRegistersHandled"/>.</summary>
        public int GetNumberOfInputRegistersHandled(ModbusRegisterId[] recorderInputs, int index)
        {
            int numHandled = 0;
            // All or nothing: the count is returned only when every register matches
            // recorderInputs in order from index. A mismatch, or running past the end, gives 0.
            // Example: registers {10, 11} against input addresses {5, 10, 11} gives 2 at index 1
            // and 0 at index 2.
            if (HandlesDataLogs && _registers != null)
            {
                numHandled = _registers.Length;
                for (int i = 0; i < _registers.Length; i++)
                {
                    if (i + index >= recorderInputs.Length ||
                        _registers[i] != recorderInputs[i + index].Address)
                    {
                        numHandled = 0;
                        break;
                    }
                }
            }
            return numHandled;
        }
    }
}
