/*
 * Lists device kinds numbered 0–2; two names match cLinkAttributes enumerations.
 */
namespace GARSAREX.cLink
{
    public enum cLinkDeviceType
    {
        sbLinkSwitchboard = 0,
        PowerFactorCorrection,
        Switchboard
    }
}
