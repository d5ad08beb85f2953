/*
 * Loads the plug-in class by its [Plugin] attribute as the example host does, points DEVICE_LIST
 * at a temporary device list that DeviceEnumeration reads, then calls the method marked
 * [DiagnosticMethod] by reflection. Each run's progress updates land in _updates through
 * UpdateList, and the tests check those updates together with the returned results. Tests that run
 * more than once clear _updates between runs, so each assertion sees only the latest run.
 */
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the plug-in as its host does. DEVICE_LIST is one value for the process, so every
    /// test that sets it stays in this class.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Instance ids whose prefix decides which enumerator returns them, since
        /// GetAllDevInfoForEnumerator keeps a line only when its key starts with the enumerator and
        /// a backslash; the first two are USB devices and the last two PCI devices.
        /// </summary>
        private const string RootHub = @"USB\ROOT_HUB30\4&1&0&0";
        private const string Bluetooth = @"USB\VID_8087&PID_0029\5&2&0&10";
        private const string Bridge = @"PCI\VEN_8086&DEV_A0EF\3&3&0&F8";
        private const string Network = @"PCI\VEN_8086&DEV_2723\00E04CFFFE680001";

        /// <summary>
        /// xUnit builds a new instance for each test, so this list starts empty in every test.
        /// </summary>
        private readonly List<ProgressUpdate> _updates = new();

        [Fact]
        public void ListsItemsAndTheirTypes()
        {
            var plugin = CreatePlugin();

            // The item ids are expected in this order, and CollectData must list the same ids in
            // the same order.
            Assert.Equal(new[] { "PCIExpress_0", "UsbStatus_0" }, plugin.GetItemIds(PcieUsbStatusDiagnosticInfo.Guid));
            Assert.Equal(plugin.GetItemIds(PcieUsbStatusDiagnosticInfo.Guid), plugin.CollectData(CancellationToken.None).Select(item => item.DeviceItemId));
            Assert.Equal(StatusDiagnosticType.Pcie, Assert.Single(plugin.GetSupportedDiagnosticTypes("PCIExpress_0")));
            Assert.Equal(StatusDiagnosticType.Usb, Assert.Single(plugin.GetSupportedDiagnosticTypes("UsbStatus_0")));
            // An unknown item id still yields one entry, None, rather than an empty list.
            Assert.Equal(StatusDiagnosticType.None, Assert.Single(plugin.GetSupportedDiagnosticTypes("Disk_0")));
        }

        [Fact]
        public async Task PcieRunTestsOnlyPciDevicesAndFailsOnAProblemCode()
        {
            // Bridge carries problem code 10 and Network code 0; the root hub is a USB device and
            // must not show up in a PCI run.
            UseDevices($"{Bridge}\tSystem\t10\tBridge", $"{Network}\tNet\t0\tNetwork adapter", $"{RootHub}\tUSB\t0\tRoot hub");

            var result = Assert.Single(await Run("Pcie", "PCIExpress_0"));

            // Distinct keeps first appearances, so this checks the order: the item itself, then
            // each PCI device in file order, the network adapter under a NetworkAdapter_ prefix.
            Assert.Equal(new[] { "PCIExpress_0", Bridge, "NetworkAdapter_" + Network }, _updates.Select(update => update.DeviceId).Distinct());
            Assert.Equal(ResultType.Failed, _updates.Single(update => update.DeviceId == Bridge && update.Progress == 100).Result);
            Assert.True(_updates.Last().IsDiagnosticCompleted);
            Assert.Equal(ResultType.Failed, _updates.Last().Result);
            Assert.Equal("PCIExpress_0", result.ItemId);
            // Matches EvaluateOverallResult: Failed ranks above Passed in ResultType, so it is the
            // worst key and the passed flag is false.
            Assert.Equal(("Failed", false), (result.Data.OverallResult!.ResultString, result.Data.OverallResult.Result));
        }

        [Fact]
        public async Task UsbRunMapsTheRootHubAndPassesWhenAllPass()
        {
            // Network is a PCI device, so it must be missing from the USB run's updates.
            UseDevices($"{RootHub}\tUSB\t0\tRoot hub", $"{Bluetooth}\tBluetooth\t0\tBluetooth", $"{Network}\tNet\t0\tNetwork adapter");

            var result = Assert.Single(await Run("Usb", "UsbStatus_0"));

            Assert.Equal(new[] { "UsbStatus_0", "UsbPort_" + RootHub, "Bluetooth_" + Bluetooth }, _updates.Select(update => update.DeviceId).Distinct());
            Assert.Equal((100, true, ResultType.Passed), (_updates.Last().OverallProgress, _updates.Last().IsDiagnosticCompleted, _updates.Last().Result));
            Assert.Equal(("Passed", true), (result.Data.OverallResult!.ResultString, result.Data.OverallResult.Result));
        }

        [Fact]
        public async Task RefusesWrongTypesAndItems()
        {
            UseDevices($"{RootHub}\tUSB\t0\tRoot hub", $"{Bridge}\tSystem\t0\tBridge");

            // "None" parses to None and "Sata" is unknown, so GetDiagnosticType gives None for
            // both; ThrowsAsync requires exactly Exception, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => Run("None", "PCIExpress_0"));
            await Assert.ThrowsAsync<Exception>(() => Run("Sata", "PCIExpress_0"));

            // A valid type on an item of the other type gives no results and one NotSupported
            // update.
            Assert.Empty(await Run("Pcie", "UsbStatus_0"));
            Assert.Equal(ResultType.NotSupported, Assert.Single(_updates).Result);

            _updates.Clear();
            // An unknown item gives one NoDevice update at overall progress 100.
            Assert.Empty(await Run("Usb", "Disk_0"));
            Assert.Equal(("Disk_0", ResultType.NoDevice, 100), (Assert.Single(_updates).DeviceId, _updates[0].Result, _updates[0].OverallProgress));

            _updates.Clear();
            // With no ids, GetDeviceStatus returns null, and the run must neither return results
            // nor report.
            Assert.Empty(await Run("Usb"));
            Assert.Empty(_updates);
        }

        [Fact]
        public async Task NoDevicesOfTheKindEndsInAnError()
        {
            // Only a USB device is listed, so a PCI run finds none of its kind.
            UseDevices($"{RootHub}\tUSB\t0\tRoot hub");

            await Assert.ThrowsAsync<NotSupportedException>(() => Run("Pcie", "PCIExpress_0"));

            Assert.Equal((ResultType.Error, 100, true), (_updates.Last().Result, _updates.Last().OverallProgress, _updates.Last().IsDiagnosticCompleted));
        }

        [Fact]
        public async Task CancelledRunIsAborted()
        {
            UseDevices($"{RootHub}\tUSB\t0\tRoot hub");

            // The token is cancelled before the call, yet one Aborted result is still expected.
            var result = Assert.Single(await Run("Usb", new CancellationToken(true), "UsbStatus_0"));

            Assert.Equal(("Aborted", false), (result.Data.OverallResult!.ResultString, result.Data.OverallResult.Result));
            Assert.Equal(("UsbStatus_0", ResultType.Aborted), (_updates.Last().DeviceId, _updates.Last().Result));
        }

        /// <summary>
        /// Creates the class that carries [Plugin], as the host does.
        /// </summary>
        private static BaseDiagnosticPlugin CreatePlugin()
        {
            // Single throws unless exactly one type carries [Plugin].
            var pluginType = typeof(PcieUsbStatusDiagnosticInfo).Assembly.GetTypes().Single(type => type.GetCustomAttribute<PluginAttribute>() != null);
            // The plug-in class needs a constructor that takes one IAgent.
            return (BaseDiagnosticPlugin)Activator.CreateInstance(pluginType, new TestAgent())!;
        }

        /// <summary>
        /// Writes a device list and names it in DEVICE_LIST.
        /// </summary>
        private static void UseDevices(params string[] lines)
        {
            // GetTempFileName creates an empty file that WriteAllLines then overwrites; each line
            // is key, class, problem code and name, separated by tabs.
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("DEVICE_LIST", path);
        }

        /// <summary>
        /// Calls the plug-in's [DiagnosticMethod], collecting its updates.
        /// </summary>
        private Task<List<DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>>> Run(string type, params string[] itemIds)
        {
            return Run(type, CancellationToken.None, itemIds);
        }

        /// <summary>
        /// Calls the plug-in's [DiagnosticMethod] with the token, collecting its updates.
        /// </summary>
        private Task<List<DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>>> Run(string type, CancellationToken token, params string[] itemIds)
        {
            var plugin = CreatePlugin();
            // Only non-public methods are searched here, unlike the example host, so the marked
            // method must be non-public to be found.
            var method = plugin.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(info => info.GetCustomAttribute<BaseDiagnostic.DiagnosticMethodAttribute>() != null);
            var arguments = new PcieUsbStatusDiagnosticArguments { DiagnosticType = type };
            // The argument order (item ids, arguments, progress, token) must match the method's
            // parameters or Invoke throws; the returned task is left for the caller to await.
            return (Task<List<DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>>>)method.Invoke(plugin,
                new object[] { itemIds.ToList(), arguments, new UpdateList(_updates), token })!;
        }

        /// <summary>
        /// The agent the tests hand the plug-in.
        /// </summary>
        private class TestAgent : IAgent
        {
        }

        /// <summary>
        /// Keeps each update in the order it is reported.
        /// </summary>
        private class UpdateList : IProgress<ProgressUpdate>
        {
            /// <summary>
            /// Holds the test's own list, not a copy, so each Report call adds to _updates in the
            /// order it arrives.
            /// </summary>
            private readonly List<ProgressUpdate> _updates;

            public UpdateList(List<ProgressUpdate> updates)
            {
                _updates = updates;
            }

            /// <summary>
            /// Keeps one update.
            /// </summary>
            public void Report(ProgressUpdate value) => _updates.Add(value);
        }
    }
}
