/*
 * Numbers the server requests. Values run implicitly from ListPorts at 0 to SetWatchdogTimeout at
 * 18, then jump to 30 and to 100 through 102.
 */
namespace GARSAREX
{
    /// <summary>
    /// Defines the types of commands the TerminalPort Server can understand
    /// </summary>
    public enum ServerCommands : int
    {
        ListPorts = 0,
        AcquirePortByName,
        AcquirePortByID,
        GetBaudRate,
        SetBaudRate,
        KillConnections,
        GetWindowsError,
        EnterCriticalSect,
        LeaveCriticalSect,
        RescanPorts,
        ReleasePort,
        GetPortInfo,
        GetSessionID,
        SetConnectionTimeout,
        CreateUDP,
        Trigger,
        Keepalive,
        LincNetCommand,
        /// <summary>
        /// Adding a member above here shifts this and all earlier implicit values after it.
        /// </summary>
        SetWatchdogTimeout,
        GetObjectAddress = 30,
        GetServerNetworkName = 100,
        GetServerSpecs,
        GetServerCurrentUser
    }
}
