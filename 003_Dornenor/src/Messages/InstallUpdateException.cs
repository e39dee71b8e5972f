/*
 * An exception that carries a Store package update state as text. The public constructors take a
 * StorePackageUpdateState, use its name as the exception message and store the same name in State.
 * The protected constructors that take only a message leave State null.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using System;
using Windows.Services.Store;

namespace Dornenor.Messages;

[Serializable]
public class InstallUpdateException : Exception
{
    [Log("The state of the update.", DataTag.SystemMetadata, typeof(StorePackageUpdateState), LogFieldTypeFormat.Raw)]
    public string State { get; }

    protected InstallUpdateException(string message) : base(message)
    {
    }

    public InstallUpdateException(StorePackageUpdateState state) : this(state.ToString())
    {
        State = state.ToString();
    }

    protected InstallUpdateException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public InstallUpdateException(StorePackageUpdateState state, Exception innerException) : this(state.ToString(),
        innerException)
    {
        State = state.ToString();
    }

    /// <summary>
    /// With no state given, the state defaults to OtherError, so both Message and State read
    /// "OtherError".
    /// </summary>
    protected InstallUpdateException() : this(StorePackageUpdateState.OtherError)
    {
    }

    public InstallUpdateException(Exception innerException) : this(StorePackageUpdateState.OtherError, innerException)
    {
    }
}
