/*
 * Lists three operating states, coded 0 for Off up to 2.
 */
namespace GARSAREX.UserInterface
{
    public enum HMIParameterOperatingStatus
    {
        Off = 0,
        Manual = 1,
        Automatic = 2
    }
}
