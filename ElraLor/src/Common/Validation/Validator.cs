using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ElraLor.Common.Validation
{
    /// <summary>
    /// Validation errors of one entity by property name. Bindings to Errors[Name] refresh because a
    /// change raises PropertyChanged for "Item[Name]". Errors is a plain dictionary, so it survives a
    /// JSON round trip.
    /// </summary>
    public class Validator : INotifyPropertyChanged
    {
        /// <summary>
        /// Returned for a property without errors, so bindings never see null.
        /// </summary>
        public static readonly ReadOnlyCollection<string> EmptyErrorsCollection = new ReadOnlyCollection<string>(new List<string>());

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public Dictionary<string, ReadOnlyCollection<string>> Errors { get; } = new Dictionary<string, ReadOnlyCollection<string>>();

        public ReadOnlyCollection<string> this[string propertyName]
        {
            get
            {
                return propertyName != null && Errors.TryGetValue(propertyName, out var errors) ? errors : EmptyErrorsCollection;
            }
        }

        /// <summary>
        /// Stores the errors of one property (none removes the entry) and notifies only when they
        /// differ from the stored ones.
        /// </summary>
        public void SetErrors(string propertyName, IList<string> errors)
        {
            if (this[propertyName].SequenceEqual(errors ?? EmptyErrorsCollection))
            {
                return;
            }

            if (errors == null || errors.Count == 0)
            {
                Errors.Remove(propertyName);
            }
            else
            {
                Errors[propertyName] = new ReadOnlyCollection<string>(errors.ToList());
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[" + propertyName + "]"));
        }
    }
}
