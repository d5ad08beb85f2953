/*
 * Checks the problem code of every device reported for one enumerator, PCI or USB, and reports
 * per-device progress by mutating and cloning the caller's ProgressUpdate. RunTest enumerates
 * devices, adds one summary entry keyed by the caller's item id, and marks each entry Passed when
 * its problem code is zero and Failed otherwise. GetMappedId renames device ids by PnP class
 * before they are reported. Success, cancellation and errors all leave OverallProgress at 100.
 */
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using static Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Torritix.TechHub.Common.Utilities.BaseClasses.BaseDiagnostic;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Implementations receive progressData by reference and update it in place as well as
    /// returning a result message.
    /// </summary>
    public interface IStatusDiagnostic
    {
        string RunTest(string enumerator,
                        ProgressUpdate progressData,
                        IProgress<ProgressUpdate>? progress,
                        CancellationToken cancellationToken);
    }

    public class StatusDiagnostic : IStatusDiagnostic
    {
        private readonly IDtpLog _log;
        
        public StatusDiagnostic(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Prefixes a device key by its PnP class, so a Camera key K becomes Webcam_K. USB-class
        /// keys get UsbPort_ only when they start with USB and contain ROOT_HUB, ignoring case;
        /// other USB keys and unlisted classes pass through unchanged.
        /// </summary>
        private static string GetMappedId(string deviceKey, string deviceClass) 
        {
            return deviceClass switch
            {
                "Bluetooth" => "Bluetooth_" + deviceKey,
                "Camera" => "Webcam_" + deviceKey,
                "Net" => "NetworkAdapter_" + deviceKey,
                "Display" => "VideoAdapter_" + deviceKey,
                "Biometric" => "Biometric_" + deviceKey,
                "USB" => deviceKey.StartsWith("USB", StringComparison.OrdinalIgnoreCase) 
                                                  && deviceKey.Contains("ROOT_HUB", StringComparison.OrdinalIgnoreCase) ?
                                                  "UsbPort_" + deviceKey : deviceKey,
                _ => deviceKey,
            };
        }

        /// <summary>
        /// Executes status diagnostics base on the type (enumerator)
        /// and reports back in progress.
        /// </summary>
        /// <param name="enumerator">either USB or PCI</param>
        /// <param name="progressData">Progress data of the device under test</param>
        /// <param name="progress">Used to report incremental progress back to TechHub</param>
        /// <param name="cancellationToken">monitors for cancellation requests</param>
        /// <returns>message to represent result of test</returns>
         public string RunTest(string enumerator,
            ProgressUpdate progressData,
            IProgress<ProgressUpdate>? progress,
            CancellationToken cancellationToken)
        {
            var result = "Passed";
            var devices = new Dictionary<string, DeviceInformation>();
            // Saved so the cancellation path can restore the caller's item id after the loop has
            // overwritten DeviceId.
            var deviceId = progressData.DeviceId;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // An empty enumeration becomes a NotSupportedException, which passes through the
                // general catch and is rethrown.
                DeviceEnumeration.GetAllDevInfoForEnumerator(enumerator, devices);

                if (devices == null || devices.Count == 0)
                {
                    throw new NotSupportedException("No " + enumerator + " devices found on the system");
                }

                var completedWorkCount = 0;

                // The added entry carries the maximum problem code of all enumerated devices, so
                // it fails whenever any device has a nonzero code, and it counts toward the
                // percentage. Add throws if an enumerated device already uses that key.
                devices.Add(progressData.DeviceId, new DeviceInformation() { Name = progressData.DeviceId, ProblemCode =  devices.Values.Select(device => device.ProblemCode).Max() });

                foreach (var device in devices)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Devices with an empty or blank PnP class keep their raw key as DeviceId.
                    progressData.DeviceId = string.IsNullOrWhiteSpace(device.Value.PnPClass) ?
                                            device.Key :
                                            GetMappedId(device.Key, device.Value.PnPClass);

                    progressData.Progress = 0;
                    // Each entry is reported twice, first at 0 percent and then with its result at
                    // 100.
                    progress?.Report(progressData.Clone());                    
                    _log.Trace($"ProgressReport: ItemID: {progressData.DeviceId} \n" +
                               $"Name: {device.Value.Name} \n" +
                               $"Progress: {progressData.Progress}  \n");

                    progressData.Result = device.Value.ProblemCode == 0 ? ResultType.Passed : ResultType.Failed;
                    // Duration is measured from the run's StartTime, not per device, so it grows
                    // with each entry.
                    progressData.Duration = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow) - progressData.StartTime;
                    progressData.Progress = 100;
                    completedWorkCount++;
                    // Example: three devices plus the added entry give four entries, so
                    // OverallProgress goes 25, 50, 75, 100; with three entries it goes 33, 66,
                    // 100. The last entry reaches 100 and sets IsDiagnosticCompleted.
                    progressData.OverallProgress = (int)(((float)completedWorkCount / devices.Count) * 100);
                    progressData.ResultKey = GetMappedResultKey(progressData.Result);

                    if (progressData.OverallProgress == 100)
                    {
                        progressData.IsDiagnosticCompleted = true;
                    }

                    progress?.Report(progressData.Clone());
                     _log.Trace($"ProgressReport: ItemID: {progressData.DeviceId} \n" +
                               $"Name: {device.Value.Name} \n" +
                               $"Result: {progressData.ResultKey} \n" +
                               $"Progress: {progressData.Progress} \n" +
                               $"OverallProgress: {progressData.OverallProgress} \n");

                    // Once any entry fails, the message stays Failed.
                    result = progressData.Result == ResultType.Failed ? "Failed" : result;
                }
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                // Only cancellation from this token lands here; it reports Aborted at 100 percent,
                // so the finally block sends nothing more.
                result = "The diagnostic was canceled";

                progressData.DeviceId = deviceId;
                progressData.Progress = 100;
                progressData.OverallProgress = 100;
                progressData.Result = ResultType.Aborted;
                progressData.ResultKey = GetMappedResultKey(progressData.Result);

                progress?.Report(progressData.Clone());
                return result;
            }
            catch (Exception ex)
            {
                // Error is set on progressData before rethrowing, and the finally block then
                // reports it at 100 percent unless progress had already reached 100.
                progressData.Result = ResultType.Error;
                progressData.ResultKey = GetMappedResultKey(progressData.Result);
                var errorMessage = "An exception occurred while running status diagnostics";
                result = errorMessage + ": " + ex.Message;
                _log.Error(nameof(StatusDiagnostic)).Debug(ex, $"RunTest: {errorMessage}.");
                throw;
            }
            finally
            {
                if (progressData.OverallProgress != 100)
                {
                    progressData.OverallProgress = 100;
                    progressData.IsDiagnosticCompleted = true;
                    progress?.Report(progressData.Clone());

                }

                _log.Info($"{nameof(PcieUsbStatusDiagnostic)}: Completed execution: {progressData.OverallProgress}% done with result {result}");
            }

            return result;
        }
    }
}
