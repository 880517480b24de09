/*
 * Keeps strong references to the most recently added objects, ordered by an increasing sequence
 * number so the oldest is dropped first. The two dictionaries mirror each other.
 */
using System.Collections.Generic;
using System.Linq;

namespace Briteza.DataStructures
{
    public class RecentObjectReferencer<TObject>
        where TObject : class
	{
		private readonly uint _size;

		private uint _sequence;
		private readonly SortedDictionary<uint, TObject> _sortedObjects = new SortedDictionary<uint, TObject>();
		private readonly Dictionary<TObject, uint> _objectIndices = new Dictionary<TObject, uint>();

		public RecentObjectReferencer(uint size)
		{
			_size = size;
		}


		public bool Remove(TObject obj)
		{
			if (obj == null)
			{
				return false;
			}

			var objectIndex = 0u;

			if (_objectIndices.TryGetValue(obj, out objectIndex))
			{
				_objectIndices.Remove(obj);
				_sortedObjects.Remove(objectIndex);

				return true;
			}

			return false;
		}

		public void Add(TObject obj)
		{
			if (obj == null)
			{
				return;
			}

			// Re-adding an object moves it to newest. At uint.MaxValue all entries are cleared, so
			// the sequence restarts at 0.
			if (_sequence == uint.MaxValue)
			{
				this.Clear();
			}
			else
			{
				this.Remove(obj);	
			}

			_sortedObjects[_sequence] = obj;
			_objectIndices[obj] = _sequence;

			_sequence += 1;

			// Eviction keeps the count below size: with size 3, adding A, B, C drops A.
			if (_sortedObjects.Count == _size)
			{
                this.Remove(_sortedObjects.First().Value);
			}
		}

		public void Clear()
		{
			_sequence = 0;
			_sortedObjects.Clear();
			_objectIndices.Clear();
		}
	}
}
