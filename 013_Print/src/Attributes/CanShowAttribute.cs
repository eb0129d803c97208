/*
 * Defines a parameterless marker attribute that can be applied only to classes and carries no
 * data.
 */
using System;

namespace norlenex.Print.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CanShowAttribute:Attribute
    {
        public CanShowAttribute() : base() { }
    }
}
