// Stand-in for the host's SDK: the result and progress types that a diagnostic hands the host.
using Google.Protobuf.WellKnownTypes;
using System;

namespace Torritix.TechHub.DiagnosticResults
{
    /// <summary>
    /// Result of a test, from the best to the worst.
    /// </summary>
    public enum ResultType
    {
        Passed,
        EnabledNotTested,
        NotSupported,
        NoDevice,
        Aborted,
        Failed,
        Error,
    }

    /// <summary>
    /// One progress report of a running diagnostic.
    /// </summary>
    public class ProgressUpdate
    {
        /// <summary>
        /// The device under test.
        /// </summary>
        public string? DeviceId { get; set; }

        /// <summary>
        /// Progress of the device under test, in percent.
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Progress of the whole diagnostic, in percent.
        /// </summary>
        public int OverallProgress { get; set; }

        /// <summary>
        /// True once the diagnostic has finished.
        /// </summary>
        public bool IsDiagnosticCompleted { get; set; }

        /// <summary>
        /// The test's name.
        /// </summary>
        public string? TestName { get; set; }

        /// <summary>
        /// The test's key.
        /// </summary>
        public string? TestKey { get; set; }

        /// <summary>
        /// The result so far.
        /// </summary>
        public ResultType Result { get; set; }

        /// <summary>
        /// The key of the result so far.
        /// </summary>
        public string? ResultKey { get; set; }

        /// <summary>
        /// What went wrong, if anything.
        /// </summary>
        public string? ErrorCodeDescription { get; set; }

        /// <summary>
        /// The test's status code.
        /// </summary>
        public string? StatusCode { get; set; }

        /// <summary>
        /// The test's result entry key.
        /// </summary>
        public string? REKey { get; set; }

        /// <summary>
        /// When the test started.
        /// </summary>
        public Timestamp? StartTime { get; set; }

        /// <summary>
        /// How long the test has run.
        /// </summary>
        public Duration? Duration { get; set; }

        /// <summary>
        /// A copy of this update, for reporting while the original keeps changing.
        /// </summary>
        public ProgressUpdate Clone()
        {
            return (ProgressUpdate)MemberwiseClone();
        }
    }

    /// <summary>
    /// The overall result of one diagnostic run.
    /// </summary>
    public class DiagnosticResult
    {
        /// <summary>
        /// The iteration this result belongs to.
        /// </summary>
        public int Iteration { get; set; }

        /// <summary>
        /// How many iterations the run has.
        /// </summary>
        public int TotalIterations { get; set; }

        /// <summary>
        /// True when the run passed.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// The result's name.
        /// </summary>
        public string? ResultString { get; set; }
    }

    /// <summary>
    /// One result of a diagnostic, for the item it was run on.
    /// </summary>
    public class DiagnosticsDatatypeItem<T>
    {
        public DiagnosticsDatatypeItem(T data, string itemId, DateTimeOffset timestamp)
        {
            Data = data;
            ItemId = itemId;
            Timestamp = timestamp;
        }

        /// <summary>
        /// The result.
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// The item the result is for.
        /// </summary>
        public string ItemId { get; }

        /// <summary>
        /// When the result was made.
        /// </summary>
        public DateTimeOffset Timestamp { get; }
    }
}
