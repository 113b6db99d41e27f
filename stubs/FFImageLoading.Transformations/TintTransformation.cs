// Stand-in for FFImageLoading.Transformations' TransformationBase and TintTransformation.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public abstract class TransformationBase : ITransformation
    {
        public abstract string Key { get; }
    }

    /// <summary>
    /// Only a cache key here: nothing in this stub tints pixels, unlike the library's
    /// TintTransformation, which recolours the loaded image.
    /// </summary>
    public class TintTransformation : TransformationBase
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }

        public override string Key => $"TintTransformation,HexColor={HexColor},EnableSolidColor={EnableSolidColor}";
    }
}
