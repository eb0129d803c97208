/*
 * Event data carrying a property name with its previous and new values, both typed as object.
 */
using System;

namespace norlenex.Util
{
    public class CustomPropertyChangedEventArgs : EventArgs
    {
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public string PropertyName { get; set; }
    }
}
