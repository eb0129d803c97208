/*
 * Event data carrying a changed property's name with its old and new values.
 */
using System;

namespace Utils
{
    public class CustomPropertyChangedEventArgs : EventArgs
    {
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public string PropertyName { get; set; }
    }
}
