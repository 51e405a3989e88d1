namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public interface IModbusRegisterList
    {
        /// <summary>
        /// Addresses are ushort, which limits them to 0 to 65535, while counts, distance and the
        /// indexer use int.
        /// </summary>
        ushort GetRegister(ushort address);

        ushort[] GetRegisters(ushort address, int numberOfRegisters);

        void MoveRegisters(ushort address, int numberOfRegisters, int distance);

        void SetRegister(ushort address, ushort value);

        void SetRegisters(ushort address, ushort[] values);

        /// <summary>
        /// Gets or sets an individual register's new value at the specified index.
        /// </summary>
        ushort this[int index] { get; set; }

        /// <summary>
        /// The capacity of the array.
        /// </summary>
        /// <remarks>
        /// Among other things, this can be used in conjunction with an indexer.
        /// </remarks>
        int Length { get; }
    }
}
