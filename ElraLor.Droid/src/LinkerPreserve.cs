/*
 * Takes the full names of two Akavache SQLite blob cache types in a static constructor, so the
 * build sees both types referenced from code.
 */
using System;
using Akavache.Sqlite3;

namespace ElraLor.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            var persistType = typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName;
            var encType = typeof (Akavache.Sqlite3.SQLiteEncryptedBlobCache).FullName;

        }
    }

    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }
    }
}
