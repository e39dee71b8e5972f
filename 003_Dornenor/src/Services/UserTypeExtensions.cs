using Dornenor.Contracts.Entities;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.Services
{
    public static class UserTypeExtensions
    {
        /// <summary>
        /// Consumer takes precedence when both flags are set.
        /// </summary>
        public static string ToAccountType(this UserType self)
        {
            if (self.HasFlag(UserType.Consumer))
            {
                return "Consumer";
            }

            if (self.HasFlag(UserType.Commercial))
            {
                return "Business";
            }

            return "Unknown";
        }

        /// <summary>
        /// Consumer takes precedence here too; a user that is neither gets the consumer web app.
        /// </summary>
        public static Variant ToVariant(this UserType self)
        {
            return !self.HasFlag(UserType.Consumer) && self.HasFlag(UserType.Commercial) ? Variant.Commercial : Variant.Consumer;
        }
    }
}
