/*
 * Lists file kinds numbered implicitly from ParamFile = 0 to EELogs = 5.
 */
namespace GARSAREX.cLink
{
    public enum cLinkFileType
    {
        ParamFile = 0,
        BootCode,
        MainCode,
        WeldSet,
        FatalLog,
        EELogs 
    }
}
