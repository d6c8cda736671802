/*
 * Lists states a level download can report: not started, downloading, canceled, success, failed,
 * or not downloading.
 */
namespace Rebar.Util
{
    public enum LevelDownloadStatus
    {
        NotStarted,
        Downloading,
        Canceled,
        Success,
        Failed,
        NotDownloading
    }
}
