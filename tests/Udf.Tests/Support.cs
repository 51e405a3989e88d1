/*
 * Supplies the pieces the runtime tests use. A test plug-in's device builds TestProcessor tags
 * that read the setup count and clock settings, or throw, or block on a host answer. FakeDevice
 * answers requests straight from a SimulatedIM400 for test mode. Hosts starts a HostExchange,
 * builds a simulated device with fixed registers, identification and settings, and pulls results
 * or statuses out of a final message. The static Held event and HeldStatus field let a test wait
 * for a tag processor blocked on another thread and then read how its request ended.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400;
using MELSALIO.DataAcquisition.HostStandIn;
using MELSALIO.DataAcquisition.Udf.Plugins;
using MELSALIO.DataAcquisition.Udf.Plugins.SystemLog;
using Xunit;

// The plug-in runtime keeps its shutdown state in statics, as one host process runs one plug-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELSALIO.DataAcquisition.Udf.Tests
{
    /// <summary>A plug-in in the test assembly whose tags call the IDevice services that the IM400 does not use.</summary>
    public class TestFactory : DeviceFactory
    {
        /// <summary>
        /// The default branch of TestProcessor.ReadValue sets this once its send returns. Nothing
        /// here resets it, so tests reset it before use.
        /// </summary>
        public static readonly ManualResetEvent Held = new ManualResetEvent(false);
        public static CompletionStatus HeldStatus;

        /// <summary>
        /// This value is reported back in the start answer as the framework version.
        /// </summary>
        protected override int SupportedFrameworkVersion => 1;

        public override Device GetNewDeviceObject(int deviceId) => new TestDevice(deviceId);
    }

    public class TestDevice : Device
    {
        public TestDevice(int deviceId) : base(deviceId) { }

        /// <summary>
        /// "unclaimed" yields no processor and "unbuildable" makes construction throw; every other
        /// tag gets a TestProcessor.
        /// </summary>
        protected override TagProcessor GetNewTagProcessor(string tag) => tag == "unclaimed" ? null
            : tag == "unbuildable" ? throw new InvalidOperationException("no processor") : new TestProcessor(tag);
    }

    public class TestProcessor : TagProcessor
    {
        public TestProcessor(string tag) : base(tag) { }

        /// <summary>
        /// Only ReadValue is overridden, so other request kinds on these tags are left to the base
        /// class.
        /// </summary>
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            switch (Tag)
            {
                case "setup":
                    return new ResultFromPluginDouble(device.GetSetupCount());
                case "timesync":
                    var info = device.GetTimesyncInfo();
                    return new ResultFromPluginString(info.TimeZoneId + " " + info.Method);
                case "throw":
                    throw new InvalidOperationException("broken tag");
                default:
                    // Any tag not matched above, such as "hold", sends one Modbus read and waits
                    // for its status. HeldStatus is written before Held is set, so a test that
                    // waits on Held reads the final value.
                    TestFactory.HeldStatus = device.Send(new RequestFromPluginModbusRead(1, 1)).Status;
                    TestFactory.Held.Set();
                    return new ResultFromPluginJustStatus(TestFactory.HeldStatus);
            }
        }
    }

    /// <summary>An IDevice that answers from a simulated IM400 directly, as a driver writer's test would.</summary>
    internal class FakeDevice : IDevice
    {
        private readonly SimulatedIM400 _device;

        /// <summary>
        /// parent is exposed as Device and may be null.
        /// </summary>
        public FakeDevice(SimulatedIM400 device, Device parent = null)
        {
            _device = device;
            Device = parent;
        }

        public TimesyncInfo TimesyncInfo { get; set; }
        public Device Device { get; }
        /// <summary>
        /// Every send overload answers synchronously from the simulated device; the start and end
        /// flags and the immediate variants change nothing.
        /// </summary>
        public ResultToPlugin Send(RequestFromPlugin request) => _device.Answer(request);
        public ResultToPlugin[] Send(params RequestFromPlugin[] requests) => requests.Select(_device.Answer).ToArray();
        public ResultSetToPlugin Send(RequestSetFromPlugin set) => new ResultSetToPlugin(set.StatementId, Send(set.Requests));
        public ResultToPlugin Send(bool start, bool end, RequestFromPlugin request) => Send(request);
        public ResultToPlugin[] SendImmediate(params RequestFromPlugin[] requests) => Send(requests);
        public ResultToPlugin SendImmediate(RequestFromPlugin request) => Send(request);
        /// <summary>
        /// The setup count is always 0 and log writes are dropped, so test-mode tags see no host
        /// configuration.
        /// </summary>
        public uint GetSetupCount() => 0;
        /// <summary>
        /// This stays null until a test assigns TimesyncInfo or calls SetTimesyncInfo.
        /// </summary>
        public TimesyncInfo GetTimesyncInfo() => TimesyncInfo;
        public void SetTimesyncInfo(TimesyncInfo info) => TimesyncInfo = info;
        public void WriteToSystemLog(Severity severity, string message) { }
    }

    internal static class Hosts
    {
        public static string IM400 => typeof(FactoryIM400).Assembly.Location;
        public static string TestPlugin => typeof(TestFactory).Assembly.Location;

        public static HostExchange Start(string plugin, SimulatedIM400 device, TextWriter output = null)
        {
            // A null output is replaced by TextWriter.Null, so host output is discarded.
            var host = new HostExchange(plugin, device, output ?? TextWriter.Null);
            // A plug-in that failed to start leaves Transmitter null, so this assertion stops the
            // test early.
            Assert.NotNull(host.Transmitter);
            return host;
        }

        /// <summary>A simulated IM400 with the registers and settings of stubs/im400.txt.</summary>
        public static SimulatedIM400 Device()
        {
            var device = new SimulatedIM400();
            // Each Set call writes its values to consecutive registers, starting at the given
            // address.
            Set(device, 2005, 0, 7);
            Set(device, 0x4E1C, 0, 0, 0, 3, 0, 3, 1);
            Set(device, 0x4E22, 1, 26, 0x0C09, 0x0815, 12500, 0x0200, 0, 0, 0, 0x4854, 0xE400, 1);
            Set(device, 0x4E2E, 2, 26, 0x0C09, 0x0930, 0, 0x2100, 0, 0, 0, 0, 0, 2);
            Set(device, 0x4E3A, 3, 26, 0x0C0A, 0x0700, 59000, 0x2800, 0, 0, 0, 0, 0, 3);
            // Identification objects 0 to 2 answer device identification requests.
            device.Identification[0] = "Schneider Electric";
            device.Identification[1] = "IMD-IM400";
            device.Identification[2] = "V3.2.1";
            // These settings answer the plug-in's info queries by key.
            device.Settings["Nom.CustomProperty1"] = "Yes";
            device.Settings["TimesyncInfo.TimeZoneId"] = "UTC";
            device.Settings["TimesyncInfo.InLocalTime"] = "False";
            device.Settings["TimesyncInfo.WithDst"] = "False";
            device.Settings["TimesyncInfo.DoNotExecute"] = "False";
            device.Settings["SetupCount"] = "3";
            return device;
        }

        public static void Set(SimulatedIM400 device, int address, params int[] values)
        {
            foreach (var value in values)
            {
                // The unchecked cast wraps values above 32767, so 59000 is stored as -6536 and
                // 0xE400 as -7168.
                device.Registers[address++] = unchecked((short)value);
            }
        }

        /// <summary>
        /// Fails the test unless the statement at index is a T or derives from it.
        /// </summary>
        public static T Result<T>(Message final, int index = 0) where T : StatementExchangeUnit => Assert.IsAssignableFrom<T>(final.Statements[index]);

        public static CompletionStatus Status(Message final) => Result<ResultFromPlugin>(final).Status;

        /// <summary>
        /// The statement id is 1; the zone and the local-time flag are the only values the tests
        /// vary.
        /// </summary>
        public static RequestToPluginSynchronizeClock Sync(string tag, string timeZoneId, bool inLocalTime) =>
            new RequestToPluginSynchronizeClock(1, tag, timeZoneId, inLocalTime, false, false, null, null);
    }
}
