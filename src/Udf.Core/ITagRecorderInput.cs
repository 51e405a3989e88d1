namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// In a register block, two-word pairs start at even offsets from the block start: a four-value
    /// block holds pairs at 0 and 2, so index + 1 must stay inside the block. The count returned by
    /// GetNumberOfInputRegistersHandled lets the caller step past the inputs a block already
    /// covered.
    /// </summary>
    public interface ITagRecorderInput
    {
        /// <remarks>
        /// TagRecorder looks up the tag's <see cref="Block.PrimaryDataType"/> and
        /// chooses different methods to retrieve the value depending on if the plugin
        /// "handles" the block or not. If the plugin is not a custodian of the
        /// block, it can be trusted that the tag recorder is interested in the block's
        /// binary value regardless of the tag's data type.
        /// </remarks>
        bool HandlesDataLogs { get; }

        /// <returns>
        /// The number of <paramref name="recorderInputs">array</paramref> elements that were
        /// processed as part of the given block.
        /// </returns>
        int GetNumberOfInputRegistersHandled(ModbusRegisterId[] recorderInputs, int index);
        /// <param name="block">Either an array of values that contains numeric values
        /// each of which corresponds to a coil or discrete input and belong to the
        /// same ModbusPuzzlePiece instance, or it contains an even number of values,
        /// such as the output of Read Input Registers, in which case the first and
        /// second values and the third and fourth are "2 word" pairs that are joined
        /// to form a double precision floating point value.</param>
        /// <param name="index">The subscript at which the block of values begins.</param>
        double GetNumericFromBlock(short[] block, int index);
    }
}
