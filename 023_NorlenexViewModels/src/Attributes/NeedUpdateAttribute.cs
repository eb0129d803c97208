/*
 * Marker attribute for properties only; it carries no data and does nothing when constructed.
 */
using System;

namespace Norlenex.ViewModels.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NeedUpdateAttribute : Attribute
    {
        public NeedUpdateAttribute()
        {
            
        }
    }
}
