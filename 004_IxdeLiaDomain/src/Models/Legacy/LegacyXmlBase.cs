/*
 * Fills the properties of legacy XML classes from their DefaultValue attributes. The base
 * constructor does this before the body of any derived constructor runs. It reflects over the
 * public properties of the runtime type, so properties declared in subclasses are included. Values
 * that XmlSerializer or a derived constructor assigns later replace these defaults.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace IxdeLia.Domain.Models.Legacy
{
    public abstract class LegacyXmlBase
    {
        protected LegacyXmlBase()
        {
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            foreach (var prop in GetType().GetProperties())
            {
                foreach (Attribute attr in prop.GetCustomAttributes(true))
                {
                    if (attr is DefaultValueAttribute && attr is DefaultValueAttribute defaultAttribute)
                    {
                        try
                        {
                            if (prop.PropertyType.IsArray)
                            {
                                prop.SetValue(this, default, (object[])defaultAttribute.Value);
                            }
                            else if (prop.PropertyType == typeof(Guid))
                            {
                                // A Guid property gets a new random Guid only when its default is
                                // the marker "default_guid". Any other default leaves it
                                // Guid.Empty.
                                if (defaultAttribute.Value.ToString() == "default_guid")
                                {
                                    prop.SetValue(this, Guid.NewGuid());
                                }
                            }
                            else
                            {
                                // An exception from this assignment goes to the empty catch below.
                                // The property then keeps its CLR default and the loop goes on to
                                // the next attribute.
                                prop.SetValue(this, defaultAttribute.Value, null);
                            }
                        }
                        catch (Exception)
                        {
                            // do nothing
                        }
                    }
                }
            }
        }
    }
}
