// Stand-in for the DevOne BCrypt plug-in (DevOne.Security.Cryptography.BCrypt): hashing hands on
// to the NuGet package BCrypt.Net-Next.
namespace DevOne.Security.Cryptography.BCrypt
{
    public static class BCryptHelper
    {
        /// <summary>The bcrypt hash of the password with the given salt ("$2a$" work "$" salt).</summary>
        public static string HashPassword(string password, string salt)
        {
            return global::BCrypt.Net.BCrypt.HashPassword(password, salt);
        }
    }
}
