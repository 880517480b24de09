/*
 * Empties a concurrent queue by dequeuing until it reports empty; a null queue is ignored.
 */
using System.Collections.Concurrent;

namespace Snap.Windows.WinUI.Common.Views.Common
{
	public static class ConcurrentQueueExtensions
	{
		public static void Clear<T>(this ConcurrentQueue<T> instance)
		{
			if (instance == null)
			{
				return;
			}

			while (instance.IsEmpty == false)
			{
				instance.TryDequeue(out _);
			}
		}
	}
}
