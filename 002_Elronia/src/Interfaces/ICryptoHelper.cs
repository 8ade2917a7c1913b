/*
 * Declares DES string encryption and decryption with a key, SHA-1 string hashing, and a SAS token
 * for a URI that expires after the given minutes.
 */
namespace Elronia.Interfaces
{
    public interface ICryptoHelper
    {
        string DesEncrypt(string originalString, string key);

        string DesDecrypt(string encryptedSTring, string key);

        string StringToSHA1(string s);

        string GetSaSToken(string uri, int minUntilExpire, string sasKeyValue, string sasKeyName);
    }
}
