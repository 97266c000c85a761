namespace Melratra
{
    /// <summary>
    /// Raised by PortScanner once every address of the local subnet has answered or timed out.
    /// </summary>
    public delegate void PingProbeCompleted(object sender, PingProbeCompletedArguments e);
}
