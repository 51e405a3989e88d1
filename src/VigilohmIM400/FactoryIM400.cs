using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400
{
    /// <summary>
    /// Creates IM400 device objects for the plugin framework.
    /// </summary>
    public class FactoryIM400 : DeviceFactory
    {
        /// <summary>
        /// The framework version this driver reports to the base factory.
        /// </summary>
        protected override int SupportedFrameworkVersion
        {
            get { return 2; }
        }

        /// <summary>
        /// Returns new Device object.
        /// </summary>
        /// <param name="deviceId">Device ID from UDF</param>
        /// <returns>Returns new Device object.</returns>
        public override Device GetNewDeviceObject(int deviceId)
        {
            return new DeviceIM400(deviceId);
        }
    }
}
