/*
 * Gives view models a shared way to set a backing field and raise PropertyChanged for it. Each
 * helper writes through a ref to the caller's field, then passes the property name to FireChange.
 * All helpers except UpdateNoCheck skip the write and the event when the values compare equal, and
 * return whether a change happened.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dravonix.Model
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel()
        {
            lastChanges = new string[5];
        }

        PropertyChangedEventHandler eventPropertyChanged;
        int index;
        string[] lastChanges;

        /// <summary>
        /// String.Compare treats two nulls as equal, so null over null returns false, while null
        /// against any string counts as a change.
        /// </summary>
        public bool UpdateString(ref string member, string value, [CallerMemberName] string propertyName = null)
        {
            if (String.Compare(member, value) == 0)
                return false;
            member = value;
            FireChange(propertyName);
            return true;
        }

        /// <summary>
        /// Writes and raises the event every time, even when the value is unchanged.
        /// </summary>
        public void UpdateNoCheck<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            member = value;
            FireChange(propertyName);
        }

        /// <summary>
        /// Here the property name has no CallerMemberName default, so callers must pass it.
        /// </summary>
        public bool Update<T>(ref T member, T value, string propertyName) where T : IComparable<T>
        {
            if (member.CompareTo(value) == 0)
                return false;
            member = value;
            FireChange(propertyName);
            return true;
        }

        public bool UpdateEnum<T>(ref T member, T value, [CallerMemberName] string propertyName = null) where T : struct
        {
            if (member.Equals(value))
                return false;
            member = value;
            FireChange(propertyName);
            return true;
        }

        public bool UpdateStruct<T>(ref T member, T value, [CallerMemberName] string propertyName = null) where T : struct
        {
            if (member.Equals(value))
                return false;
            member = value;
            FireChange(propertyName);
            return true;
        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Handlers are merged into one delegate field, and removing one that was never added
        /// leaves the field as it was.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { eventPropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(eventPropertyChanged, value); }
            remove { eventPropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(eventPropertyChanged, value); }
        }

        /// <summary>
        /// Does nothing while no handler is subscribed.
        /// </summary>
        protected void FireChange(string propertyName)
        {
            if (eventPropertyChanged != null)
                eventPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
