// Stand-in for Akavache's BlobCache: the app's two caches, LocalMachine kept on disk and InMemory.
using System;
using System.IO;

namespace Akavache
{
    public static class BlobCache
    {
        static readonly object gate = new object();
        static IBlobCache localMachine, inMemory;

        /// Names the folder LocalMachine is kept in; set it before the first use.
        public static string ApplicationName { get; set; } = "Akavache";

        /// When set, every DateTime read back from a cache gets this kind.
        public static DateTimeKind? ForcedDateTimeKind { get; set; }

        /// Kept in <LocalApplicationData>/<ApplicationName>/BlobCache/blobs.json, so it survives a restart.
        public static IBlobCache LocalMachine
        {
            get
            {
                lock (gate)
                {
                    if (localMachine == null)
                    {
                        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                        localMachine = new JsonBlobCache(Path.Combine(appData, ApplicationName, "BlobCache", "blobs.json"));
                    }
                    return localMachine;
                }
            }
        }

        public static IBlobCache InMemory
        {
            get
            {
                lock (gate)
                {
                    return inMemory ??= new JsonBlobCache(null);
                }
            }
        }

        public static void EnsureInitialized()
        {
            _ = LocalMachine;
            _ = InMemory;
        }
    }
}
