using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// The same type carries the host's request and the plugin's answer. Start fills in Status,
    /// FrameworkVersion, PluginDeclaration or Details on the object it received.
    /// </summary>
    [DataContract()]
    public class PluginInfo
    {
        [DataMember()]
        public string Query { get; set; }
        [DataMember()]
        public string Status { get; set; }
        [DataMember()]
        public string Details { get; set; }
        /// <summary>
        /// Whatever the host sends here is replaced by DeviceFactory.AgreedFrameworkVersion in a
        /// successful answer.
        /// </summary>
        [DataMember()]
        public int FrameworkVersion { get; set; }
        /// <summary>
        /// This might change in a new release of the framework. In the present
        /// version of the framework though, before this value can be used by the
        /// plugin, it should be queried from the framework by the plugin agent.
        /// </summary>
        [DataMember()]
        public string PluginAssemblyName { get; set; }
        [DataMember()]
        public string AdaptorPipeName { get; set; }
        [DataMember()]
        public string PluginPipeName { get; set; }
        [DataMember()]
        public string PluginDeclaration { get; set; }

        /// <summary>
        /// Deserializes an object from <paramref name="json"/>
        /// </summary>
        /// <param name="json">Input JSON string</param>
        /// <returns>An instance of <see cref="PluginInfo"/></returns>
        public static PluginInfo FromJson(string json)
        {
            // Both directions use UTF-8.
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            var jsonSerializer = new DataContractJsonSerializer(typeof(PluginInfo));
            using (var memoryStream = new MemoryStream(bytes))
            {
                // Members absent from the JSON keep their defaults: null for strings and 0 for
                // FrameworkVersion.
                return (PluginInfo)jsonSerializer.ReadObject(memoryStream);
            }
        }
        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <returns>A <see cref="string"/> instance containing a serialized
        /// object</returns>
        public string ToJson()
        {
            var jsonSerializer = new DataContractJsonSerializer(typeof(PluginInfo));
            byte[] bytes;

            using (var memoryStream = new MemoryStream())
            {
                jsonSerializer.WriteObject(memoryStream, this);
                // The bytes are copied out before the stream is disposed.
                bytes = memoryStream.ToArray();
            }
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
