/*
 * Maps LoadFileError values to upper-case error codes. PathNotSupported and AccessDenied are
 * mapped, and every other value, including Unknown, throws ArgumentOutOfRangeException.
 */
using System;

namespace Dornenor.Messages
{
    public static class LoadFileErrorExtensions
    {
        public static string ToErrorMessage(this LoadFileError error)
        => error switch
        {
            LoadFileError.PathNotSupported => "PATH_NOT_SUPPORTED",
            LoadFileError.AccessDenied => "ACCESS_DENIED",
            _ => throw new ArgumentOutOfRangeException(nameof(error))
        };
    }
}
