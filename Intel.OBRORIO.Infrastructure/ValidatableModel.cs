using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>
    /// A view model whose properties are checked against their DataAnnotations attributes, with
    /// the errors reported to the view through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ValidatableModel : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name gives an empty sequence rather than entity-level errors, and so does a
            // name with no recorded errors.
            return propertyName != null && _errors.TryGetValue(propertyName, out var errors) ? errors : Enumerable.Empty<string>();
        }

        /// <summary>Sets the property like SetProperty, then validates it.</summary>
        protected void SetAndValProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            SetProperty(ref field, value, propertyName);
            // Validation runs even when SetProperty saw no change, so setting the same value again
            // re-checks it.
            ValidateProperty(propertyName);
        }

        /// <summary>Validates every property that carries validation attributes.</summary>
        public void Validate()
        {
            foreach (var property in GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(ValidationAttribute), true).Any()))
            {
                ValidateProperty(property.Name);
            }
        }

        private void ValidateProperty(string propertyName)
        {
            var results = new List<ValidationResult>();
            // The property is looked up by name on the runtime type. A name with no public
            // property gives null, and GetValue then throws.
            var value = GetType().GetProperty(propertyName).GetValue(this);
            Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            if (results.Count > 0)
            {
                // Replaces the property's earlier messages rather than adding to them.
                _errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
            }
            else if (!_errors.Remove(propertyName))
            {
                // A property that was valid and still is raises no events.
                return;
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            // HasErrors is derived from the dictionary, so it is announced after every change to
            // the errors.
            OnPropertyChanged(nameof(HasErrors));
        }
    }
}
