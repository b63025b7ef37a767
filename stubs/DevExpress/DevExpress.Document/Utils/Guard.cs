// Stand-in for DevExpress.Utils.Guard and the DevExpress.Utils.Extensions ForEach extension that 006 and 008 call.
using System;
using System.Collections.Generic;

namespace DevExpress.Utils
{
    public static class Guard
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when it is null.
        /// </summary>
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}

namespace DevExpress.Utils.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
