/*
 * Gives each server failure a fixed code in the 19000 range, grouped by hundreds: port and session
 * errors in 190xx, general failures in 191xx, UDP in 192xx, connection and data in 193xx, HSL
 * framing in 194xx, and 19999 as the catch-all.
 */
namespace GARSAREX
{
    /// <summary>
    /// Defines the possible server exceptions.
    /// </summary>
    public enum ServerError : int
    {
        /// <summary>
        /// Every value is explicit, so members can be reordered without changing codes; the
        /// underscores are only digit separators.
        /// </summary>
        NoPortCaptured = 19_000,
        NoPortsAvailable = 19_001,
        GetBaudFailed = 19_002,
        SetBaudFailed = 19_003,
        AccessDenied = 19_004,
        PortDoesNotExist = 19_005,
        TimedOut = 19_006,
        SessionInvalid = 19_007, // TCP Sockets only.
        SocketResetting = 19_008, // TCP Sockets only.
        SessionNotReady = 19_009, // TCP Sockets only.
        PortBusy = 19_010,
        FunctionNotImplemented = 19_100,
        WindowsError = 19_101,
        SequenceError = 19_102,
        UDPBadPort = 19_200,
        UDPCantBroadcast = 19_201,
        UDPResourceUnavailable = 19_202,
        UDPPeriodUnsupported = 19_203,
        UDPBadDataId = 19_204,
        ConnectionNotEstablished = 19_300,
        DataFormatInvalid = 19_301,
        UserCancelled = 19_302,
        HSLTooMuchData = 19_400,
        HSLBadFrame = 19_401,
        HSLBadChecksum = 19_402,
        HSLNotAcknowledged = 19_403,
        Unknown = 19_999
    }

}
