/*
 * Supplies a SQLiteConnection from the platform.
 */
using SQLite;

namespace Elronia.Interfaces
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
