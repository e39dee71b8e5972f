namespace Dornenor.Contracts.Entities;

/// <summary>
/// The kind of the signed-in user; None, Unknown, Anonymous and Personal all mean nobody is signed
/// in.
/// </summary>
[Flags]
public enum UserType
{
    None = 0,
    Unknown = None,
    Anonymous = None,
    Personal = None,
    Consumer = 1,
    Commercial = 2,
    EUDB = 8,
    GCC = 16,
}
