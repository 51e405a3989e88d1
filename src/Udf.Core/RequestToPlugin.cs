namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    ///   Represents an common base for all requests from SCADA server to plugin.
    /// </summary>
    public abstract class RequestToPlugin : StatementExchangeUnit
    {
        /// <summary>
        ///   Gets or sets the user-defined name of the parameter for identification.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="tokenId">
        ///   The ID of the type.
        /// </param>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        protected RequestToPlugin(SerializationClassTokenId tokenId, short statementId, string tag)
            : base(tokenId, statementId)
        {
            Tag = tag;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        protected RequestToPlugin(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // Tag is read right after the base fields. Serialize must write it in the same
            // position.
            Tag = binaryReader.ReadString();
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
            // BinaryWriter.Write(string) throws on null, so a null Tag goes out as empty and reads
            // back as empty, not null.
            binaryWriter.Write(this.Tag == null ? string.Empty : this.Tag);
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for reading a single value.
    /// </summary>
    public class RequestToPluginReadValue : RequestToPlugin
    {
        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        public RequestToPluginReadValue(
            short statementId,
            string tag)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginReadValue, statementId, tag)
        {
        }

        /// <summary>
        /// Reads nothing beyond the fields RequestToPlugin reads, matching a Serialize that adds
        /// nothing.
        /// </summary>
        internal RequestToPluginReadValue(BinaryReader binaryReader)
            : base(binaryReader)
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
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();

            sb.Append('{');

            // Output looks like {7 ?Rgv temp}. A null Tag adds nothing, since StringBuilder.Append
            // ignores a null string.
            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Rgv");
            sb.Append(' ');
            sb.Append(this.Tag);

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for reading the device time.
    /// </summary>
    public class RequestToPluginReadTime : RequestToPlugin
    {
        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        public RequestToPluginReadTime(
            short statementId,
            string tag)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginReadTime, statementId, tag)
        {
        }

        /// <summary>
        /// No own fields, so only the base fields are read.
        /// </summary>
        internal RequestToPluginReadTime(BinaryReader binaryReader)
            : base(binaryReader)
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
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();

            sb.Append('{');

            // Same layout as the other requests: statement ID, token, tag.
            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Tim");
            sb.Append(' ');
            sb.Append(this.Tag);

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for reading the device label.
    /// </summary>
    public class RequestToPluginReadLabel : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the recommended name for identification of the device.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="deviceName">
        ///   The recommended name for identification of the device.
        /// </param>
        public RequestToPluginReadLabel(
            short statementId,
            string tag,
            string deviceName)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginReadLabel, statementId, tag)
        {
            DeviceName = deviceName;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginReadLabel(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // DeviceName follows Tag on the wire, in the same order Serialize writes them.
            DeviceName = binaryReader.ReadString();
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
            // A null DeviceName is written as empty and reads back as empty, not null.
            binaryWriter.Write((DeviceName == null) ? string.Empty : DeviceName);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Lbl");
            sb.Append(' ');
            sb.Append(this.Tag);
            sb.Append(' ');
            sb.Append(this.DeviceName);

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    /// Defines the client request for synchronizing clock.
    /// </summary>
    public class RequestToPluginSynchronizeClock : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets ID of the timezone that the script intends to use as
        ///   the reference to set the clock.
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether local (device) time is passed to the plugin.
        /// </summary>
        public bool InLocalTime { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether daylight saving time is enabled.
        /// </summary>
        public bool WithDst { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether this request is a test request that should not be executed.
        /// </summary>
        public bool DoNotExecute { get; set; }

        /// <summary>
        ///   Gets or sets the user name.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        ///   Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///    The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="timeZoneId">
        ///   ID of the timezone that the script intends to use as
        ///   the reference when reading time. Must be stored in a permanent location.
        /// </param>
        /// <param name="inLocalTime">
        ///   A value indicating whether to pass local (device) time to the plugin
        ///   or timezone-independent timestamp (assumed to be recorded by the server PC).
        /// </param>
        /// <param name="withDst">
        ///   A value indicating whether to request the plugin to signal daylight saving time.
        /// </param>
        /// <param name="doNotExecute">
        ///    A value indicating whether the request is a test request and should not be executed.
        /// </param>
        /// <param name="user">
        ///   A security principal name supplied to the DA plugin for identification.
        /// </param>
        /// <param name="password">
        ///   A security principal password supplied to the DA plugin for identification.
        /// </param>
        public RequestToPluginSynchronizeClock(
            short statementId,
            string tag,
            string timeZoneId,
            bool inLocalTime,
            bool withDst,
            bool doNotExecute,
            string user,
            string password)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginSynchronizeClock, statementId, tag)
        {
            // Nulls become empty strings, so the object holds the same values a reader rebuilds
            // after a round trip.
            TimeZoneId = timeZoneId == null ? string.Empty : timeZoneId;
            InLocalTime = inLocalTime;
            WithDst = withDst;
            DoNotExecute = doNotExecute;
            User = user == null ? string.Empty : user;
            Password = password == null ? string.Empty : password;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginSynchronizeClock(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // Order is zone ID, the three flags as declared, user, password. Any change here must
            // be made in Serialize too.
            TimeZoneId = binaryReader.ReadString();
            InLocalTime = binaryReader.ReadBoolean();
            WithDst = binaryReader.ReadBoolean();
            DoNotExecute = binaryReader.ReadBoolean();
            User = binaryReader.ReadString();
            Password = binaryReader.ReadString();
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
            // The null checks repeat the constructor's because the public setters still allow null
            // after construction.
            binaryWriter.Write(this.TimeZoneId == null ? string.Empty : this.TimeZoneId);
            binaryWriter.Write(this.InLocalTime);
            binaryWriter.Write(this.WithDst);
            binaryWriter.Write(this.DoNotExecute);
            binaryWriter.Write(this.User == null ? string.Empty : this.User);
            binaryWriter.Write(this.Password == null ? string.Empty : this.Password);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Scl");
            sb.Append(' ');
            sb.Append(this.Tag);
            sb.Append(' ');
            sb.Append('"');
            sb.Append(this.TimeZoneId);
            sb.Append('"');
            sb.Append(' ');
            // bool.ToString with a format provider yields "True" or "False".
            sb.Append(this.InLocalTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(this.WithDst.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(this.DoNotExecute.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            // User and password are both masked, so credentials never reach diagnostic output.
            sb.Append("***");
            sb.Append(' ');
            sb.Append("***");

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for writing a single value.
    /// </summary>
    public class RequestToPluginWriteValue : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the value to set.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        ///   Gets or sets the user name.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        ///   Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="value">
        ///   The value to set.
        /// </param>
        /// <param name="user">
        ///   A security principal name supplied to the DA plugin for identification.
        /// </param>
        /// <param name="password">
        ///   A security principal password supplied to the DA plugin for identification.
        /// </param>
        public RequestToPluginWriteValue(
            short statementId,
            string tag,
            double value,
            string user,
            string password)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginWriteValue, statementId, tag)
        {
            Value = value;
            User = user == null ? string.Empty : user;
            Password = password == null ? string.Empty : password;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginWriteValue(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // Value travels as an 8-byte double, followed by user and password.
            Value = binaryReader.ReadDouble();
            User = binaryReader.ReadString();
            Password = binaryReader.ReadString();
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
            binaryWriter.Write(this.Value);
            binaryWriter.Write(this.User == null ? string.Empty : this.User);
            binaryWriter.Write(this.Password == null ? string.Empty : this.Password);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Wrv");
            sb.Append(' ');
            sb.Append(this.Tag);
            sb.Append(' ');
            // Invariant culture keeps '.' as the separator, so 1.5 prints as "1.5" in every
            // locale.
            sb.Append(this.Value.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            // Credentials are masked here as in the clock request.
            sb.Append("***");
            sb.Append(' ');
            sb.Append("***");

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for writing a character string.
    /// </summary>
    public class RequestToPluginWriteString : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the value to set.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        ///   Gets or sets the user name.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        ///   Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="value">
        ///   The value to set.
        /// </param>
        /// <param name="user">
        ///   A security principal name supplied to the DA plugin for identification.
        /// </param>
        /// <param name="password">
        ///   A security principal password supplied to the DA plugin for identification.
        /// </param>
        public RequestToPluginWriteString(
            short statementId,
            string tag,
            string value,
            string user,
            string password)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginWriteString, statementId, tag)
        {
            Value = value == null ? string.Empty : value;
            User = user == null ? string.Empty : user;
            Password = password == null ? string.Empty : password;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginWriteString(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // Same order as Serialize: value, user, password.
            Value = binaryReader.ReadString();
            User = binaryReader.ReadString();
            Password = binaryReader.ReadString();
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
            binaryWriter.Write(this.Value == null ? string.Empty : this.Value);
            binaryWriter.Write(this.User == null ? string.Empty : this.User);
            binaryWriter.Write(this.Password == null ? string.Empty : this.Password);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Wrs");
            sb.Append(' ');
            sb.Append(this.Tag);
            sb.Append(' ');
            sb.Append('"');
            // Value must be non-null here. Text longer than 256 characters is cut to the first 256
            // followed by "...", so 300 characters print as 256 plus "...".
            if (this.Value.Length <= 256)
            {
                sb.Append(this.Value);
            }
            else
            {
                sb.Append(this.Value.Substring(0, 256));
                sb.Append("...");
            }

            sb.Append('"');
            sb.Append(' ');
            // User and password are masked.
            sb.Append("***");
            sb.Append(' ');
            sb.Append("***");

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///    Represents a request with the specific parameters for initializing the access log.
    /// </summary>
    public class RequestToPluginInitializeLog : RequestToPlugin
    {
        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        public RequestToPluginInitializeLog(
            short statementId,
            string tag)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginInitializeLog, statementId, tag)
        {
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginInitializeLog(BinaryReader binaryReader)
            : base(binaryReader)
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
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();

            sb.Append('{');

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Ilg");
            sb.Append(' ');
            sb.Append(this.Tag);

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for getting number of records of the device access log.
    /// </summary>
    public class RequestToPluginGetNumberOfRecords : RequestToPlugin
    {
        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        public RequestToPluginGetNumberOfRecords(
            short statementId,
            string tag)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginGetNumberOfRecords, statementId, tag)
        {
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginGetNumberOfRecords(BinaryReader binaryReader)
            : base(binaryReader)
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
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            var sb = new StringBuilder();

            sb.Append('{');

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Nrc");
            sb.Append(' ');
            sb.Append(this.Tag);

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the specific parameters for polling the device access log.
    /// </summary>
    public class RequestToPluginPollLog : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the maximum number of records to poll.
        /// </summary>
        public int MaxNumberOfRecords { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether the log is being requested for immediate download.
        /// </summary>
        public bool DoDownload { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="maxNumberOfRecords">
        ///   The maximum number of records that the plugin is requested to poll.
        /// </param>
        /// <param name="doDownload">
        ///   A value indicating whether the log is to be downloaded at this connect session.
        /// </param>
        public RequestToPluginPollLog(
            short statementId,
            string tag,
            int maxNumberOfRecords,
            bool doDownload)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginPollLog, statementId, tag)
        {
            MaxNumberOfRecords = maxNumberOfRecords;
            DoDownload = doDownload;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginPollLog(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // Written as a 7-bit-encoded int, so counts below 128 take one byte. The flag follows,
            // as in Serialize.
            MaxNumberOfRecords = Read7BitEncodedInt(binaryReader);
            DoDownload = binaryReader.ReadBoolean();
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
            Write7BitEncodedInt(binaryWriter, MaxNumberOfRecords);
            binaryWriter.Write(DoDownload);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Log");
            sb.Append(' ');
            sb.Append(this.Tag);
            sb.Append(' ');
            // Both fields use invariant culture, so the output reads the same in any locale.
            sb.Append(this.MaxNumberOfRecords.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(this.DoDownload.ToString(CultureInfo.InvariantCulture));

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request with the unstructured data payload.
    /// </summary>
    public class RequestToPluginUnstructured : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the value to set.
        /// </summary>
        public byte[] Value { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="value">
        ///   The value to set.
        /// </param>
        public RequestToPluginUnstructured(
            short statementId,
            string tag,
            byte[] value)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginUnstructured, statementId, tag)
        {
            // Null becomes an empty array, so Serialize can read Value.Length without a check.
            Value = value ?? new byte[0];
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginUnstructured(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var length = Read7BitEncodedInt(binaryReader);

            // ReadBytes returns fewer bytes than the prefix states if the stream ends early.
            Value = binaryReader.ReadBytes(length);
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
            // Value must be non-null here, since its Length becomes the prefix.
            Write7BitEncodedInt(binaryWriter, this.Value.Length);
            binaryWriter.Write(this.Value);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Uns");
            sb.Append(' ');
            sb.Append(this.Tag);

            // Prints at most 256 bytes as decimals, then "..." if more remain.
            for (var index = 0; index < this.Value.Length; index++)
            {
                sb.Append(' ');
                sb.Append(this.Value[index]);
                if (index >= 255 && index < this.Value.Length - 1)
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
    ///    Represents a request with the specific parameters for notifying the server about configuration changes.
    /// </summary>
    public class RequestToPluginConfigurationChanged : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the new count of setup settings changes.
        /// </summary>
        public uint SetupCount { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="setupCount">
        ///   The new count of setup settings changes.
        /// </param>
        public RequestToPluginConfigurationChanged(
            short statementId,
            uint setupCount)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginConfigurationChanged, statementId, "*")
        {
            // The tag is always "*", because this constructor takes no tag.
            SetupCount = setupCount;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginConfigurationChanged(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // The uint travels as an int. In the default unchecked context 4294967295 is written
            // as -1 and cast back to 4294967295, so the full range survives.
            SetupCount = (uint)Read7BitEncodedInt(binaryReader);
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
            // Must stay the same cast the reader reverses.
            Write7BitEncodedInt(binaryWriter, (int)this.SetupCount);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Cfg");
            sb.Append(' ');
            // This output has no tag, unlike the other requests.
            sb.Append(SetupCount);

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a ping request that asks the plugin to call back the server a number of times.
    /// </summary>
    public class RequestToPluginPing : RequestToPlugin
    {
        /// <summary>
        ///   Gets or sets the number of callbacks to the server.
        /// </summary>
        public double NumberOfCallbacks { get; set; }

        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        /// <param name="numberOfCallbacks">
        ///   The number of callbacks to the server.
        /// </param>
        public RequestToPluginPing(
            short statementId,
            string tag,
            double numberOfCallbacks)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginPing, statementId, tag)
        {
            NumberOfCallbacks = numberOfCallbacks;
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginPing(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // The count is read as an 8-byte double, matching Serialize, so fractional values
            // survive the trip.
            NumberOfCallbacks = binaryReader.ReadDouble();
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
            binaryWriter.Write(this.NumberOfCallbacks);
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

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Png");
            sb.Append(' ');
            sb.Append(this.Tag);
            sb.Append(' ');
            // Invariant culture keeps the separator '.' in any locale.
            sb.Append(this.NumberOfCallbacks.ToString(CultureInfo.InvariantCulture));

            sb.Append('}');

            return sb.ToString();
        }
    }

    /// <summary>
    ///   Represents a request for reading the identification of the device.
    /// </summary>
    public class RequestToPluginDeviceIdentification : RequestToPlugin
    {
        /// <summary>
        ///   Initializes an instance of this class.
        /// </summary>
        /// <param name="statementId">
        ///   The ID of the statement within the current script execution.
        /// </param>
        /// <param name="tag">
        ///   The user-defined name of the parameter for identification.
        /// </param>
        public RequestToPluginDeviceIdentification(
            short statementId,
            string tag)
            : base(StatementExchangeUnit.SerializationClassTokenId.RequestToPluginDeviceIdentification, statementId, tag)
        {
        }

        /// <summary>
        ///   Reinitializes an instance of this class from the data source being presented
        ///   by the binary reader.
        /// </summary>
        /// <param name="binaryReader">
        ///   The reder to deserialize from.
        /// </param>
        public RequestToPluginDeviceIdentification(BinaryReader binaryReader)
            : base(binaryReader)
        {
        }

        /// <summary>
        ///   Gets a string containing the diagnostic representation of the object.
        /// </summary>
        /// <returns>
        ///   String containing all data fields formatted for diagnosis and human reading.
        /// </returns>
        public override string ToDiagnosticString()
        {
            // There is no Serialize override, so only base fields are written, matching a reader
            // constructor that reads nothing more.
            var sb = new StringBuilder();

            sb.Append('{');

            sb.Append(this.StatementId);
            sb.Append(' ');
            sb.Append("?Did");
            sb.Append(' ');
            sb.Append(this.Tag);

            sb.Append('}');

            return sb.ToString();
        }
    }
}
