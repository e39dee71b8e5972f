/*
 * Models the signed-in user's identity: object, tenant and identifier ids, SharePoint host and
 * environments, a user type, and an expiry stored as Unix seconds. The constructors build the
 * three states. The parameterless default has type None and DefaultToSystemAccount true. A full
 * constructor builds an account user, and commercial users expire after 24 hours. A copy
 * constructor, for commercial users only, adds rollout and cloud environments. Validate checks
 * that the stored fields match the type. It accepts only the listed flag combinations and the
 * field rules for each kind, and it returns false instead of throwing.
 */
using Dornenor.Config;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

public class User : IUser
{
    /// <summary>
    /// Starts true, so a deserialized or default user is an unauthenticated one. Both account
    /// constructors clear it or copy it.
    /// </summary>
    [JsonPropertyName("defaultToSystemAccount")]
    [Log("Whether the app should attempt auto-login", DataTag.SystemMetadata, new object[] { "Unauthenticated", typeof(bool), "Authenticated", false }, LogFieldTypeFormat.KeyValuePair)]
    public bool DefaultToSystemAccount { get; private set; } = true;
    
    #region Constructors
    
    [JsonConstructor]
    public User() {}
    
    public User(bool defaultToSystemAccount)
    {
        DefaultToSystemAccount = defaultToSystemAccount;
    }
    
    /// <summary>
    /// Only users with the Commercial flag get an expiry, 86400 seconds from now. Others keep the
    /// default far-future expiry.
    /// </summary>
    public User(AccountId accountId, string sharePointHostname, UserType userType)
    {
        ObjectId = accountId.ObjectId;
        TenantId = accountId.TenantId;
        Identifier = accountId.Identifier;
        SharePointHostname = sharePointHostname;
        SharePointRolloutEnvironment = null;
        SharePointCloudEnvironment = null;
        Type = userType;
        DefaultToSystemAccount = false;
        if (userType.HasFlag(UserType.Commercial))
        {
            ExpiredAt = DateTime.UtcNow.AddSeconds(CacheSeconds);
        }
    }

    /// <summary>
    /// Any user without the Commercial flag throws. Whitespace-only environments become null, and
    /// the expiry and the other fields are copied unchanged.
    /// </summary>
    public User(User user, string? sharePointRolloutEnvironment, string? sharePointCloudEnvironment)
    {
        if (!user.Type.HasFlag(UserType.Commercial))
        {
            throw new NotImplementedException();
        }

        //null out environment settings if whitespace
        sharePointRolloutEnvironment = sharePointRolloutEnvironment?.Trim();
        sharePointCloudEnvironment = sharePointCloudEnvironment?.Trim();

        if (string.IsNullOrEmpty(sharePointRolloutEnvironment))
        {
            sharePointRolloutEnvironment = null;
        }

        if (string.IsNullOrEmpty(sharePointCloudEnvironment))
        {
            sharePointCloudEnvironment = null;
        }

        ObjectId = user.ObjectId;
        TenantId = user.TenantId;
        Identifier = user.Identifier;
        SharePointHostname = user.SharePointHostname;
        SharePointRolloutEnvironment = sharePointRolloutEnvironment;
        SharePointCloudEnvironment = sharePointCloudEnvironment;
        Type = user.Type;
        DefaultToSystemAccount = user.DefaultToSystemAccount;
        ExpiredAt = user.ExpiredAt;
    }
    #endregion
    
    #region Properties
    
    
    [JsonPropertyName("oid")]
    public string? ObjectId { get; private set; }
    
    [JsonPropertyName("tid")]
    public string? TenantId { get; private set; }
    
    /// <summary>
    /// Defaults to the largest DateTimeOffset in Unix seconds, so a user without an explicit expiry
    /// never expires.
    /// </summary>
    [JsonPropertyName("expiredAt")]
    private long expiredAt { get; set; } = DateTimeOffset.MaxValue.ToUniversalTime().ToUnixTimeSeconds();
    
    [JsonPropertyName("sharePointHostname")]
    public string? SharePointHostname { get; private set; }
    
    [JsonPropertyName("sharePointRolloutEnvironment")]
    public string? SharePointRolloutEnvironment { get; private set; }
    
    [JsonPropertyName("sharePointCloudEnvironment")]
    public string? SharePointCloudEnvironment { get; private set; }
    
    [JsonPropertyName("identifier")]
    public string? Identifier { get; private set; }
    
    [JsonIgnore]
    [Log("When the user object is expired.", DataTag.SystemMetadata)]
    public DateTime ExpiredAt 
    {
        get
        {
            return DateTimeOffset.FromUnixTimeSeconds(this.expiredAt).UtcDateTime;
        }
        private set
        {
            // Stored at one-second resolution, so sub-second precision is lost when set and read
            // back.
            this.expiredAt = new DateTimeOffset(value.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
    
    [JsonPropertyName("type")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [Log("The type of the user.", DataTag.SystemMetadata)]
    public UserType Type { get; private set; }

    /// <summary>
    /// 60 × 60 × 24 = 86400 seconds, both the commercial expiry window and the upper limit Validate
    /// allows.
    /// </summary>
    private const double CacheSeconds = 60 * 60 * 24;

    /// <summary>
    /// Consumer combined with Commercial, and EUDB or GCC without Commercial, are rejected by
    /// Validate.
    /// </summary>
    private static readonly UserType[] ValidCombinations = new[] { UserType.None, UserType.Consumer, UserType.Commercial, UserType.Commercial | UserType.EUDB, UserType.Commercial | UserType.GCC };

    #endregion

    public static bool IsTenantMSA(string? tenantId)
    {
        return string.Equals(AppConfiguration.AzureActiveDirectoryMSATenantId, tenantId, StringComparison.OrdinalIgnoreCase);
    }

    public bool IsExpired()
    {
        return DateTime.UtcNow > ExpiredAt;
    }

    public bool Validate()
    {
        try
        {
            if (!ValidCombinations.Contains(Type))
            {
                return false;
            }

            // A None user is valid only if every id, the SharePoint host and both environments are
            // null.
            if (Type == UserType.None)
            {
                return ObjectId is null && TenantId is null && Identifier is null && SharePointHostname is null && SharePointRolloutEnvironment is null && SharePointCloudEnvironment is null;
            }
            
            // Any account user still marked to default to the system account is invalid.
            if (DefaultToSystemAccount)
            {
                return false;
            }

            // Constructing AccountId validates the three ids and throws on bad input, which the
            // catch below turns into false.
            if (Type.HasFlag(UserType.Consumer))
            {
                // Validation occurs on construction
                new AccountId(Identifier, ObjectId, TenantId);
                
                if (ObjectId is null || !IsTenantMSA(TenantId) || SharePointHostname is not null || SharePointRolloutEnvironment is not null || SharePointCloudEnvironment is not null)
                {
                    // Consumer accounts should not have sharepoint
                    return false;
                }
            }
            if (Type.HasFlag(UserType.Commercial))
            {
                // Validation occurs on construction
                new AccountId(Identifier, ObjectId, TenantId);
                
                // A commercial user needs an object id, a non-MSA tenant and a SharePoint host.
                if (ObjectId is null || TenantId is null || IsTenantMSA(TenantId) || SharePointHostname is null)
                {
                    // Commercial non-anonymous accounts should have accountId with sharepoint
                    return false;
                }
                // An expired user passes this check. A user that is not expired must expire within
                // 86400 seconds, so the default far-future expiry fails here.
                if (!IsExpired())
                {
                    // expiredAt must not be more than 24 hours ahead in time because this is our JWT refresh cache
                    if ((this.ExpiredAt - DateTime.UtcNow).TotalSeconds > CacheSeconds)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }
        catch
        {
            return false;
        }
    }
}
