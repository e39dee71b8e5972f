/*
 * Maps a status string to WebAppStatus. Only exact, case-sensitive "Initialized" and
 * "SessionEstablished" match; any other string, null included, gives NotInitialized.
 */
using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Utils;

public static class WebAppStatusExtensions
{
    public static WebAppStatus Create(string status)
    {
        return status switch
        {
            "Initialized" => WebAppStatus.Initialized,
            "SessionEstablished" => WebAppStatus.SessionEstablished,
            _ => WebAppStatus.NotInitialized
        };
    }

}
