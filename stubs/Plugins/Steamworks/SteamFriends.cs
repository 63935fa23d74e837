// Stand-in for Steamworks.NET's SteamFriends: no Steam user, so the persona name is empty.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() => "";
    }
}
