namespace Elronia.Interfaces.EmailInterfaces
{
    /// <summary>
    /// Saves, checks for and deletes stored email login credentials.
    /// </summary>
    public interface ICredentialsService
    {
        /// <summary>
        /// Deletion is keyed by email address, while saving takes a user name and a password.
        /// </summary>
        void SaveCredentials(string userName, string password);
        bool DoCredentialsExist();

        void DeleteCredentials(string emailAddress);
    }
}
