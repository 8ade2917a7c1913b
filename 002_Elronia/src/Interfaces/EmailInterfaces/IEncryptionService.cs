/*
 * Turns a password into an encrypted or hashed string for storage or comparison.
 */
namespace Elronia.Interfaces.EmailInterfaces
{
    public interface IEncryptionService
    {
        string EncryptHashingPassword(string password);
    }
}
