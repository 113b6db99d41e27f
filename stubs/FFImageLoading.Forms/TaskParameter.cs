// Stand-in for FFImageLoading.Work's TaskParameter and ITransformation: one image load request and its transformations.
using System.Collections.Generic;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        /// <summary>Part of the cache key, so a transformed image is cached apart from the plain one.</summary>
        string Key { get; }
    }

    public class TaskParameter
    {
        private readonly ImageService service;

        internal TaskParameter(ImageService service, string path)
        {
            this.service = service;
            Path = path;
        }

        internal string Path { get; }

        public List<ITransformation> Transformations { get; } = new List<ITransformation>();

        /// <summary>Loads the image into the service's cache and returns its cache key.</summary>
        public string Preload()
        {
            return service.Load(this);
        }
    }
}
