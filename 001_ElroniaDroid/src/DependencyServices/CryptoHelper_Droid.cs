/*
 * Encrypts and decrypts text with DES in CBC mode, hashes text to hex SHA-1, and builds shared
 * access signature tokens. DesKey turns the key text into the 8 bytes that both DES methods use as
 * key and IV, so decryption succeeds only with the same key text used to encrypt. Encryption
 * returns base64 and decryption expects base64. Both DES methods log any failure and return an
 * empty string instead of throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Elronia.Interfaces;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.CryptoHelper_Droid))]
namespace Elronia.Droid.DependencyServices
{
    /// <summary>
    /// DES (CBC, PKCS7) with the first 8 bytes of the key's UTF-8 text as both key and IV, in
    /// base64: the form in which the server hands out the user's password.
    /// </summary>
    public class CryptoHelper_Droid : ICryptoHelper
    {
        public string DesEncrypt(string originalString, string key)
        {
            try
            {
                var keyBytes = DesKey(key);
                using (var des = DES.Create())
                {
                    des.Key = keyBytes;
                    return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(originalString), keyBytes, PaddingMode.PKCS7));
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("CryptoHelper_Droid - DesEncrypt ERROR: " + e.Message);
                return string.Empty;
            }
        }

        public string DesDecrypt(string encryptedSTring, string key)
        {
            try
            {
                var keyBytes = DesKey(key);
                using (var des = DES.Create())
                {
                    des.Key = keyBytes;
                    return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(encryptedSTring), keyBytes, PaddingMode.PKCS7));
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("CryptoHelper_Droid - DesDecrypt ERROR: " + e.Message);
                // An empty plaintext also decrypts to an empty string, so callers cannot tell it
                // apart from a failure.
                return string.Empty;
            }
        }

        public string StringToSHA1(string s)
        {
            // Each byte becomes two lowercase hex digits, so the result is always 40 characters.
            return string.Concat(SHA1.HashData(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// A shared access signature for the resource: HMAC-SHA256 of the encoded URI and the expiry
        /// (seconds since 1970), signed with the key value.
        /// </summary>
        public string GetSaSToken(string uri, int minUntilExpire, string sasKeyValue, string sasKeyName)
        {
            // The expiry is absolute: with minUntilExpire 60 it is the current Unix time plus 3600
            // seconds.
            var expiry = DateTimeOffset.UtcNow.AddMinutes(minUntilExpire).ToUnixTimeSeconds().ToString();
            var encodedUri = WebUtility.UrlEncode(uri);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(sasKeyValue)))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(encodedUri + "\n" + expiry)));
                // The signature is URL-encoded again because base64 output may contain '+', '/'
                // and '='.
                return $"SharedAccessSignature sr={encodedUri}&sig={WebUtility.UrlEncode(signature)}&se={expiry}&skn={sasKeyName}";
            }
        }

        private static byte[] DesKey(string key)
        {
            var keyBytes = new byte[8];
            var utf8 = Encoding.UTF8.GetBytes(key);
            // Shorter keys are padded with zero bytes and longer ones are truncated; for example,
            // "abc" gives 61 62 63 followed by five zero bytes.
            Array.Copy(utf8, keyBytes, Math.Min(8, utf8.Length));
            return keyBytes;
        }
    }
}
