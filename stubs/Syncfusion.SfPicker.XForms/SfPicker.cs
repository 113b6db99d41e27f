// Stand-in for Syncfusion.SfPicker.XForms' SfPicker: a wheel picker whose columns are the items (or item collections) of ItemsSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default
    }

    public class SfPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfPicker));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), defaultBindingMode: BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The selected item; with several columns, an ObservableCollection of one item per column.</summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public double PickerHeight { get; set; }
        public double PickerWidth { get; set; }
        public PickerMode PickerMode { get; set; }
        public Color SelectedItemTextColor { get; set; }
        public bool ShowColumnHeader { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool EnableLooping { get; set; }
        /// <summary>The item property shown in a row; the item itself when empty.</summary>
        public string DisplayMemberPath { get; set; }

        /// <summary>Hook for the phone (the user turning the wheels): selects row rows[i] of column i; looping wraps, otherwise clamps.</summary>
        public void Select(params int[] rows)
        {
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0)
            {
                return;
            }
            bool multiColumn = items.All(c => c is IEnumerable && !(c is string));
            if (!multiColumn)
            {
                SelectedItem = Row(items, rows.FirstOrDefault());
                return;
            }
            var selection = new ObservableCollection<object>();
            for (int i = 0; i < items.Count; i++)
            {
                selection.Add(Row(((IEnumerable)items[i]).Cast<object>().ToList(), i < rows.Length ? rows[i] : 0));
            }
            SelectedItem = selection;
        }

        private object Row(List<object> column, int row)
        {
            if (column.Count == 0)
            {
                return null;
            }
            row = EnableLooping ? ((row % column.Count) + column.Count) % column.Count : Math.Max(0, Math.Min(row, column.Count - 1));
            return column[row];
        }
    }
}
