// Stand-in for Syncfusion.SfBusyIndicator.XForms' SfBusyIndicator: an animated busy mark the phone shows while IsBusy.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes
    {
        SingleCircle,
        SlicedCircle
    }

    public class SfBusyIndicator : View
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false);

        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(AnimationTypes), typeof(SfBusyIndicator), AnimationTypes.SingleCircle);

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public AnimationTypes AnimationType
        {
            get => (AnimationTypes)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        /// <summary>
        /// These are plain properties here, unlike Syncfusion's bindable ones, so XAML bindings to
        /// them do not work.
        /// </summary>
        public double ViewBoxHeight { get; set; }
        public double ViewBoxWidth { get; set; }
        public Color TextColor { get; set; }
    }
}
