using System.Collections.Specialized;
using System.Web;

namespace Dornenor.Utils;

public static class HttpUtilityExtensions
{
    /// <summary>
    /// Reads a query such as "?a=1&amp;b=2", with or without its leading '?', into its names and
    /// decoded values.
    /// </summary>
    public static NameValueCollection FromQueryString(this string query) => HttpUtility.ParseQueryString(query ?? string.Empty);

    /// <summary>
    /// Writes the names and values back as an encoded query without a leading '?'.
    /// </summary>
    public static string ToQueryString(this NameValueCollection query)
    {
        var collection = HttpUtility.ParseQueryString(string.Empty);
        collection.Add(query);
        return collection.ToString() ?? string.Empty;
    }
}
