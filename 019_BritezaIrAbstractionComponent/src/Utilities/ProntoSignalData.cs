/*
 * Holds an ordered list of Pronto wave pairs behind IList, adding tolerant element-wise equality
 * and Pronto hex text output. Most members pass straight through to the wrapped List.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ProntoSignalData : IEquatable<ProntoSignalData>, IList<ProntoSignalWavePair> {
        private readonly List<ProntoSignalWavePair> _data;

        public ProntoSignalData() {
            _data = new List<ProntoSignalWavePair>();
        }

        /// <summary>
        /// Keeps the passed list itself, so later changes through either reference are seen by
        /// both.
        /// </summary>
        public ProntoSignalData(List<ProntoSignalWavePair> data) {
            _data = data;
        }

        public ProntoSignalWavePair this[int index] {
            get {
                return _data[index];
            }
            set {
                _data[index] = value;
            }
        }

        public int Count => _data.Count;

        public bool IsReadOnly => false;

        public void Add(ProntoSignalWavePair item) {
            _data.Add(item);
        }

        public void Clear() {
            _data.Clear();
        }

        public bool Contains(ProntoSignalWavePair item) {
            return _data.Contains(item);
        }

        public void CopyTo(ProntoSignalWavePair[] array, int arrayIndex) {
            _data.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns a plain List rather than a ProntoSignalData. List.GetRange throws when the range
        /// runs past the end.
        /// </summary>
        public List<ProntoSignalWavePair> GetRange(int index, int count) {
            return _data.GetRange(index, count);
        }

        public IEnumerator<ProntoSignalWavePair> GetEnumerator() {
            return _data.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _data.GetEnumerator();
        }

        public int IndexOf(ProntoSignalWavePair item) {
            return _data.IndexOf(item);
        }

        public void Insert(int index, ProntoSignalWavePair item) {
            _data.Insert(index, item);
        }

        public bool Remove(ProntoSignalWavePair item) {
            return _data.Remove(item);
        }

        public void RemoveAt(int index) {
            _data.RemoveAt(index);
        }

        /// <summary>
        /// Two lists are equal when their counts match and each pair matches the pair at the same
        /// index within the 20% level tolerance. Order matters, so the same pairs in another order
        /// are unequal.
        /// </summary>
        public bool Equals(ProntoSignalData other) {
            if (other == null) {
                return false;
            }

            if (_data == null && other._data == null) {
                return true;
            }

            if (_data == null || other._data == null) {
                return false;
            }

            if (_data.Count != other._data.Count) {
                return false;
            }

            // The lambda indexes into other._data, and the count check above keeps that index in
            // range.
            return !_data.Where((t, idx) => !t.Equals(other._data[idx])).Any();
        }

        public override int GetHashCode() {
            return _data.GetHashCode();
        }

        /// <summary>
        /// Pairs are joined by single spaces, for example 0010 0020 0030 0040. An empty list gives
        /// an empty string.
        /// </summary>
        public override string ToString() {
            var toReturn = string.Empty;
            foreach (var signalWavePair in _data) {
                toReturn += string.Format("{0} ", signalWavePair);
            }
            return toReturn.TrimEnd(' ');
        }
    }
}
