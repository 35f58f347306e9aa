/*
 * Stand-in for the CMS's helpers: SecurityHelper protects strings with AES under a key made from a
 * secret of this process and the purpose, StringHelper checks an email address, and ModuleHelper
 * gives the address of the connector settings screen (the example host's admin page).
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace LormeVexServer.MarketingAutomationIntegration.Helpers
{
    public static class SecurityHelper
    {
        private const string Prefix = "protected:";
        private static readonly byte[] Secret = NewSecret();

        public static string Protect(string purpose, string value)
        {
            if (value == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = KeyFor(purpose);
                var plain = Encoding.UTF8.GetBytes(value);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Prefix + Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string Unprotect(string purpose, string value)
        {
            var bytes = Convert.FromBase64String(value.Substring(Prefix.Length));
            using (var aes = Aes.Create())
            {
                aes.Key = KeyFor(purpose);
                aes.IV = bytes.Take(16).ToArray();
                var plain = aes.CreateDecryptor().TransformFinalBlock(bytes, 16, bytes.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }

        public static bool IsEncrypted(string value)
        {
            return value != null && value.StartsWith(Prefix, StringComparison.Ordinal);
        }

        private static byte[] KeyFor(string purpose)
        {
            using (var hmac = new HMACSHA256(Secret))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(purpose ?? string.Empty));
            }
        }

        private static byte[] NewSecret()
        {
            var secret = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(secret);
            }
            return secret;
        }
    }

    public static class StringHelper
    {
        private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsValidEmail(string email)
        {
            return email != null && Email.IsMatch(email);
        }
    }

    public static class ModuleHelper
    {
        /// <summary>
        /// Site-relative address of the connector settings screen.
        /// </summary>
        public static string GetConnectorSettingsUrlString()
        {
            return "/Admin.aspx";
        }
    }
}
