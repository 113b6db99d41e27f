/*
 * Contract for objects that validate their properties and raise ErrorsChanged; errors sit in a
 * Validator, are keyed by string, and are read or replaced as a whole through read-only
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ElraLor.Common.Validation
{
    public interface IValidatableBase
    {
        bool IsValidationEnabled { get; set; }

        Validator Errors { get; }

        event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors();

        bool ValidateProperties();

        void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors);       
    }
}
