/*
 * Lists when level downloads are permitted: never, only over Wi-Fi, or always.
 */
namespace Rebar.Util
{
    public enum LevelDownloadAllowance
    {
        Never,
        WifiOnly,
        Always
    }
}
