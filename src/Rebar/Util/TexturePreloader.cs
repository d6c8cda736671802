namespace Rebar.Util
{
    /// <summary>
    /// Records whether the protected textures were preloaded intact. Nothing in this build performs
    /// that preload, so the flag stays false: the tamper check stays in force (reduced textures and
    /// catches, and the appHacked report to the server).
    /// </summary>
    public static class TexturePreloader
    {
        public static bool TexturePreloadSuccess { get; private set; }
    }
}
