// Stand-in for Syncfusion.SfGauge.XForms' linear gauge: scales with bar pointers, drawn by the phone from their values.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public enum CornerRadiusType
    {
        Both,
        Start,
        End,
        None
    }

    public class SfLinearGauge : View
    {
        public SfLinearGauge()
        {
            Scales.CollectionChanged += OnScalesChanged;
        }

        public ObservableCollection<LinearScale> Scales { get; } = new ObservableCollection<LinearScale>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var scale in Scales)
            {
                SetInheritedBindingContext(scale, BindingContext);
            }
        }

        private void OnScalesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Scales are children of the gauge, so their bindings resolve against the gauge's context.
            foreach (LinearScale scale in e.NewItems ?? new LinearScale[0])
            {
                scale.Parent = this;
            }
            foreach (LinearScale scale in e.OldItems ?? new LinearScale[0])
            {
                scale.Parent = null;
            }
        }
    }

    public class LinearScale : Element
    {
        public static readonly BindableProperty PointersProperty =
            BindableProperty.Create(nameof(Pointers), typeof(List<LinearPointer>), typeof(LinearScale),
                defaultValueCreator: b => new List<LinearPointer>());

        public List<LinearPointer> Pointers
        {
            get => (List<LinearPointer>)GetValue(PointersProperty);
            set => SetValue(PointersProperty, value);
        }

        /// <summary>
        /// Plain properties here, not bindable as in Syncfusion's gauge, so bindings set on them do
        /// not work.
        /// </summary>
        public Color ScaleBarColor { get; set; }
        public Color LabelColor { get; set; }
        public double LabelFontSize { get; set; }
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }
        public double Interval { get; set; }
        public int MinorTicksPerInterval { get; set; }
        public bool ShowTicks { get; set; }
        public bool ShowLabels { get; set; }
        public double LabelOffset { get; set; }
        public CornerRadiusType CornerRadiusType { get; set; }
    }

    public abstract class LinearPointer
    {
        public double Value { get; set; }
    }

    public class BarPointer : LinearPointer
    {
        public Color Color { get; set; }
        public CornerRadiusType CornerRadiusType { get; set; }
        public double CornerRadius { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>
    /// Empty here, whereas Syncfusion's LinearRange carries start and end values and a colour.
    /// </summary>
    public class LinearRange
    {
    }

    public class LinearGaugeAnnotationCollection
    {
    }
}
