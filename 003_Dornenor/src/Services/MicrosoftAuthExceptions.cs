/*
 * Defines the exceptions raised by the Microsoft sign-in code, each with a fixed default message.
 * MicrosoftAuthException can record which token-acquisition API was attempted. The canceled and
 * account-mismatch types derive from it, so catching the base type also catches them. The two
 * interaction-required types derive straight from Exception and escape such a catch; the
 * auto-login one carries a system account type instead. Protected constructors let subclasses
 * supply their own message, while the public ones fix the text.
 */
using System;
using Dornenor.Config;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Services
{
    [Serializable()]
    public class MicrosoftAuthException : Exception
    {
        /// <summary>
        /// Protected, so outside callers use the constructors with the standard message.
        /// </summary>
        protected MicrosoftAuthException(string message) : base(message)
        {

        }

        protected MicrosoftAuthException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MicrosoftAuthException() : this("Auth failed")
        {
        }

        /// <summary>
        /// Used when a token call throws: the thrown error becomes InnerException and the API name
        /// is kept for logging.
        /// </summary>
        public MicrosoftAuthException(AcquireTokenApiName acquireTokenApiName, Exception innerException) :
            this("Auth failed", innerException)
        {
            this.AcquireTokenApiAttempted = acquireTokenApiName;
        }

        public MicrosoftAuthException(string message, AcquireTokenApiName acquireTokenApiName) : this(message)
        {
            this.AcquireTokenApiAttempted = acquireTokenApiName;
        }

        /// <summary>
        /// Get-only and set by just the two constructors taking an API name; the rest leave the
        /// enum's default value. The Log attribute tags it as system metadata.
        /// </summary>
        [Log("Name of the MSAL acquire token method attempted.", DataTag.SystemMetadata, typeof(Entities.AcquireTokenApiName))]
        public AcquireTokenApiName AcquireTokenApiAttempted { get; }
    }

    [Serializable()]
    public class MicrosoftAuthCanceledException : MicrosoftAuthException
    {
        protected MicrosoftAuthCanceledException(string message) : base(message)
        {
        }

        public MicrosoftAuthCanceledException() : this("Auth Cancelled")
        {
        }

        protected MicrosoftAuthCanceledException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MicrosoftAuthCanceledException(Exception innerException) : this("Auth Cancelled", innerException)
        {
        }

        /// <summary>
        /// Goes through the base constructor that stores the API name, so cancellations from a
        /// token call carry it too.
        /// </summary>
        public MicrosoftAuthCanceledException(AcquireTokenApiName acquireTokenApiName, Exception innerException) :
            base(acquireTokenApiName, innerException)
        {
        }
    }

    /// <summary>
    /// Not derived from MicrosoftAuthException, so it has no API name and needs its own catch.
    /// </summary>
    [Serializable()]
    public class MicrosoftAuthInteractionRequiredException : Exception
    {
        protected MicrosoftAuthInteractionRequiredException(string message) : base(message)
        {
        }

        public MicrosoftAuthInteractionRequiredException() : this("Auth Interaction Required")
        {
        }

        protected MicrosoftAuthInteractionRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MicrosoftAuthInteractionRequiredException(Exception innerException) : this("Auth Interaction Required", innerException)
        {
        }
    }

    [Serializable()]
    public class MicrosoftAutoLoginInteractionRequiredException : Exception
    {
        protected MicrosoftAutoLoginInteractionRequiredException(string message) : base(message)
        {
        }

        public MicrosoftAutoLoginInteractionRequiredException(AccountType systemAccountType) : this("Auto-login Interaction Required")
        {
            this.SystemAccountType = systemAccountType;
        }


        /// <summary>
        /// Uses Exception's default message and leaves SystemAccountType at its default value.
        /// </summary>
        protected MicrosoftAutoLoginInteractionRequiredException()
        {
        }

        protected MicrosoftAutoLoginInteractionRequiredException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MicrosoftAutoLoginInteractionRequiredException(AccountType systemAccountType, Exception innerException) : this("Auto-login Interaction Required", innerException)
        {
            this.SystemAccountType = systemAccountType;
        }

        /// <summary>
        /// Set only by the two public constructors.
        /// </summary>
        public AccountType SystemAccountType { get; }
    }

    [Serializable()]
    public class MicrosoftAuthAccountMismatchException : MicrosoftAuthException
    {
        protected MicrosoftAuthAccountMismatchException(string message) : base(message)
        {
        }

        protected MicrosoftAuthAccountMismatchException() : this("Account mismatch")
        {
        }

        /// <summary>
        /// The only public constructor of this type, so outside code always reports a mismatch
        /// together with the API that produced it.
        /// </summary>
        public MicrosoftAuthAccountMismatchException(AcquireTokenApiName acquireTokenApiName) : base("Account mismatch", acquireTokenApiName)
        {
        }

        protected MicrosoftAuthAccountMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MicrosoftAuthAccountMismatchException(Exception innerException) : this("Account mismatch", innerException)
        {
        }
    }
}
