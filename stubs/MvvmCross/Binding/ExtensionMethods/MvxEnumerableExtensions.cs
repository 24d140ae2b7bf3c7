// Stand-in for MvvmCross 5's binding helpers (not served here): counting and indexing a
// non-generic item source.
using System.Collections;
using System.Linq;

namespace MvvmCross.Binding.ExtensionMethods
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable items)
        {
            var list = items as IList;
            return list != null ? list.Count : items.Cast<object>().Count();
        }

        public static object ElementAt(this IEnumerable items, int position)
        {
            var list = items as IList;
            return list != null ? list[position] : items.Cast<object>().ElementAt(position);
        }
    }
}
