/*
 * Describes who activated the app through an alias, correlation id and session id, usually read
 * from a query string. The query-string overloads read utm_source, session-id and correlation-id,
 * falling back to caller defaults. For the REFERRER_SOURCE_PHOTOS alias they also fall back to
 * utm_content. All paths end in the core Create. It returns null when all three values are blank
 * and keeps the correlation id only if it is a GUID, an integer-underscore-GUID session id, or a
 * correlation vector that parses and prints back identically. ToNameValueCollection writes the
 * non-empty values back under the same keys.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Utils;
using Microsoft.CommonSchema.Services.Logging;
using System;
using System.Collections.Specialized;
using System.Text.Json.Serialization;
using DataTag = Dornenor.Contracts.Loggers.DataTag;

namespace Dornenor.Entities;

public class Referrer
{
    private const string REFERRER_SOURCE_PHOTOS = "photosuwp";

    /// <summary>
    /// The blank check runs before validation, so a referrer with only an invalid correlation id
    /// still produces an instance whose three values may be blank or null.
    /// </summary>
    public static Referrer? Create(string? alias = null, string? correlationId = null, string? sessionId = null)
    {
        if (string.IsNullOrWhiteSpace(alias) && string.IsNullOrWhiteSpace(correlationId) &&
            string.IsNullOrWhiteSpace(sessionId))
        {
            return null;
        }

        // Defaults pass through this validation too; a rejected id is dropped and the rest of the
        // referrer is kept.
        if (!ValidateCorrelationId(correlationId))
        {
            correlationId = null;
        }

        return new Referrer
        {
            Alias = alias,
            CorrelationId = correlationId,
            SessionId = sessionId
        };
    }

    public static Referrer? Create(string queryString, string? defaultAlias = null, string? defaultCorrelationId = null, string? defaultSessionId = null)
    {
        return Create(HttpUtilityExtensions.FromQueryString(queryString), defaultAlias, defaultCorrelationId, defaultSessionId);
    }
    
    /// <summary>
    /// Defaults apply only when a key is missing, because Get returns null then. A key present with
    /// an empty value keeps the empty string for alias and session id.
    /// </summary>
    public static Referrer? Create(NameValueCollection queryParams, string? defaultAlias = null, string? defaultCorrelationId = null, string? defaultSessionId = null)
    {
        // We use app id as utm_source. Different versions of photos app may have different app ids.
        var alias = queryParams.Get("utm_source") ?? defaultAlias;

        var sessionId = queryParams.Get("session-id") ?? defaultSessionId;

        // Win10 version of Photos app sends rendererId within correlation-id. Earlier, we avoided storing rendererIds in
        // correlation-ids and had it only in PartC.eventContext. But since we do not control that data, we rely on
        // correlation-id for now.
        var correlationId = GetCorrelationId(alias, queryParams, defaultCorrelationId);

        return Create(alias, correlationId, sessionId);
    }

    #region Properties

    [JsonPropertyName("alias")]
    [Log("The alias of the referrer activating Dornenor.", DataTag.SystemMetadata)]
    public string? Alias { get; private set; }

    [JsonPropertyName("correlationId")]
    public string? CorrelationId { get; private set; }

    [JsonPropertyName("sessionId")]
    public string? SessionId { get; private set; }

    #endregion

    /// <summary>
    /// Only non-empty values are written, and the correlation id always goes under
    /// "correlation-id", never "utm_content".
    /// </summary>
    public NameValueCollection ToNameValueCollection()
    {
        var dictionary = new NameValueCollection();

        if (!string.IsNullOrEmpty(Alias))
        {
            dictionary.Add("utm_source", Alias);
        }

        if (!string.IsNullOrEmpty(CorrelationId))
        {
            dictionary.Add("correlation-id", CorrelationId);
        }

        if (!string.IsNullOrEmpty(SessionId))
        {
            dictionary.Add("session-id", SessionId);
        }

        return dictionary;
    }

    /// <summary>
    /// An empty or missing correlation-id falls through. The alias comparison ignores case, so
    /// "PhotosUWP" also selects the utm_content value.
    /// </summary>
    private static string? GetCorrelationId(string? alias, NameValueCollection queryParams, string? defaultCorrelationId = null)
    {
        var value = queryParams.Get("correlation-id");
        
        if (!string.IsNullOrEmpty(value))
        {
            return value;
        }

        // For backwards compatibility with photos app
        if (string.Equals(alias, REFERRER_SOURCE_PHOTOS, StringComparison.OrdinalIgnoreCase))
        {
            return queryParams.Get("utm_content") ?? defaultCorrelationId;
        }

        return defaultCorrelationId;
    }

    /// <summary>
    /// Null or blank input fails all three checks and returns false.
    /// </summary>
    private static bool ValidateCorrelationId(string? correlationId)
    {
        if (Guid.TryParse(correlationId, out _))
        {
            return true;
        }

        if (IsPhotosSessionId(correlationId))
        {
            return true;
        }

        if (IsCorrelationVector(correlationId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Accepts exactly one underscore splitting an int and a GUID, for example "12345_" followed by
    /// a GUID. A first part outside the int range, or a second underscore, fails.
    /// </summary>
    private static bool IsPhotosSessionId(string? correlationId)
    {
        // Local session used by win10 photos app
        if (string.IsNullOrWhiteSpace(correlationId))
        {
            return false;
        }

        // Session Starts with unix timestamp (which is positive number)
        if (!correlationId.Contains('_', StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var parts = correlationId.Split('_');

        if (parts.Length != 2)
        {
            return false;
        }

        return int.TryParse(parts[0], out _)
               && Guid.TryParse(parts[1], out _);
    }

    /// <summary>
    /// Any parse exception, including one for null input, counts as not a vector. The exact ordinal
    /// round trip rejects strings that parse but print differently.
    /// </summary>
    private static bool IsCorrelationVector(string? correlationId)
    {
        // Source from photos, when creating a correlation vector using `new CorrelationVector()`
        try
        {
            var cv = CorrelationVector.Parse(correlationId);
            return correlationId.Equals(cv.ToString(), StringComparison.Ordinal);
        }
        catch
        {
            return false;
        }
    }
}
