/*
 * Lists asset bundle storage choices: LZMA or LZ4 compression, or Resources.
 */
namespace Rebar.Util
{
    public enum AssetBundleCompression
    {
        LZMA,
        LZ4,
        Resources
    }
}
