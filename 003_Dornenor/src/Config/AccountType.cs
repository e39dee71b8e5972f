namespace Dornenor.Config;

/// <summary>
/// The kind of account Windows is signed in with.
/// </summary>
public enum AccountType
{
    Unknown,
    MSA,
    AAD,
}
