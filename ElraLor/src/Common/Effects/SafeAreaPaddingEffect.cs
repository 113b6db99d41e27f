using Xamarin.Forms;

namespace ElraLor.Common.Effects
{
    /// <summary>
    /// Resolves to "ElraLor.Common.Effects.SafeAreaPaddingEffect", so the platform registration
    /// must use that name.
    /// </summary>
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public const string EffectNamespace = "ElraLor.Common.Effects";

        public SafeAreaPaddingEffect() : base($"{EffectNamespace}.{nameof(SafeAreaPaddingEffect)}")
        {

        }
    }
}
