// Stand-in for Steamworks.NET's SteamUserStats: no Steam client, so every call fails.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName) => false;

        public static bool StoreStats() => false;
    }
}
