namespace Dornenor.Contracts.Entities;

/// <summary>
/// The kind of the signed-in user; None, Unknown and Anonymous all mean nobody is signed in.
/// </summary>
[Flags]
public enum UserType
{
    None = 0,
    Unknown = None,
    Anonymous = None,
    Consumer = 1,
    Commercial = 2,
    Personal = 4,
    EUDB = 8,
    GCC = 16,
}
