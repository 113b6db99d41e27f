using Xamarin.Forms;

namespace ElraLor.Common.Effects
{
        /// <summary>
        /// Resolves to "ElraLor.Common.Effects.SafeAreaPaddingBottomEffect", so the platform
        /// registration must use that name.
        /// </summary>
        public class SafeAreaPaddingBottomEffect : RoutingEffect
        {
            public const string EffectNamespace = "ElraLor.Common.Effects";

            public SafeAreaPaddingBottomEffect() : base($"{EffectNamespace}.{nameof(SafeAreaPaddingBottomEffect)}")
            {

            }
        }
}
