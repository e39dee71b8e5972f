/*
 * An exception carrying a LoadFileError. The error constructor uses the mapped error code as its
 * message. The wrapping constructor copies the inner exception's message and records Unknown.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using System;

namespace Dornenor.Messages;

[Serializable]
public class LoadFileException : Exception
{
    [Log("The error code.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    public LoadFileError Error { get; }
    protected LoadFileException(string message) : base(message)
    {
    }

    /// <summary>
    /// Passing Unknown, or any value without a code, throws ArgumentOutOfRangeException from
    /// ToErrorMessage before this exception exists.
    /// </summary>
    public LoadFileException(LoadFileError error) : this(error.ToErrorMessage())
    {
        this.Error = error;
    }

    protected LoadFileException(
        string message,
        Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// A null innerException throws NullReferenceException when its Message is read.
    /// </summary>
    public LoadFileException(Exception innerException) : this(innerException.Message, innerException)
    {
        this.Error = LoadFileError.Unknown;
    }

    protected LoadFileException() : base()
    {
    }
}
