// Replacement of MvvmCross written for this build from the program's calls.
using System.Collections;

namespace MvvmCross.Binding.Extensions
{
    public static class MvxEnumerableExtensions
    {
        /// <summary>
        /// The index of the first element equal to item (Equals), or -1 when there is none.
        /// </summary>
        public static int GetPosition(this IEnumerable items, object item)
        {
            int position = 0;
            foreach (object candidate in items)
            {
                if (Equals(candidate, item))
                {
                    return position;
                }

                position++;
            }

            return -1;
        }
    }
}
