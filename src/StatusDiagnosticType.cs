namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// The kind of status diagnostic to run.
    /// </summary>
    public enum StatusDiagnosticType
    {
        None,
        Pcie,
        Usb,
    }
}
