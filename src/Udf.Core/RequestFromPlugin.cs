using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    ///   Represents a set of hardware requests bundled together to be executed by a Session.
    /// </summary>
    public class RequestSetFromPlugin : StatementExchangeUnit
    {
        /// <summary>
        ///   Gets or sets a value indicating whether the set is carrying a pretty unusual
        ///   an immediate_set command up into the plugin.
        /// </summary>
        public bool StartWithSetImmediate { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether the set is carrying a pretty unusual
        ///   an immediate_set command out of the plugin.
        /// </summary>
        public bool EndWithSetImmediate { get; set; }

        /// <summary>
        ///   Gets or sets an array of element requests.
        /// </summary>
        public RequestFromPlugin[] Requests { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="requests">
        ///    Requests included in the set.
        /// </param>
        public RequestSetFromPlugin(RequestFromPlugin[] requests)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestSetFromPlugin, 0)
        {
            // The array is stored as given, not copied, so later changes the caller makes to its
            // elements show up in the set.
            this.StartWithSetImmediate = false;
            this.EndWithSetImmediate = false;
            this.Requests = requests;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        internal RequestSetFromPlugin(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // The two flags are read in the order Serialize writes them, start before end, after
            // the base header.
            this.StartWithSetImmediate = binaryReader.ReadBoolean();
            this.EndWithSetImmediate = binaryReader.ReadBoolean();
            // The request count is a ushort, and each request that follows carries its own token
            // id for RequestFromPlugin.Deserialize.
            var count = binaryReader.ReadUInt16();
            this.Requests = new RequestFromPlugin[count];
            for (var index = 0; index < count; index++)
            {
                // An element is null when its token id has no case in
                // RequestFromPlugin.Deserialize.
                this.Requests[index] = RequestFromPlugin.Deserialize(binaryReader);
            }
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            // Field order must mirror the BinaryReader constructor: the base header first, then
            // the two flags, the request count, and finally each request with its own leading
            // token id.
            base.Serialize(binaryWriter);
            binaryWriter.Write(this.StartWithSetImmediate);
            binaryWriter.Write(this.EndWithSetImmediate);
            // The count travels as a ushort, so a set must hold at most 65535 requests for the
            // reader to find exactly the requests that follow. Requests must not be null by the
            // time this runs.
            binaryWriter.Write((ushort)this.Requests.Length);
            foreach (var request in this.Requests)
            {
                request.Serialize(binaryWriter);
            }
        }

        /// <summary>
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            // With statement id 17, a set with the start flag and two requests prints as {17
            // (StartWithSetImmediate)[{?pld},{?rfl 1 2 3}]}. The flags are followed directly by
            // '[' with no separator.
            var sb = new StringBuilder();

            sb.Append('{');

            sb.Append(this.StatementId);
            sb.Append(' ');

            if (this.StartWithSetImmediate)
            {
                sb.Append("(StartWithSetImmediate)");
            }

            if (this.EndWithSetImmediate)
            {
                sb.Append("(EndWithSetImmediate)");
            }

            sb.Append('[');
            for (var index = 0; index < this.Requests.Length; index++)
            {
                sb.Append(this.Requests[index].ToDiagnosticString());
                // Commas go only between elements, never after the last one.
                if (index < this.Requests.Length - 1)
                {
                    sb.Append(',');
                }
            }

            sb.Append(']');

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents an common base for all requests from plugin to SCADA server.
    /// </summary>
    public abstract class RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the ID of the tipe.
        /// </summary>
        public StatementExchangeUnit.SerializationClassTokenId TokenId { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="tokenId">
        ///   The ID of the type.
        /// </param>
        protected RequestFromPlugin(StatementExchangeUnit.SerializationClassTokenId tokenId)
        {
            this.TokenId = tokenId;
        }

        /// <summary>
        ///   Initializes an instance of this class without setting the ID of the type.
        /// </summary>
        protected RequestFromPlugin()
        {
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public virtual void Serialize(BinaryWriter binaryWriter)
        {
            // The token id always comes first on the wire because Deserialize reads it before
            // choosing a type. Every override must call this before writing its own fields.
            binaryWriter.Write((ushort)this.TokenId);
        }

        /// <summary>
        ///   Instantiates a request from plugin of the correct type from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        /// <returns>
        ///   The initialized object of a correct type, or null when unable to instantiate one.
        /// </returns>
        public static RequestFromPlugin Deserialize(BinaryReader binaryReader)
        {
            RequestFromPlugin result = null;
            // The token id is consumed here, so every deserializing constructor starts reading at
            // the first field after it. An id with no case below yields null rather than an
            // exception, and none of that request's body is read.
            var id = (StatementExchangeUnit.SerializationClassTokenId)binaryReader.ReadUInt16();
            switch (id)
            {
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusRead:
                    result = new RequestFromPluginModbusRead(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginPingPayload:
                    result = new RequestFromPluginPingPayload(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusVerbatim:
                    result = new RequestFromPluginModbusVerbatim(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusFileRead:
                    result = new RequestFromPluginModbusFileRead(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginInfoQuery:
                    result = new RequestFromPluginInfoQuery(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusWrite:
                    result = new RequestFromPluginModbusWrite(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginLogInfo:
                    result = new RequestFromPluginLogInfo(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginUnstructured:
                    result = new RequestFromPluginUnstructured(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginNativeRead:
                    result = new RequestFromPluginNativeRead(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusBinaryRead:
                    result = new RequestFromPluginModbusBinaryRead(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusBinaryWrite:
                    result = new RequestFromPluginModbusBinaryWrite(binaryReader);
                    break;
            }

            if (result != null)
            {
                // The deserializing constructors use the parameterless base constructor, which
                // leaves TokenId unset, so it is filled in here from the id just read. Without
                // this step a deserialized request would write the default token value when
                // serialized again.
                result.TokenId = id;
            }

            return result;
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public abstract string ToDiagnosticString();
    }

    /// <summary>
    ///    Represents a request carrying a ping payload.
    /// </summary>
    internal class RequestFromPluginPingPayload : RequestFromPlugin
    {
        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        public RequestFromPluginPingPayload()
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginPingPayload)
        {
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "binaryReader", Justification = "Is used for distinguishing from the other constructor in a consistent with other request types.")]
        internal RequestFromPluginPingPayload(BinaryReader binaryReader)
        {
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            // This request has no body. Only the token id written by the base is on the wire,
            // which is why the reading constructor consumes nothing.
            return "{?pld}";
        }
    }

    /// <summary>
    ///    Represents a request from plugin with the specific parameters for reading from the Modbus device.
    /// </summary>
    public class RequestFromPluginModbusRead : RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the regsiter class according to ModbusMaster.ReadFoo naming.
        /// </summary>
        public ModbusPrimaryDataType RegisterClass { get; set; }

        /// <summary>
        ///   Gets or sets the register reading ranges.
        /// </summary>
        public AddressBlock[] Blocks { get; set; }

        /// <summary>
        ///   Gets the total number of registers.
        /// </summary>
        public uint RegisterCount
        {
            get
            {
                // Summed in a uint. For example, blocks (10, 3) and (20, 2) give 5. Even 65535
                // blocks of 65535 registers each (4,294,836,225) stays within uint range.
                uint count = 0;
                foreach (var block in this.Blocks)
                {
                    count += block.NumberOfRegisters;
                }

                return count;
            }
        }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="registerClass">
        ///   The code designating Holding Register or Discrete Input.
        /// </param>
        /// <param name="firstRegisterAddress">
        ///   The 1-based address of the first register to read. The plugin will translate it into the addres encoded into the 0-based wire protocol.
        /// </param>
        /// <param name="numberOfRegisters">
        ///   The number of registers intended to read.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading contiguous registers from a device.
        /// </remarks>
        public RequestFromPluginModbusRead(
            ModbusPrimaryDataType registerClass,
            ushort firstRegisterAddress,
            ushort numberOfRegisters)
            : this(registerClass, new AddressBlock[] { new AddressBlock(firstRegisterAddress, numberOfRegisters) })
        {
        }

        /// <summary>
        ///   Initializes an instance of this class using default register class Holding Register.
        /// </summary>
        /// <param name="firstRegisterAddress">
        ///   The 1-based address of the first register to read. The plugin will translate it into the addres encoded into the 0-based wire protocol.
        /// </param>
        /// <param name="numberOfRegisters">
        ///   The number of registers intended to read.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading contiguous registers from a device
        ///   using default register class Holding Register.
        /// </remarks>
        public RequestFromPluginModbusRead(
            ushort firstRegisterAddress,
            ushort numberOfRegisters)
            : this(ModbusPrimaryDataType.HoldingRegister, firstRegisterAddress, numberOfRegisters)
        {
        }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="registerClass">
        ///    The code designating Holding Register or Discrete Input.
        /// </param>
        /// <param name="addresses">
        ///   The addresses of registers.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading registers from a device by their individual addresses;
        ///   consecutive addresses are grouped into blocks.
        /// </remarks>
        public RequestFromPluginModbusRead(
            ModbusPrimaryDataType registerClass,
            ushort[] addresses)
            : this(registerClass, Array.Empty<AddressBlock>())
        {
            // Addresses that rise by exactly one merge into one block; anything else starts a new
            // block. Input order is kept and nothing is sorted. For example {5, 6, 7, 10, 11}
            // gives (5, 3) and (10, 2), {7, 6} gives (7, 1) and (6, 1), and a repeated address
            // such as {5, 5} gives two blocks of one. An empty array leaves Blocks empty.
            var blocks = new System.Collections.Generic.List<AddressBlock>();
            if (addresses.Length > 0)
            {
                var count = (ushort)1;
                var start = addresses[0];
                var prev = start;
                for (int index = 1; index < addresses.Length; index++)
                {
                    var current = addresses[index];
                    // prev + 1 is computed as int, so 65535 followed by 0 is not treated as
                    // consecutive.
                    if (current == prev + 1)
                    {
                        count++;
                    }
                    else
                    {
                        blocks.Add(new AddressBlock(start, count));
                        start = current;
                        count = 1;
                    }

                    prev = current;
                }

                blocks.Add(new AddressBlock(start, count));
            }

            // Replaces the empty block array that the chained constructor stored.
            this.Blocks = blocks.ToArray();
        }

        /// <summary>
        ///   Initializes an instance of this class using default register class Holding Register.
        /// </summary>
        /// <param name="addresses">
        ///   The addresses of registers.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading registers from a device by their individual addresses
        ///   using default register class Holding Register.
        /// </remarks>
        public RequestFromPluginModbusRead(
            ushort[] addresses)
            : this(ModbusPrimaryDataType.HoldingRegister, addresses)
        {
        }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="registerClass">
        ///    The code designating Holding Register or Discrete Input.
        /// </param>
        /// <param name="registerAddress">
        ///   The 1-based address of the register to read. The plugin will translate it into the addres encoded into the 0-based wire protocol.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading a single register from a device.
        /// </remarks>
        public RequestFromPluginModbusRead(
            ModbusPrimaryDataType registerClass,
            ushort registerAddress)
            : this(registerClass, registerAddress, 1)
        {
        }

        /// <summary>
        ///   Initializes an instance of this class using default register class Holding Register.
        /// </summary>
        /// <param name="registerAddress">
        ///   The 1-based address of the register to read. The plugin will translate it into the addres encoded into the 0-based wire protocol.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading a single register from a device
        ///   using default register class Holding Register.
        /// </remarks>
        public RequestFromPluginModbusRead(
            ushort registerAddress)
            : this(registerAddress, 1)
        {
        }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="registerClass">
        ///    The code designating Holding Register or Discrete Input.
        /// </param>
        /// <param name="blocks">
        ///   The addresses of registers.
        /// </param>
        protected RequestFromPluginModbusRead(
            ModbusPrimaryDataType registerClass,
            params AddressBlock[] blocks)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusRead)
        {
            // The block array is stored as given, so a caller that passes an array keeps sharing
            // it with this request.
            this.RegisterClass = registerClass;
            this.Blocks = blocks;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        internal RequestFromPluginModbusRead(BinaryReader binaryReader)
        {
            // Reads mirror Serialize: one byte of register class, a ushort block count, then a
            // start address and a register count per block.
            this.RegisterClass = (ModbusPrimaryDataType)binaryReader.ReadByte();
            var count = binaryReader.ReadUInt16();
            this.Blocks = new AddressBlock[count];
            for (int i = 0; i < count; i++)
            {
                this.Blocks[i].StartAddress = binaryReader.ReadUInt16();
                this.Blocks[i].NumberOfRegisters = binaryReader.ReadUInt16();
            }
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            // The register class travels as one byte, so its underlying values must fit in 0 to
            // 255.
            binaryWriter.Write((byte)this.RegisterClass);
            // The block count travels as a ushort, so a request can carry at most 65535 blocks.
            binaryWriter.Write((ushort)this.Blocks.Length);
            for (int i = 0; i < this.Blocks.Length; i++)
            {
                binaryWriter.Write(this.Blocks[i].StartAddress);
                binaryWriter.Write(this.Blocks[i].NumberOfRegisters);
            }
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();
            sb.Append('{');
            // Blocks (100, 2) and (200, 1) print as {?rmr c 2 (100 2) (200 1)}, where c is the
            // numeric value of RegisterClass and 2 is the number of blocks.
            sb.Append("?rmr");
            sb.Append(' ');
            sb.Append((byte)this.RegisterClass);
            sb.Append(' ');
            sb.Append(this.Blocks.Length);
            for (int i = 0; i < this.Blocks.Length; i++)
            {
                sb.Append(' ');
                sb.Append('(');
                sb.Append(this.Blocks[i].StartAddress);
                sb.Append(' ');
                sb.Append(this.Blocks[i].NumberOfRegisters);
                sb.Append(')');
            }

            sb.Append('}');
            return sb.ToString();
        }
    }

    /// <summary>
    ///    Represents a request from plugin for reading contiguous registers of the Modbus device in binary mode.
    /// </summary>
    public class RequestFromPluginModbusBinaryRead : RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the regsiter class according to ModbusMaster.ReadFoo naming.
        /// </summary>
        public ModbusPrimaryDataType RegisterClass { get; set; }

        /// <summary>
        ///   Gets or sets the start address of the registers being read in binary mode.
        /// </summary>
        public ushort StartAddress { get; set; }

        /// <summary>
        ///   Gets or sets the number of registers being read.
        /// </summary>
        public ushort NumberOfRegisters { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="registerClass">
        ///   The code designating Coil or Discrete Input.
        /// </param>
        /// <param name="startAddress">
        ///   The 1-based address of the first register to read. The plugin will translate it into the addres encoded into the 0-based wire protocol.
        /// </param>
        /// <param name="numberOfRegisters">
        ///   The number of registers to read in binary mode.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading contiguous registers from a device.
        /// </remarks>
        public RequestFromPluginModbusBinaryRead(
            ModbusPrimaryDataType registerClass,
            ushort startAddress,
            ushort numberOfRegisters)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusBinaryRead)
        {
            this.RegisterClass = registerClass;
            this.StartAddress = startAddress;
            this.NumberOfRegisters = numberOfRegisters;
        }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="registerClass">
        ///   The code designating Coil or Discrete Input.
        /// </param>
        /// <param name="registerAddress">
        ///   The 1-based address of the register to read. The plugin will translate it into the addres encoded into the 0-based wire protocol.
        /// </param>
        /// <remarks>
        ///   Use this overload when reading a single register from a device.
        /// </remarks>
        public RequestFromPluginModbusBinaryRead(
            ModbusPrimaryDataType registerClass,
            ushort registerAddress)
            : this(registerClass, registerAddress, 1)
        {
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reader to deserialize from.
        /// </param>
        internal RequestFromPluginModbusBinaryRead(BinaryReader binaryReader)
        {
            // Same field order as Serialize: class byte, start address, register count. There is
            // no block count because this request covers one contiguous range.
            this.RegisterClass = (ModbusPrimaryDataType)binaryReader.ReadByte();
            // Start address and register count follow the class byte, each as a ushort.
            this.StartAddress = binaryReader.ReadUInt16();
            this.NumberOfRegisters = binaryReader.ReadUInt16();
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            binaryWriter.Write((byte)this.RegisterClass);
            binaryWriter.Write(this.StartAddress);
            binaryWriter.Write(this.NumberOfRegisters);
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();
            sb.Append('{');
            sb.Append("?rmb");
            sb.Append(' ');
            sb.Append((byte)this.RegisterClass);
            sb.Append(' ');
            sb.Append(this.StartAddress);
            sb.Append(' ');
            sb.Append(this.NumberOfRegisters);
            sb.Append('}');
            return sb.ToString();
        }

        private static bool IsSupported(ModbusPrimaryDataType registerClass)
        {
            return registerClass == ModbusPrimaryDataType.Coil || registerClass == ModbusPrimaryDataType.DiscreteInput;
        }
    }

    /// <summary>
    ///    Represents a request from plugin for reading device values identified by their native IDs.
    /// </summary>
    public class RequestFromPluginNativeRead : RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the ID of the values to read.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Ids { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="ids">
        ///    IDs of values to read.
        /// </param>
        public RequestFromPluginNativeRead(
            params string[] ids)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginNativeRead)
        {
            // Calling with no arguments yields an empty array, while passing null explicitly
            // stores null. Ids must be non-null by the time Serialize or ToDiagnosticString runs,
            // since both read its Length.
            this.Ids = ids;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reader to deserialize from.
        /// </param>
        internal RequestFromPluginNativeRead(BinaryReader binaryReader)
        {
            var count = binaryReader.ReadUInt16();
            this.Ids = new string[count];
            for (int i = 0; i < count; i++)
            {
                this.Ids[i] = binaryReader.ReadString();
            }
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            binaryWriter.Write((ushort)this.Ids.Length);
            for (int i = 0; i < this.Ids.Length; i++)
            {
                // BinaryWriter.Write(string) throws on null, so a null ID is written as an empty
                // string and comes back as "" rather than null after a round trip. Each string is
                // length-prefixed, matching ReadString in the reading constructor.
                binaryWriter.Write(this.Ids[i] == null ? string.Empty : this.Ids[i]);
            }
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();
            sb.Append('{');
            sb.Append("?rnr");
            sb.Append(' ');
            sb.Append(this.Ids.Length);
            sb.Append(' ');
            sb.Append('[');
            for (var index = 0; index < this.Ids.Length; index++)
            {
                if (this.Ids[index] == null)
                {
                    sb.Append("null");
                }
                else
                {
                    sb.Append('"');
                    // IDs longer than 256 characters are cut to their first 256 and marked with
                    // "...", so one long ID cannot swell the diagnostic text. Two IDs "a" and null
                    // print as {?rnr 2 ["a" null]}.
                    if (this.Ids[index].Length <= 256)
                    {
                        sb.Append(this.Ids[index]);
                    }
                    else
                    {
                        sb.Append(this.Ids[index].Substring(0, 256));
                        sb.Append("...");
                    }

                    sb.Append('"');
                }

                if (index < this.Ids.Length - 1)
                {
                    sb.Append(' ');
                }
            }

            sb.Append(']');
            sb.Append('}');
            return sb.ToString();
        }
    }

    /// <summary>
    ///    Represents a request from plugin with verbatim content to be sent as the Modbus device request
    ///    and a request to read back a response binary from the device.
    /// </summary>
    public class RequestFromPluginModbusVerbatim : RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the content of the request.
        /// </summary>
        public byte[] Bytes { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="value">
        ///    The verbatim content of the request.
        /// </param>
        public RequestFromPluginModbusVerbatim(
            byte[] value)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusVerbatim)
        {
            this.Bytes = value;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        internal RequestFromPluginModbusVerbatim(BinaryReader binaryReader)
        {
            // The length is 7-bit encoded, matching Write7BitEncodedInt in Serialize. If the
            // stream ends early, ReadBytes returns a shorter array instead of throwing, so
            // Bytes.Length can fall below the encoded length.
            var length = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);

            this.Bytes = binaryReader.ReadBytes(length);
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            // The length prefix comes before the raw bytes, and the reader relies on it to know
            // where the next request in a set starts. Bytes must not be null here.
            StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, this.Bytes.Length);
            binaryWriter.Write(this.Bytes);
        }

        /// <summary>
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();

            sb.Append('{');

            sb.Append("?vrb");

            for (var index = 0; index < this.Bytes.Length; index++)
            {
                sb.Append(' ');
                sb.Append(this.Bytes[index]);
                // At most 256 byte values are printed, in decimal. After the value at index 255,
                // "..." is added only when more bytes remain. So 300 bytes print 256 values
                // followed by "...", while exactly 256 bytes print all of them with no ellipsis.
                if (index >= 255 && index < this.Bytes.Length - 1)
                {
                    sb.Append("...");
                    break;
                }
            }

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///    Represents a request with the specific parameters for reading a file record from the Modbus device.
    /// </summary>
    public class RequestFromPluginModbusFileRead : RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the file number to be read from.
        /// </summary>
        public ushort FileNumber { get; set; }

        /// <summary>
        ///   Gets or sets the record number to be read from.
        /// </summary>
        public ushort RecordNumber { get; set; }

        /// <summary>
        ///   Gets or sets the length of the record to be read from.
        /// </summary>
        public ushort RecordLength { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="fileNumber">
        ///   The number of the file to read from.
        /// </param>
        /// <param name="recordNumber">
        ///   The number of the record to read from.
        /// </param>
        /// <param name="recordLength">
        ///   The length of the record in 16-bit words.
        /// </param>
        public RequestFromPluginModbusFileRead(
            ushort fileNumber, ushort recordNumber, ushort recordLength)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginModbusFileRead)
        {
            this.FileNumber = fileNumber;
            this.RecordNumber = recordNumber;
            this.RecordLength = recordLength;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        internal RequestFromPluginModbusFileRead(BinaryReader binaryReader)
        {
            // Three ushorts in the order Serialize writes them: file number, record number, record
            // length.
            this.FileNumber = binaryReader.ReadUInt16();
            this.RecordNumber = binaryReader.ReadUInt16();
            this.RecordLength = binaryReader.ReadUInt16();
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            binaryWriter.Write(this.FileNumber);
            binaryWriter.Write(this.RecordNumber);
            binaryWriter.Write(this.RecordLength);
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();
            sb.Append('{');
            sb.Append("?rfl");
            sb.Append(' ');
            sb.Append(this.FileNumber);
            sb.Append(' ');
            sb.Append(this.RecordNumber);
            sb.Append(' ');
            sb.Append(this.RecordLength);
            sb.Append('}');
            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request for information about the devices located on the far side of the connected port.
    /// </summary>
    public class RequestFromPluginInfoQuery : RequestFromPlugin
    {
        /// <summary>
        ///   Gets or sets the requested hostnames or IP addresses.
        /// </summary>
        public string[] Queries { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="queries">
        ///   Hostnames or IP addresses that are being requested.
        /// </param>
        /// <remarks>
        ///   Use this overload when polling information about the devices
        ///   located on the far side of the port being connected.
        /// </remarks>
        public RequestFromPluginInfoQuery(params string[] queries)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginInfoQuery)
        {
            // Calling with no arguments yields an empty array, while passing null explicitly
            // stores null. Queries must be non-null by the time Serialize or ToDiagnosticString
            // runs, since both read its Length.
            this.Queries = queries;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        internal RequestFromPluginInfoQuery(BinaryReader binaryReader)
        {
            var count = binaryReader.ReadUInt16();
            this.Queries = new string[count];
            for (var index = 0; index < count; index++)
            {
                // Length-prefixed strings, as written by Serialize. A query that was null on the
                // sending side arrives here as "".
                this.Queries[index] = binaryReader.ReadString();
            }
        }

        /// <summary>
        ///   Serializes the object.
        /// </summary>
        /// <param name="binaryWriter">
        ///   The writer to serialize to.
        /// </param>
        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            binaryWriter.Write((ushort)this.Queries.Length);
            for (var index = 0; index < this.Queries.Length; index++)
            {
                // BinaryWriter.Write(string) throws on null, so a null query is written as an
                // empty string.
                binaryWriter.Write(this.Queries[index] == null ? string.Empty : this.Queries[index]);
            }
        }

        /// <summary>
        ///   Gets a textual representation of the object, suitable for descriptive messages including diagnostics.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();
            sb.Append('{');
            sb.Append("?inf");
            sb.Append(' ');
            sb.Append('[');
            for (var index = 0; index < this.Queries.Length; index++)
            {
                if (this.Queries[index] == null)
                {
                    sb.Append("null");
                }
                else
                {
                    sb.Append('"');
                    // Same 256-character cap as the native read IDs. A host "h" and a null entry
                    // print as {?inf ["h" null]}, with no count before the list.
                    if (this.Queries[index].Length <= 256)
                    {
                        sb.Append(this.Queries[index]);
                    }
                    else
                    {
                        sb.Append(this.Queries[index].Substring(0, 256));
                        sb.Append("...");
                    }

                    sb.Append('"');
                }

                if (index < this.Queries.Length - 1)
                {
                    sb.Append(' ');
                }
            }

            sb.Append(']');
            sb.Append('}');
            return sb.ToString();
        }
    }
}
