namespace Melratra
{
    /// <summary>
    /// Raised by PortScanner when a ping sweep of the local subnet has finished.
    /// </summary>
    public delegate void PingProbeCompleted(object sender, PingProbeCompletedArguments e);
}
