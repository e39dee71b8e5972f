/*
 * An exception that carries a LaunchUriError. The error-based constructors set Error but pass no
 * message. The message-based constructors leave Error at its default enum value.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using System;

namespace Dornenor.Messages;

[Serializable]
public class LaunchUriException : Exception
{
    [Log("Reason why the launch uri exception happened.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    public LaunchUriError Error { get; }

    public LaunchUriException(LaunchUriError error)
    {
        this.Error = error;
    }

    /// <summary>
    /// A null message is passed to the base, so Exception supplies its default message. Error is
    /// assigned after the chained constructor returns.
    /// </summary>
    public LaunchUriException(LaunchUriError error, Exception innerException) : this(null, innerException)
    {
        this.Error = error;
    }

    public LaunchUriException()
    {
    }

    public LaunchUriException(string message) : base(message)
    {
    }

    public LaunchUriException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
