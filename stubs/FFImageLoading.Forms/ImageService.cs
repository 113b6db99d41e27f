// Stand-in for FFImageLoading's ImageService: a memory cache of the compiled resources that were preloaded.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        void Initialize(Configuration configuration);

        TaskParameter LoadCompiledResource(string resourceName);

        /// <summary>Hook for the phone and tests: the cache keys loaded so far.</summary>
        IReadOnlyCollection<string> CachedKeys { get; }
    }

    public class ImageService : IImageService
    {
        private readonly HashSet<string> cache = new HashSet<string>();
        private Configuration configuration = new Configuration();

        public static IImageService Instance { get; } = new ImageService();

        public IReadOnlyCollection<string> CachedKeys
        {
            get
            {
                lock (cache)
                {
                    return cache.ToList();
                }
            }
        }

        public void Initialize(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public TaskParameter LoadCompiledResource(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentException("A compiled resource needs a name.", nameof(resourceName));
            }
            return new TaskParameter(this, resourceName);
        }

        /// <summary>
        /// Only records the cache key; FFImageLoading would also read and decode the image.
        /// </summary>
        internal string Load(TaskParameter task)
        {
            var key = string.Join(";", new[] { task.Path }.Concat(task.Transformations.Where(t => t != null).Select(t => t.Key)));
            bool added;
            lock (cache)
            {
                added = cache.Add(key);
            }
            if (configuration.VerboseMemoryCacheLogging)
            {
                Trace.WriteLine($"[FFImageLoading] {(added ? "cached" : "already cached")}: {key}");
            }
            return key;
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
    }
}
