using System;
using System.Collections.Generic;
using System.Text;

namespace de.BrileTia.Core
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the selected text of each item, with the separator between two items.
        /// </summary>
        public static StringBuilder Join<T>(this StringBuilder sb, string separator, IEnumerable<T> items, Func<T, string> selector)
        {
            bool first = true;
            foreach (var item in items)
            {
                if (!first)
                {
                    sb.Append(separator);
                }
                first = false;
                sb.Append(selector(item));
            }
            return sb;
        }

        public static StringBuilder Join<T>(this StringBuilder sb, string separator, IEnumerable<T> items)
        {
            return sb.Join(separator, items, item => item?.ToString());
        }
    }
}
