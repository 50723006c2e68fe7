/*
 * Two-value on/off state kept on an automation.
 */
namespace AssemblyCSharp.TrackObjects
{
    public enum AutomationState
    {
        Off,
        On
    }
}
