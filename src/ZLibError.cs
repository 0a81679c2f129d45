namespace GARSAREX
{
    /// <summary>
    /// Defines the zlib error codes.
    /// </summary>
    public enum ZLibError : int
    {
        /// <summary>
        /// These numbers follow the return codes of the zlib library, so they must not be
        /// renumbered.
        /// </summary>
        VersionError = -6,
        BufError = -5,
        MemError = -4,
        DataError = -3,
        StreamError = -2,
        ErrNo = -1,
        Success = 0,
        StreamEnd = 1,
        NeedDict = 2
    }

}
