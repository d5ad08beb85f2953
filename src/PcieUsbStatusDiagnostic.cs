/*
 * Exposes two fixed testable items, one for PCIe status and one for USB status, and runs a status
 * check for whichever one the caller's arguments select. CollectData and GetItemIds advertise the
 * two item ids, and GetSupportedDiagnosticTypes maps an id back to its diagnostic type.
 * RunStatusDiag asks the base class for the presence of the selected item, reports mismatched or
 * absent items, and calls RunStatusTest for each present one. RunStatusTest builds one shared
 * ProgressUpdate, hands it to the IStatusDiagnostic implementation, and turns the result key left
 * in it into the overall result.
 */
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.TechHub.Plugins
{

    /// <summary>
    /// Status Testing Diagnostics
    /// </summary>
    [Plugin(Id, Name, Version = Version, Description = Description)]
    public class PcieUsbStatusDiagnostic : BaseDiagnosticPlugin
    {
        private const string Id = "{20a206ca-bf1b-43a3-9b2c-c324c596142a}";
        private const string Name = "Pcie and Usb Status Diagnostics Plugin";
        private const string LogId = "StatDiag";
        private const string Version = "1.0.0.0";
        private const string Description = "Run Pcie or Usb Status diagnostic tests";
        internal const string ErrorMessage = "Failure during Pcie or Usb Status diagnostics";
        /// <summary>
        /// These two ids are the only items advertised; the same strings name the devices in
        /// CollectData, pick the type in GetSupportedDiagnosticTypes, and become the starting
        /// DeviceId handed to StatusDiagnostic.RunTest.
        /// </summary>
        private const string PcieStatusItemId = "PCIExpress_0";
        private const string UsbStatusItemId = "UsbStatus_0";
        private IStatusDiagnostic _statusDiagnostic;

        public PcieUsbStatusDiagnostic(IAgent agent)
            : base(LogId, PcieUsbStatusDiagnosticInfo.Guid)
        {
            // The checker shares the plugin's log from the base class.
            _statusDiagnostic = new StatusDiagnostic(_log);
        }

        /// <summary>
        /// Retrives the supported device ids for this plugin.
        /// </summary>
        /// <returns>List of string</returns>
        public override List<string> GetItemIds(Guid diagnosticId)
        {
            return new List<string> { PcieStatusItemId, UsbStatusItemId };
        }

        /// <summary>
        /// Generates a list of CommodityDataCommonFormat 
        /// objects that represent devices that this plug-in can test.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public override List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
        {
            // A result object is created only to read its metadata, so both items get the same
            // device type and metadata id.
            var statusMetadata = new PcieUsbStatusDiagnosticResult().Metadata;

            return new List<CommodityDataCommonFormat>()
            {
                new CommodityDataCommonFormat()
                {
                    Name = "PCIeStatus",
                    Description = "PCIe Status",
                    DeviceItemId = PcieStatusItemId,
                    DeviceType = statusMetadata.CommodityType,
                    MetadataId = statusMetadata.DatatypeId,
                    Capability = new List<string>() { "PCI Status" },
                    IsTestable = true,
                },
                new CommodityDataCommonFormat()
                {
                    Name = "UsbStatus",
                    Description = "USB Status",
                    DeviceItemId = UsbStatusItemId,
                    DeviceType = statusMetadata.CommodityType,
                    MetadataId = statusMetadata.DatatypeId,
                    Capability = new List<string>() { "UsbStatus" },
                    IsTestable = true,
                }
            };
        }

        /// <summary>
        /// Get all diagnostic types supported by the specified item.
        /// </summary>
        /// <param name="itemId">The item id for a device is what is returned from 
        /// GetItemIds and the CollectData. The specified itemId must be one of 
        /// the returned item ids for a device.</param>
        /// <returns>A List of DiagnosticTypes</returns>
        public override List<System.Enum> GetSupportedDiagnosticTypes(string itemId)
        {
            // Matching ignores case, and an unknown id still yields a one-element list holding
            // None rather than an empty list.
            return new()
            {
                string.Equals(itemId, PcieStatusItemId, StringComparison.OrdinalIgnoreCase) ? StatusDiagnosticType.Pcie :
                    string.Equals(itemId, UsbStatusItemId, StringComparison.OrdinalIgnoreCase) ? StatusDiagnosticType.Usb :
                         StatusDiagnosticType.None
            };
        }

        /// <summary>
        /// Gets the mapped test name for the given diagnostics type
        /// </summary>
        /// <param name="diagnosticType">diagnostics test type</param>
        /// <returns>mapped test name</returns>
        private string GetTestName(StatusDiagnosticType diagnosticType)
        {
            // Every type other than Pcie, None included, falls through to the USB name; GetTestKey
            // follows the same rule, so name and key always describe the same test.
            return diagnosticType switch
            {
                StatusDiagnosticType.Pcie => "PCI Status Tests",
                _ => "USB Status Tests",
            };
        }

        /// <summary>
        /// Gets the mapped test key for the given diagnostics type
        /// </summary>
        /// <param name="diagnosticType">diagnostics test type</param>
        /// <returns>mapped test key</returns>
        private string GetTestKey(StatusDiagnosticType diagnosticType)
        {
            return diagnosticType switch
            {
                StatusDiagnosticType.Pcie => "idiag.pci.status.test",
                _ => "idiag.usb.status.test",
            };
        }

        /// <summary>
        /// Runs Pcie or Usb Status diagnostics with the specified argument
        /// </summary>
        /// <param name="itemIDs">device Ids</param>
        /// <param name="arguments">Contains DiagnosticType that specifies the type of status diagnostic to run</param>
        /// <param name="progress">Provides progress updates</param>
        /// <param name="cancellationToken">monitors for cancellation requests</param>
        [BaseDiagnostic.DiagnosticMethod]
        private async Task<List<DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>>> RunStatusDiag(List<string> itemIDs, PcieUsbStatusDiagnosticArguments arguments, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            var diagType = arguments.GetDiagnosticType();
            
            // None is rejected before any progress is sent, so the caller gets an exception rather
            // than an empty result.
            if (diagType == StatusDiagnosticType.None)
            {                
                throw new Exception("StatusDiagnosticType is not valid");
            }

            var testName = GetTestName(diagType);
            var testKey = GetTestKey(diagType);

            // inIds holds the single item id matching diagType: PCIExpress_0 for Pcie, UsbStatus_0
            // for Usb.
            var inIds = new List<string>()
            {
                diagType == StatusDiagnosticType.Pcie ? PcieStatusItemId : UsbStatusItemId,
            };

            var devStatuses = GetDeviceStatus(inIds, itemIDs, progress, testName: testName, testKey: testKey);
            var resultList = new List<DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>>();

            // A null status list ends the run with an empty result list and no progress reports
            // from this method.
            if (devStatuses == null)
            {
                return new();
            }

            // cnt counts from one, so a status at position n of m reports n*100/m percent and the
            // last one reports 100.
            var cnt = 1;

            foreach (var (itemID, isDevicePresent, _) in devStatuses)
            {
                // An item whose id belongs to the other diagnostic type is reported as not
                // supported and yields no result; these comparisons are exact and case-sensitive.
                if (string.Equals(itemID, UsbStatusItemId) && arguments.GetDiagnosticType() == StatusDiagnosticType.Pcie)
                {
                    SendNotSupportedProgressUpdate(progress, testName, testKey, "Incorrect ItemId for DiagType");
                }
                else if (string.Equals(itemID, PcieStatusItemId) && arguments.GetDiagnosticType() == StatusDiagnosticType.Usb)
                {
                    SendNotSupportedProgressUpdate(progress, testName, testKey, "Incorrect ItemId for DiagType");
                }
                else if (!isDevicePresent)
                {
                    // Example: with two statuses, an absent device in second position reports
                    // (int)(2 * 100.0 / 2) = 100 percent; in first position it reports 50.
                    SendNoDeviceProgressUpdate(progress, testName, testKey, itemID, (int)(cnt * 100.0 / devStatuses.Count()));
                }
                else
                {
                    // Only present items whose id matches the type are tested, each stamped with
                    // the UTC time at which its result is wrapped.
                    var result = RunStatusTest(diagType, itemID, progress, cancellationToken);
                    resultList.Add(new DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>(result, itemID, DateTimeOffset.UtcNow));
                }

                cnt++;
            }

            // All work above runs synchronously; the finished list is only wrapped in a completed
            // task.
            return await Task.FromResult(resultList);
        }

        /// <summary>
        /// Runs Pcie or Usb Status diagnostics
        /// </summary>
        /// <param name="diagnosticType">Specifies the type of status diagnostic to run</param>
        /// <param name="itemId">device Id</param>
        /// <param name="progress">Provides progress updates</param>
        /// <param name="cancellationToken">monitors for cancellation requests</param>
        private PcieUsbStatusDiagnosticResult RunStatusTest(StatusDiagnosticType diagnosticType, string itemId, IProgress<ProgressUpdate>? progress, CancellationToken cancellationToken)
        {
            // Result and ResultString are placeholders, replaced from the evaluated result key
            // after the test runs.
            var diagnosticsResult = new PcieUsbStatusDiagnosticResult()
            {
                DiagnosticType = diagnosticType,
                OverallResult = new DiagnosticResult { Iteration = 1, TotalIterations = 1, Result = false, ResultString = "Passed" }
            };

            // progressData starts as EnabledNotTested at 0 percent, and its StartTime is the point
            // from which StatusDiagnostic measures every device's Duration. The status code and RE
            // key are fixed per type.
            var progressData = new ProgressUpdate()
            {
                OverallProgress = 0,
                Progress = 0,
                StartTime = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow),
                TestName = GetTestName(diagnosticType),
                TestKey = GetTestKey(diagnosticType),
                ErrorCodeDescription = string.Empty,
                Duration = null,
                Result = ResultType.EnabledNotTested,
                ResultKey = BaseDiagnostic.GetMappedResultKey(ResultType.EnabledNotTested),
                DeviceId = itemId,
                StatusCode = diagnosticType == StatusDiagnosticType.Pcie ? "D0702" : "D0605",
                REKey = diagnosticType == StatusDiagnosticType.Pcie ? "PCIExpress_D0702" : "USBstatus_D0605"
            };

            _log.Trace($"ProgressReport: ItemID: {progressData.DeviceId} \n" +
                      $"Result: {progressData.ResultKey} \n" +
                      $"OverallProgress: {progressData.OverallProgress} \n");

            // A clone is reported because RunTest keeps mutating progressData afterwards.
            progress?.Report(progressData.Clone());
            _log.Trace($"Starting execution of {nameof(PcieUsbStatusDiagnostic)}: {progressData.OverallProgress}% done.");

            // This string is the enumerator name StatusDiagnostic passes to device enumeration.
            var type = diagnosticType == StatusDiagnosticType.Pcie ? "PCI" : "USB";

            // RunTest mutates progressData in place; the overall result is evaluated from the
            // single ResultKey left in it, which is Aborted after a cancellation. Any other
            // exception from RunTest propagates out of this method.
            _statusDiagnostic.RunTest(type, progressData, progress, cancellationToken);

            (diagnosticsResult.OverallResult.ResultString, diagnosticsResult.OverallResult.Result) =
                  BaseDiagnostic.EvaluateOverallResult(new List<string> { progressData.ResultKey });

            _log.Trace($"Completed {nameof(PcieUsbStatusDiagnostic)}: {progressData.OverallProgress}% done with result {diagnosticsResult.OverallResult.ResultString}");
            return diagnosticsResult;
        }      
    }
}
