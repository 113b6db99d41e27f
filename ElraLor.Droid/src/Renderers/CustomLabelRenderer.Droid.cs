/*
 * Label renderer that sizes text by the system font scale, clamped to 0.85–1.5, and keeps bold
 * settings in step. It acts when a label is attached and when its IsBold or StaticSize property
 * changes. SetFontForAccessibility gets the size from GetNewFontSize, normalises FontAttributes
 * with SetNewFont, and then sets the native text size. Exceptions are logged, not thrown.
 */
using Android.Content;
using AUE = Android.Util;
using ElraLor.Common.Utils;
using System.ComponentModel;
using Xamarin.Forms;
using xfPlatform = Xamarin.Forms.Platform.Android;

namespace ElraLor.Droid.Renderers
{
    public class CustomLabelRenderer : xfPlatform.LabelRenderer
    {
        /// <summary>
        /// Bounds for the system font scale factor; scales outside them are clamped to these
        /// values.
        /// </summary>
        const double MaxPointSize = 1.5;
        const double MinPointSize = 0.85;

        public CustomLabelRenderer(Context context) : base(context) { }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                if (Control == null) { return; }

                switch (e.PropertyName)
                {
                    // Property names are matched as strings; every other property change is left
                    // to the base renderer.
                    case "IsBold":
                    case "StaticSize":
                        SetFontForAccessibility(Element.FontSize);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(CustomLabelRenderer), nameof(OnElementPropertyChanged));
            }
        }

        protected override void OnElementChanged(xfPlatform.ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);
                if (Control != null)
                    SetFontForAccessibility(e.NewElement.FontSize);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(CustomLabelRenderer), nameof(OnElementChanged));
            }
        }

        protected void SetFontForAccessibility(double fontsize)
        {
            double newFontSize = GetNewFontSize(fontsize);
            SetNewFont();
            try
            {
                // Set in dip, which the system font scale does not affect, so the factor already
                // applied isn't applied twice. It runs after SetNewFont, so this is the last size
                // applied.
                Control.SetTextSize(AUE.ComplexUnitType.Dip, (float)newFontSize);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(CustomLabelRenderer), nameof(SetFontForAccessibility));
            }
        }

        protected double GetNewFontSize(double fontsize)
        {
            // A StaticLabel keeps its own StaticSize, ignoring both the passed size and the font
            // scale.
            if (Element is Controls.StaticLabel)
            {

                var control = Element as Controls.StaticLabel;

                return control.StaticSize;
            }

            // Example: size 14 with font scale 2.0 clamps to 1.5 and gives 21. Scale 0.8 clamps to
            // 0.85 and gives 11.9. Scale 1.2 gives 16.8.
            var scaleFactor = Android.Content.Res.Resources.System.Configuration.FontScale;

            if (scaleFactor > MaxPointSize)
            {
                scaleFactor = 1.5f;
            }
            else if (scaleFactor < MinPointSize)
            {
                scaleFactor = 0.85f;
            }

            return fontsize * scaleFactor;
        }

        protected void SetNewFont()
        {
            if (Element is Controls.LabelWithBindableAttributes)
            {
                var control = Element as Controls.LabelWithBindableAttributes;

                // For this control type the IsBold flag decides the attribute.
                if (control.IsBold)
                    control.FontAttributes = FontAttributes.Bold;
                else
                    control.FontAttributes = FontAttributes.None;
            }
            else
            {
                // Any value other than exactly Bold, such as Italic or Bold plus Italic, is reset
                // to None.
                if (Element.FontAttributes == FontAttributes.Bold)
                {
                    Element.FontAttributes = FontAttributes.Bold;
                }
                else
                    Element.FontAttributes = FontAttributes.None;
            }
        }

    }
}
