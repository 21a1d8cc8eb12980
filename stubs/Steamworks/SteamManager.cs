// Stand-in for the SteamManager script that comes with Steamworks.NET: it answers as a machine
// without Steam would, so Steam is never initialised.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    // Steam cannot be reached here, so SteamAPI.Init never succeeds and nothing sets this true.
    public static bool Initialized
    {
        get { return false; }
    }
}
