using System;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Identifies the status diagnostic.
    /// </summary>
    public static class PcieUsbStatusDiagnosticInfo
    {
        /// <summary>
        /// The diagnostic's id, which is the plug-in's id.
        /// </summary>
        public static readonly Guid Guid = new("20a206ca-bf1b-43a3-9b2c-c324c596142a");
    }
}
