/*
 * Opens the app's SQLite database file in the personal folder, creating it on first use, with
 * read-write access and a shared cache.
 */
using System;
using System.IO;
using Elronia.Interfaces;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.SQLite_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class SQLite_Droid : ISQLite
    {
        /// <summary>
        /// Each call opens a new connection, which the caller owns and must close.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            var sqliteFilename = "Elronia.db3";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sqliteFilename);
            // Create the connection
            var conn = new SQLiteConnection(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache |
                                                 SQLiteOpenFlags.ReadWrite);
            // Return the database connection
            return conn;
        }
    }
}
