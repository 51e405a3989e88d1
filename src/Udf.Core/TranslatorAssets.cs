using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// This class aggregates 
    /// <list>
    /// <item>configuration information for the device</item>
    /// <item>current file paths for the tree, map and extension assets</item>
    /// </list>
    /// </summary>
    public class TranslatorAssets
    {
        /// <summary>
        /// Lookup caches. null means not yet searched. A failed search stores string.Empty, so a
        /// file added later is not found by this instance, and changing a file name after the first
        /// read has no effect.
        /// </summary>
        private string _fullTreeFileName;
        private string _fullMapFileName;
        private string _fullExtensionFileName;
        private string _fullEventFileName;

        #region constructors
        public TranslatorAssets()
        { }
        #endregion
        #region public properties
        /// <summary>
        /// The full path to the translator folder in the unit configuration folder
        /// <c>...\Config\{UnitName}\cfg\udf\</c>
        /// </summary>
        public string ConfigPath { get; internal set; }
        /// <summary>
        /// The full path to the translator folder in [basedir]\cfg\udf
        /// </summary>
        public string SystemPath { get; internal set; }
        /// <summary>
        /// Storage path for shared variables of the global scope.
        /// <p>This path stores <see cref="IStoredVariable"/> objects
        /// with <c>Scope = <see cref="StorageScope.Global"/></c> in binary
        /// files.</p>
        /// <p>The full path to the global storage folder is constructed in
        /// the following way:
        /// <c>{ConfigPath}\udf\global</c>.</p>
        /// </summary>
        public string GlobalStoragePath
        {
            get
            {
                // Path.Combine throws ArgumentNullException while ConfigPath is unset.
                return Path.Combine(ConfigPath, "udf", "global");
            }
        }
        /// <summary>
        /// Storage path for variables of the plugin scope.
        /// <p>This path stores <see cref="IStoredVariable"/> objects
        /// with <c>Scope = <see cref="StorageScope.Plugin"/></c> in binary
        /// files. The files in the plugin folder can be shared by all
        /// plugin devices of the same type (<c>PluginAssemblyName</c>
        /// parameter of <see cref="DeviceFactory"/>). The folder is located
        /// at <c>{ConfigPath}\udf\plugin\{PluginAssemblyName}</c>.</p>
        /// </summary>
        public string PluginStoragePath
        {
            get
            {
                // The extension is dropped, so "Name.dll" maps to the folder plugin\Name.
                string pluginAssemblyNameWithoutExtension =
                    Path.GetFileNameWithoutExtension(PluginAssemblyName);
                return Path.Combine(ConfigPath, "udf", "plugin", pluginAssemblyNameWithoutExtension);
            }
        }
        /// <summary>
        /// Storage path for variables of the device scope.
        /// <p>This path stores <see cref="IStoredVariable"/> objects
        /// with <c>Scope = <see cref="StorageScope.Device"/></c> in binary
        /// files. The files in the device folder are not shared by different
        /// agents or plugin devices and contain information only about the
        /// device that created them. The folder is located
        /// at <c>{ConfigPath}\udf\device\{DeviceId}</c>.</p>
        /// </summary>
        public string DeviceStoragePath
        {
            get
            {
                // DeviceId must be set first; a null id makes Path.Combine throw.
                return Path.Combine(ConfigPath, "udf", "device", DeviceId);
            }
        }
        /// <summary>
        /// Non-standard tags read from the device.
        /// </summary>
        public string TreeFileName { get; internal set; }
        /// <summary>
        /// Mapping of registers.
        /// </summary>
        public string MapFileName { get; internal set; }
        /// <summary>
        /// File name (without path) of a file that contains additional properties and/or
        /// tags for predefined objects (objects in <see cref="ClearScadaTreeEnum"/>).
        /// </summary>
        public string ExtensionFileName { get; internal set; }
        /// <summary>
        /// File name (without path) of the event file.
        /// </summary>
        /// <remarks>
        /// All file names are case insensitive.
        /// </remarks>
        public string EventFileName { get; internal set; }
        /// <summary>
        /// The current full file name of the tree file.
        /// This property queries files in this order:
        /// <list type="number">
        /// <item><see cref="ConfigPath"/></item>
        /// <item><see cref="SystemPath"/></item>
        /// </list>
        /// </summary>
        public string FullTreeFileName
        {
            get
            {
                if (_fullTreeFileName == null)
                {
                    _fullTreeFileName = FindFile(TreeFileName);
                }
                return _fullTreeFileName;
            }
        }
        /// <summary>
        /// The current full file name of the map file.
        /// This property queries files in this order:
        /// <list type="number">
        /// <item><see cref="ConfigPath"/></item>
        /// <item><see cref="SystemPath"/></item>
        /// </list>
        /// </summary>
        public string FullMapFileName
        {
            get
            {
                if (_fullMapFileName == null)
                {
                    _fullMapFileName = FindFile(MapFileName);
                }
                return _fullMapFileName;
            }
        }
        /// <summary>
        /// The current full file name of the extension file.
        /// This property queries files in this order:
        /// <list type="number">
        /// <item><see cref="ConfigPath"/></item>
        /// <item><see cref="SystemPath"/></item>
        /// </list>
        /// </summary>
        public string FullExtensionFileName
        {
            get
            {
                if (_fullExtensionFileName == null)
                {
                    _fullExtensionFileName = FindFile(ExtensionFileName);
                }
                return _fullExtensionFileName;
            }
        }
        /// <summary>
        /// The current full filename of the event file.
        /// This property queries files in this order:
        /// <list type="number">
        /// <item><see cref="ConfigPath"/></item>
        /// <item><see cref="SystemPath"/></item>
        /// </list>
        /// </summary>
        public string FullEventFileName
        {
            get
            {
                if (_fullEventFileName == null)
                {
                    _fullEventFileName = FindFile(EventFileName);
                }
                return _fullEventFileName;
            }
        }
        #endregion
        #region package internal properties and methods
        internal string DeviceId { get; set; }
        internal string PluginAssemblyName { get; set; }
        #endregion
        #region private methods
        /// <summary>
        /// ConfigPath wins over SystemPath. string.Empty means the file is in neither.
        /// </summary>
        private string FindFile(string fileName)
        {
            string resultName = FindFile(ConfigPath, fileName);
            if (!string.IsNullOrEmpty(resultName))
            {
                return resultName;
            }
            return FindFile(SystemPath, fileName);
        }
        private static string FindFile(string path, string fileName)
        {
            // A rooted fileName makes Path.Combine return it unchanged, ignoring path.
            string candidate = Path.Combine(path, fileName);
            // File.Exists returns false for a directory, a bad path or denied access, and does not
            // throw.
            return (File.Exists(candidate)) ? candidate : string.Empty;
        }
        #endregion
    }
}
