using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Garlatix
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a property takes a new value.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false, raising nothing, when the
        /// value is equal to the stored one.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The same, with the property named by an expression such as () => DeviceList.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetValue(ref field, value, ((MemberExpression)property.Body).Member.Name);
        }
    }
}
