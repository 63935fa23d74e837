// Stand-in for Steamworks.NET's SteamAPI: no Steam client here, so the licence check always asks for a restart through Steam.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => true;
    }
}
