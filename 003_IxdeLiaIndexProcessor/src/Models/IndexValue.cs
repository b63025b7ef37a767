/*
 * Pairs a found value with where it was found: the non-generic base holds the location and its
 * rectangle, and the generic subclass adds the value. Because the base constructor is protected,
 * instances come from Create or from object initializers on the generic type.
 */
using IxdeLia.Index.Processor.Utils;
using System.Drawing;

namespace IxdeLia.Index.Processor.Models
{
    /// <summary>
    /// A class to represent an indexed value (e.g. a date, an amount, etc.)
    /// </summary>
    /// <typeparam name="T">The indexed value's type</typeparam>
    public class IndexValue<T> : IndexValue
    {
        public T Value { get; set; }
    }

    public class IndexValue
    {
        public IndexedLocation IndexedLocation { get; set; }
        private RectangleF rectangle;
        public RectangleF Rectangle
        {
            get
            {
                // A default all-zero rectangle counts as unset, so the first read derives it from
                // IndexedLocation and stores it; an explicitly set empty rectangle is replaced the
                // same way.
                if (rectangle == default && IndexedLocation != null)
                {
                    rectangle = IndexedLocation.ToRectangleF();
                }  
                return rectangle;
            }
            set
            {
                rectangle = value;
            }
        }
        protected IndexValue()
        {

        }
        public static IndexValue<T> Create<T>(T value, IndexedLocation indexedLocation = null, RectangleF rectangle = default)
        {
            return new IndexValue<T>
            {
                Value = value,
                IndexedLocation = indexedLocation,
                Rectangle = rectangle,
            };
        }
        public RectangleF ToRectangleF()
        {
            return Rectangle;
        }
    }
}
