/*
 * Hashes a password by encoding it as UTF-8, taking its SHA-512 digest and returning the 64-byte
 * result as an 88-character base64 string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Graphics;
using Elronia.Interfaces.EmailInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.EmailServices.Encryption_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    public class Encryption_Droid : IEncryptionService
    {
        public string EncryptHashingPassword(string password)
        {
            using (var sha512 = SHA512.Create())
            {
                return Convert.ToBase64String(sha512.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }
    }
}
