using System.Runtime.Caching;

namespace Dornenor.Utils;

public static class GeneralHelper
{
    /// <summary>
    /// How long a key counts as seen.
    /// </summary>
    private static readonly TimeSpan DuplicateWindow = TimeSpan.FromMinutes(1);

    /// <summary>
    /// True when the key was seen within the window; otherwise the key is remembered and false is
    /// returned, so only the first of several reports goes on.
    /// </summary>
    public static bool IsDuplicated(ObjectCache cache, string key)
    {
        return !cache.Add(key, true, DateTimeOffset.UtcNow.Add(DuplicateWindow));
    }
}
