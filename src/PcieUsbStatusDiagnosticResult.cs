using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// The result of a status diagnostic run on one item.
    /// </summary>
    public class PcieUsbStatusDiagnosticResult
    {
        /// <summary>
        /// The kind of status diagnostic that was run.
        /// </summary>
        public StatusDiagnosticType DiagnosticType { get; set; }

        /// <summary>
        /// Passed or the worst result of the item's devices.
        /// </summary>
        public DiagnosticResult? OverallResult { get; set; }

        /// <summary>
        /// The commodity type and datatype id of this result.
        /// </summary>
        public DatatypeMetadata Metadata => new()
        {
            CommodityType = "Status",
            DatatypeId = typeof(PcieUsbStatusDiagnosticResult).FullName,
        };
    }
}
