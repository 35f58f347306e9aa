/*
 * Reads and writes a tracking cookie whose value is protected with the ASP.NET machine key, using
 * the cookie name as the protection purpose. Writes go through ProtectCookieValue and reads
 * through UnprotectCookieValue. A value is therefore only readable under the same cookie name and
 * machine key it was written with; anything else reads as null. Both public methods do nothing
 * outside an HTTP request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;

namespace LormeVexServer.MarketingAutomationIntegration.Eloqua.Framework
{
    [ExcludeFromCodeCoverage]
    public class Utilities
    {
        /// <summary>
        /// Get Tracking Cookie
        /// </summary>
        /// <param name="cookieName"></param>
        /// <returns></returns>
        public static string GetTrackingCookie(string cookieName)
        {
            if (HttpContext.Current == null || HttpContext.Current.Request == null) return null;
            var cookie = HttpContext.Current.Request.Cookies[cookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                return null;
            }
            return UnprotectCookieValue(cookieName, cookie.Value);
        }

        private static string ProtectCookieValue(string cookieName, string value)
        {
            // URL token encoding turns the protected bytes into text that is safe to store as a
            // cookie value.
            var protectedBytes = MachineKey.Protect(Encoding.UTF8.GetBytes(value), cookieName);
            return HttpServerUtility.UrlTokenEncode(protectedBytes);
        }

        private static string UnprotectCookieValue(string cookieName, string value)
        {
            // Tampered, foreign or malformed values read as null instead of throwing, so callers
            // treat them like a missing cookie.
            try
            {
                var protectedBytes = HttpServerUtility.UrlTokenDecode(value);
                if (protectedBytes == null || protectedBytes.Length == 0)
                {
                    return null;
                }
                var bytes = MachineKey.Unprotect(protectedBytes, cookieName);
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Add or modify the tracking cookie
        /// </summary>
        /// <param name="cookieName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static void UpsertTrackingCookie(string cookieName, object value)
        {
            // A null or empty value leaves the cookie untouched.
            if (HttpContext.Current != null && HttpContext.Current.Request != null && value != null
                && !string.IsNullOrEmpty(value.ToString()))
            {
                var cookie = HttpContext.Current.Request.Cookies[cookieName];
                //if the cookie already exists update it with new value
                if (cookie != null)
                {
                    // An existing cookie sent by the browser is overwritten in the response with
                    // the newly protected value; the request cookie carries no expiry, so it gets
                    // one year again, as a new cookie does.
                    cookie.Value = ProtectCookieValue(cookieName, value.ToString());
                    cookie.Expires = System.DateTime.Now.AddYears(1);
                    HttpContext.Current.Response.Cookies.Set(cookie);
                }
                // else create the cookie
                else
                {
                    // A new cookie lasts one year from the moment it is written.
                    var newCookie = new HttpCookie(cookieName) { Value = ProtectCookieValue(cookieName, value.ToString()), Expires = System.DateTime.Now.AddYears(1) };
                    HttpContext.Current.Response.Cookies.Add(newCookie);
                }
            }
        }
    }
}
