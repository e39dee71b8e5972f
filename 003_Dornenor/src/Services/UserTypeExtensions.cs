using Dornenor.Contracts.Entities;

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
    }
}
