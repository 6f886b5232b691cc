/*
 * Marker attribute for classes; it carries no data of its own.
 */
using System;

namespace Astralia.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptAttribute : Attribute
    {
    }
}
