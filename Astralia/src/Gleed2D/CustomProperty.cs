/*
 * Holds one named, typed custom property with a description, and can clone itself so that the copy
 * does not share a copiable value with the original.
 */
using System;
using Toolkit;

namespace Astralia.Gleed2D
{
    public class CustomProperty 
	{
		public string name;
		public object value;
		public Type type;
		public string description;

        public CustomProperty()
        {
        }

	    public CustomProperty(string n, object v, Type t, string d)
	    {
	        name = n;
	        value = v;
	        type = t;
	        description = d;
	    }

	    public CustomProperty Clone()
	    {
	        // MemberwiseClone copies fields shallowly, so a reference-type value would be shared
	        // by both objects; only values implementing ICopiable get their own copy in the next
	        // step.
	        CustomProperty copy = (CustomProperty) MemberwiseClone();
            if (value is ICopiable)
            {
                copy.value = ((ICopiable) value).Copy();
            }
	        return copy;
	    }

	    public override string ToString()
	    {
	        return base.ToString() + ": " + name + "=" + value;
	    }
	}
}
