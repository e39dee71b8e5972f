/*
 * Copies the parts of an MSAL authentication result that the application keeps: the access and ID
 * tokens, the home account id, and optional timing metadata. MicrosoftLoggedInResult.Create takes
 * the fields straight from the result and passes its metadata to
 * MicrosoftAuthPerformanceMetadata.Create. That method turns MSAL's enum values into strings so
 * they can be logged and serialized by name. Each metadata property carries a Log attribute tagged
 * as system metadata. If the result has no metadata, the performance part is null.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Microsoft.Identity.Client;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

public class MicrosoftLoggedInResult
{
    public string? AccessToken { get; private set; }
    public string? IdToken { get; private set; }
    public AccountId? HomeAccountId { get; private set; }
    public MicrosoftAuthPerformanceMetadata? PerformanceMetadata { get; private set; }

    /// <summary>
    /// Dereferences result.Account, so the result must contain an account.
    /// </summary>
    public static MicrosoftLoggedInResult Create(AuthenticationResult result, AcquireTokenApiName acquireTokenApiName)
    {
        return new MicrosoftLoggedInResult
        {
            AccessToken = result.AccessToken,
            IdToken = result.IdToken,
            HomeAccountId = result.Account.HomeAccountId,
            PerformanceMetadata = MicrosoftAuthPerformanceMetadata.Create(
                result.AuthenticationResultMetadata,
                acquireTokenApiName
            )
        };
    }
}

public class MicrosoftAuthPerformanceMetadata
{
    [Log("How long it took to return tokens.", DataTag.SystemMetadata)]
    [JsonPropertyName("durationTotalInMs")]
    public long? DurationTotalInMs { get; private set; }

    [Log("How long it took to fetch tokens from the cache.", DataTag.SystemMetadata)]
    [JsonPropertyName("durationInCacheInMs")]
    public long? DurationInCacheInMs { get; private set; }

    [Log("How long it took to fetch tokens from the HTTP request.", DataTag.SystemMetadata)]
    [JsonPropertyName("durationInHttpInMs")]
    public long? DurationInHttpInMs { get; private set; }
    
    [Log("Where the tokens were fetched from.", DataTag.SystemMetadata)]
    [JsonPropertyName("tokenSource")]
    public string? TokenSource { get; private set; }
    
    [Log("The reason why the cache was invalidated.", DataTag.SystemMetadata)]
    [JsonPropertyName("cacheRefreshReason")]
    public string? CacheRefreshReason { get; private set; }
    
    /// <summary>
    /// Also passes the enum type to the Log attribute; the property itself holds the enum name as a
    /// string.
    /// </summary>
    [Log("Name of the MSAL acquire token method called.", DataTag.SystemMetadata, typeof(AcquireTokenApiName))]
    [JsonPropertyName("acquireTokenApiName")]
    public string? AcquireTokenApiName { get; private set; }

    /// <summary>
    /// Returns null when MSAL gives no metadata, so callers must allow PerformanceMetadata to be
    /// absent.
    /// </summary>
    public static MicrosoftAuthPerformanceMetadata? Create(AuthenticationResultMetadata? metadata, AcquireTokenApiName acquireTokenApiName)
    {
        if (metadata == null)
        {
            return null;
        }
        
        // The duration values are copied as they are; the token source, cache refresh reason and
        // API name become their enum names through ToString.
        return new MicrosoftAuthPerformanceMetadata
        {
            DurationTotalInMs = metadata.DurationTotalInMs,
            DurationInCacheInMs = metadata.DurationInCacheInMs,
            DurationInHttpInMs = metadata.DurationInHttpInMs, 
            TokenSource = metadata.TokenSource.ToString(),
            CacheRefreshReason = metadata.CacheRefreshReason.ToString(),
            AcquireTokenApiName = acquireTokenApiName.ToString()
        };
    }
    
#region Constructors
    
    [JsonConstructor]
    private MicrosoftAuthPerformanceMetadata() {}
        
#endregion

}
