using System;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// The arguments the host passes to a status diagnostic run.
    /// </summary>
    public class PcieUsbStatusDiagnosticArguments
    {
        /// <summary>
        /// The name of the diagnostic type to run, e.g. Pcie or Usb.
        /// </summary>
        public string? DiagnosticType { get; set; }

        /// <summary>
        /// The diagnostic type named by DiagnosticType; None when it is unset or unknown.
        /// </summary>
        public StatusDiagnosticType GetDiagnosticType()
        {
            return Enum.TryParse<StatusDiagnosticType>(DiagnosticType, true, out var diagnosticType) && Enum.IsDefined(diagnosticType) ?
                diagnosticType :
                StatusDiagnosticType.None;
        }
    }
}
