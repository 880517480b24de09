using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Extensions
{
	public static class Extensions
	{
		/// <summary>
		/// Reads one element ahead so the last one is never yielded. For example, 1,2,3 gives 1,2,
		/// and an empty or one-element input gives nothing.
		/// </summary>
		public static IEnumerable<T> ExceptLast<T>(this IEnumerable<T> enumerable)
		{
			using (var e = enumerable.GetEnumerator())
			{
				if (e.MoveNext())
				{
					for (var value = e.Current; e.MoveNext(); value = e.Current)
						yield return value;
				}
			}
		}


		/// <summary>
		///     Sort the collection of items based on the order of the items specified in the preferred sort order.
		///     The result type will be a list of TItem.
		/// </summary>
		/// <typeparam name="TItem">The type of items to sort.</typeparam>
		/// <typeparam name="TReference">
		///     The type of items in the preferred order. The preferred order must be unique for each
		///     unique match. The converter function allows this type to be different than TItem.
		/// </typeparam>
		/// <param name="items">The collection of items to sort.</param>
		/// <param name="referenceOrder">The preferred sort order for matching items.</param>
		/// <param name="itemConverter">Used to convert an item in TItem to a reference object of type TReference.</param>
		/// <param name="itemComparer">
		///     If not null, defines how to match items. If null
		///     uses the EqualityComparer for type TReference. Default is null.
		/// </param>
		public static IReadOnlyList<TItem> OrderByReference<TItem, TReference>(this IEnumerable<TItem> items, IEnumerable<TReference> referenceOrder, System.Func<TItem, TReference> itemConverter, IEqualityComparer<TReference> itemComparer = null)
		{
			var preferredIndices = itemComparer == null ? new Dictionary<TReference, int>() : new Dictionary<TReference, int>(itemComparer);
			var index = 0;

			// Null references get no position. A repeated reference keeps its last position, so
			// [a,b,a] gives b=1 and a=2.
			foreach(var reference in referenceOrder)
			{
				if (reference != null)
				{
					try
					{
						preferredIndices[reference] = index++;
					}
					catch
					{}
				}
			}

			// Unmatched items get indices that continue past the reference count, so they sort
			// after the matched ones. Because OrderBy is stable they keep their input order. For
			// example, reference [b,a] with items [c,a,b] gives b,a,c.
			return items.OrderBy(item => preferredIndices.TryGetValue(itemConverter(item), out var _index) ? _index : index++).ToList();
		}
	}
}
