using Xamarin.Forms;

namespace ElraLor.Common.Effects
{
    /// <summary>
    /// Resolves to the platform effect named "ElraLor.Common.Effects.BorderEffect", so the
    /// platform registration must use that name.
    /// </summary>
    public class BorderEffect : RoutingEffect
    {
        public const string EffectNamespace = "ElraLor.Common.Effects";

        public BorderEffect() : base($"{EffectNamespace}.{nameof(BorderEffect)}")
        {

        }
    }
}
