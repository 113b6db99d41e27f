using System;
using System.Windows.Input;
using ElraLor.Common.Utils;
using Xamarin.Forms;

namespace ElraLor.Common.Behaviors
{
    /// <summary>
    /// Attached Command for a ListView: a tapped row runs the command with the row's item as
    /// parameter. SelectedItem is left as it is, since the view models keep the tapped item.
    /// </summary>
    public static class ItemTappedAttached
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command",
            typeof(ICommand),
            typeof(ItemTappedAttached),
            null,
            propertyChanged: OnCommandChanged);

        public static ICommand GetCommand(BindableObject element) => (ICommand)element.GetValue(CommandProperty);

        public static void SetCommand(BindableObject element, ICommand value) => element.SetValue(CommandProperty, value);

        static void OnCommandChanged(BindableObject element, object oldValue, object newValue)
        {
            if (element is ListView listView)
            {
                listView.ItemTapped -= OnItemTapped;
                if (newValue != null)
                {
                    listView.ItemTapped += OnItemTapped;
                }
            }
        }

        static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var command = GetCommand((BindableObject)sender);
                if (command != null && command.CanExecute(e.Item))
                {
                    command.Execute(e.Item);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnItemTapped), typeof(ItemTappedAttached).ToString());
            }
        }
    }
}
