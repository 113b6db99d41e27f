using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Prism.Mvvm;

namespace ElraLor.Common.Validation
{
    /// <summary>
    /// Bindable model checked against its DataAnnotations attributes. While IsValidationEnabled is
    /// true, every changed property is validated and ValidateProperty checks on demand; the results
    /// are kept in Errors.
    /// </summary>
    public abstract class ValidatableBase : BindableBase, IValidatableBase
    {
        protected ValidatableBase()
        {
            Errors.ErrorsChanged += (sender, e) => ErrorsChanged?.Invoke(this, e);
        }

        public bool IsValidationEnabled { get; set; } = true;

        public Validator Errors { get; } = new Validator();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            var changed = base.SetProperty(ref storage, value, propertyName);
            if (changed && IsValidationEnabled && !string.IsNullOrEmpty(propertyName))
            {
                ValidateProperty(propertyName);
            }
            return changed;
        }

        /// <summary>
        /// Validates one property and stores its errors. Returns true when it is valid, when
        /// validation is disabled or when no such property exists.
        /// </summary>
        public bool ValidateProperty(string propertyName)
        {
            var property = GetType().GetProperty(propertyName);
            if (!IsValidationEnabled || property == null)
            {
                return true;
            }

            var results = new List<ValidationResult>();
            var context = new ValidationContext(this) { MemberName = propertyName };
            var isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateProperty(property.GetValue(this), context, results);
            Errors.SetErrors(propertyName, results.Select(r => r.ErrorMessage).ToList());
            return isValid;
        }

        /// <summary>
        /// Validates every public property that carries a validation attribute; true when all pass.
        /// </summary>
        public bool ValidateProperties()
        {
            var isValid = true;
            foreach (var property in GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(ValidationAttribute), true).Any()))
            {
                isValid = ValidateProperty(property.Name) && isValid;
            }
            return isValid;
        }

        public ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors()
        {
            return new ReadOnlyDictionary<string, ReadOnlyCollection<string>>(Errors.Errors);
        }

        /// <summary>
        /// Replaces the errors of the given properties, e.g. errors reported by the server.
        /// </summary>
        public void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors)
        {
            foreach (var entry in entityErrors ?? new Dictionary<string, ReadOnlyCollection<string>>())
            {
                Errors.SetErrors(entry.Key, entry.Value);
            }
        }
    }
}
