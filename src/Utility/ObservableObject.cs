/*
 * Base class for objects that need change notification. Derived setters call SetProperty, which
 * compares old and new values with the type's default equality comparer and raises PropertyChanged
 * with the calling property's name only when they differ. OnPropertyChanged raises the event
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Utility
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        protected void SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }
        }
    }
}
