// Stand-in for Steamworks.NET's sample SteamManager MonoBehaviour: never initialized, as no Steam client runs here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
