/*
 * Lists request categories; SessionControl is pinned to zero, so ContentList is one and
 * GameDataTransfer is two.
 */
namespace Rebar.Sauron
{
    public enum RequestType
    {
        SessionControl = 0,
        ContentList,
        GameDataTransfer
    }
}
