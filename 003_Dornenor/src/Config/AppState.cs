/*
 * Builds the web app address for a user and carries two sign-in screen flags. Consumer users get
 * the fixed consumer URL; all others get the commercial template with its placeholders filled in.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Dornenor.Contracts.Entities;
using Dornenor.Entities;

namespace Dornenor.Config;

public class AppState
{
    public static Uri BuildWebAppUrl(User user)
    {
        if (user.Type.HasFlag(UserType.Consumer))
        {
            return AppConfiguration.ConsumerAppUrl;
        }
        var replacements = new Dictionary<string, string>
        {
            { "{hostname}", user.SharePointHostname },
            { "{language}", HttpUtility.UrlEncode(AppConfiguration.AppLanguageCode) },
        };
        var url = AppConfiguration.CommercialAppUrl;
        foreach (var (key, value) in replacements)
        {
            // Placeholders match in any case, so {Language} is replaced too; only the language tag
            // is URL-encoded.
            url = url.Replace(key, value, StringComparison.OrdinalIgnoreCase);
        }
        return new Uri(url);
    }

    public bool IsSignInScreenShown { get; set; }
    public bool MuteErrorOnSignInScreen { get; set; }
}
