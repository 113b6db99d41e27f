/*
 * Provides a XAML markup extension that looks up Text as a key in the LanguageResources resource
 * file of this assembly. The culture comes from the ILocalize dependency service on iOS and
 * Android, or from CustomCultureInfo otherwise, and a missing key falls back to the key text
 * itself.
 */
using ElraLor.Common.DependancyService;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Common.Utils
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string ResourceId = "ElraLor.Resx.LanguageResources";
        private CultureInfo ci = null;


        public TranslateExtension()
        {
            // Other platforms leave ci null, so the lookup then uses CustomCultureInfo.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                //custom cultures are in the form abcd-efg like en-AU
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public CultureInfo CustomCultureInfo { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key gives an empty string and not an exception.
            if (Text == null)
                return "";

            var CurrentAssembly = typeof(TranslateExtension).GetTypeInfo().Assembly;
            ResourceManager resourceManager = new ResourceManager(ResourceId, CurrentAssembly);

            // A device culture that is already set takes precedence, so CustomCultureInfo is used
            // only when ci is null; once assigned, ci keeps that culture for later calls.
            ci = ci ?? CustomCultureInfo;
            var translation = resourceManager.GetString(Text, ci);

            // A key missing from the resources is shown as the key text itself, which keeps the
            // screen readable.
            if (translation == null)
            {
                translation = Text;

            }
            return translation;
        }
    }
}
