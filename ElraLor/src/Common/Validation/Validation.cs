/*
 * Lets a view carry a list of validation error strings as the attached property "Errors" and marks
 * the view with a BorderEffect while that list has entries. Whenever the value changes,
 * OnPropertyErrorsChanged adds the effect when errors appear and removes it when the list becomes
 * empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ElraLor.Common.Effects;
using Xamarin.Forms;

namespace ElraLor.Common.Validation
{
    public static class Validation
    {
        public static readonly BindableProperty ErrorsProperty =
            BindableProperty.CreateAttached("Errors",
            typeof(ReadOnlyCollection<string>),
            typeof(Validation),
            Validator.EmptyErrorsCollection,
            propertyChanged: OnPropertyErrorsChanged);

        public static ReadOnlyCollection<string> GetErrors(BindableObject element) => (ReadOnlyCollection<string>)element.GetValue(ErrorsProperty);

        public static void SetErrors(BindableObject element, ReadOnlyCollection<string> value) => element.SetValue(ErrorsProperty, value);

        static void OnPropertyErrorsChanged(BindableObject element, object oldValue, object newValue)
        {
            // Only Views have an Effects list. A null old or new value returns early and leaves
            // the current effects as they are.
            if (!(element is Xamarin.Forms.View view) || oldValue == null || newValue == null)
            {
                return;
            }

            var errors = (ReadOnlyCollection<String>)newValue;

            if (errors.Any())
            {
                // This check keeps the view from getting a second BorderEffect when a new
                // non-empty error list replaces an earlier one.
                if (!view.Effects.Any(e => e is BorderEffect))
                {
                    view.Effects.Add(new BorderEffect());
                }
            }
            else
            {
                // Only the first BorderEffect found is removed, which is enough because the add
                // branch never adds a second one.
                var borderEffect = view.Effects.FirstOrDefault(e => e is BorderEffect);
                if (borderEffect != null)
                {
                    view.Effects.Remove(borderEffect);
                }
            }
        }
    }
}
