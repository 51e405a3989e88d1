namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Serves the tags that the plugin device does not claim, with the default
    /// answers of <see cref="TagProcessor"/>.
    /// </summary>
    internal class TagProcessorDefault : TagProcessor
    {
        /// <summary>
        /// Passes a null tag because this processor stands for no particular tag.
        /// </summary>
        public TagProcessorDefault() : base(null)
        {
        }
    }
}
