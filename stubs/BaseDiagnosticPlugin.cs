// Stand-in for the host's SDK: the base class of a diagnostic plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.TechHub.Common;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// What the host calls on every diagnostic plug-in, and the helpers it gives them.
    /// </summary>
    public abstract class BaseDiagnosticPlugin
    {
        protected readonly IDtpLog _log;

        protected BaseDiagnosticPlugin(string logId, Guid diagnosticId)
        {
            _log = new DtpLog(logId);
        }

        /// <summary>
        /// The ids of the items the plug-in can test.
        /// </summary>
        public abstract List<string> GetItemIds(Guid diagnosticId);

        /// <summary>
        /// The items the plug-in can test.
        /// </summary>
        public abstract List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);

        /// <summary>
        /// The diagnostic types an item supports.
        /// </summary>
        public abstract List<Enum> GetSupportedDiagnosticTypes(string itemId);

        /// <summary>
        /// Null when no ids are requested, else one entry per requested id, in order, present
        /// when it is one of the candidate ids.
        /// </summary>
        protected List<(string ItemId, bool IsDevicePresent, string? Message)>? GetDeviceStatus(List<string> candidateIds,
            List<string>? requestedIds,
            IProgress<ProgressUpdate>? progress,
            string testName,
            string testKey)
        {
            if (requestedIds == null || requestedIds.Count == 0)
            {
                return null;
            }

            return requestedIds.Select(id => (id, candidateIds.Contains(id), (string?)null)).ToList();
        }

        /// <summary>
        /// Reports that the test can't be run as asked.
        /// </summary>
        protected void SendNotSupportedProgressUpdate(IProgress<ProgressUpdate>? progress, string testName, string testKey, string message)
        {
            progress?.Report(new ProgressUpdate
            {
                TestName = testName,
                TestKey = testKey,
                ErrorCodeDescription = message,
                Result = ResultType.NotSupported,
                ResultKey = BaseDiagnostic.GetMappedResultKey(ResultType.NotSupported),
            });
        }

        /// <summary>
        /// Reports that the item is not on the machine.
        /// </summary>
        protected void SendNoDeviceProgressUpdate(IProgress<ProgressUpdate>? progress, string testName, string testKey, string itemId, int overallProgress)
        {
            progress?.Report(new ProgressUpdate
            {
                DeviceId = itemId,
                OverallProgress = overallProgress,
                TestName = testName,
                TestKey = testKey,
                Result = ResultType.NoDevice,
                ResultKey = BaseDiagnostic.GetMappedResultKey(ResultType.NoDevice),
            });
        }
    }
}
