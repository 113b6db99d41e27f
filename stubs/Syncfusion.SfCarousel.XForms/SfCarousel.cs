// Stand-in for Syncfusion.SfCarousel.XForms' SfCarousel: a carousel that shows the view of its selected item.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public int SelectedIndex { get; set; }
    }

    public class SfCarouselItem
    {
        public View ItemContent { get; set; }
    }

    public class SfCarousel : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel),
                propertyChanged: (b, o, n) => ((SfCarousel)b).UpdateSelectedView());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfCarousel),
                propertyChanged: (b, o, n) => ((SfCarousel)b).UpdateSelectedView());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfCarousel)b).OnSelectedIndexChanged());

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Plain properties here, not bindable as in Syncfusion's carousel, so bindings to them do
        /// not work and nothing reads them.
        /// </summary>
        public double ItemHeight { get; set; }
        public double ItemWidth { get; set; }
        public double SelectedItemOffset { get; set; }
        public float ScaleOffset { get; set; }
        public double Offset { get; set; }
        public double RotationAngle { get; set; }

        /// <summary>Hook for the phone: the view of the selected item (its ItemContent or ItemTemplate), null when none.</summary>
        public View SelectedView { get; private set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (SelectedView != null)
            {
                SetInheritedBindingContext(SelectedView, BindingContext);
            }
        }

        private object SelectedItem()
        {
            var items = ItemsSource?.Cast<object>().ToList();
            return items != null && SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null;
        }

        private void OnSelectedIndexChanged()
        {
            UpdateSelectedView();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { SelectedIndex = SelectedIndex });
        }

        /// <summary>
        /// Only the selected item gets a view, unlike Syncfusion's carousel, which lays out its
        /// neighbouring items too.
        /// </summary>
        private void UpdateSelectedView()
        {
            if (SelectedView != null)
            {
                SelectedView.Parent = null;
            }
            var item = SelectedItem();
            View view = null;
            if (item is SfCarouselItem carouselItem)
            {
                view = carouselItem.ItemContent;
            }
            else if (item != null && ItemTemplate != null)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                view = template.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                }
            }
            if (view != null)
            {
                view.Parent = this;
            }
            SelectedView = view;
            OnPropertyChanged(nameof(SelectedView));
        }
    }
}
