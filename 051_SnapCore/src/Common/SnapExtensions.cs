using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Access;
using Briteza.DataStructures;
using static System.Math;

namespace Snap.Core.Common
{
    public static class SnapExtensions
    {

        public static BritezaAccessRect ToBritezaAccessRect(this BritezaRect rect)
        {
            return new BritezaAccessRect(rect.Left, rect.Top, rect.Width, rect.Height);
        }
        
        /// <summary>
        ///     Check if a point is in a rectangle
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool Contains(this BritezaRect rect, BritezaPoint point)
        {
            // The bounds are half-open: the left and top edges are inside, the right and bottom
            // edges are outside. For (0,0,10,10), (0,0) is inside and (10,5) is not.
            if (point.X < rect.Location.X)
                return false;
            if (!(point.X < rect.Location.X + rect.Size.Width))
                return false;
            if (point.Y < rect.Location.Y)
                return false;
            return point.Y < rect.Location.Y + rect.Size.Height;
        }

        /// <summary>
        ///     Returns a range with a non-negative length: a range selected backwards (negative length)
        ///     starts at its far end instead, so location 10 with length -4 becomes location 6 with length 4.
        /// </summary>
        public static BritezaRange<int> Normalize(this BritezaRange<int> range)
        {
            return range.Length >= 0 ? range : new BritezaRange<int>(range.Location + range.Length, -range.Length);
        }

        /// <summary>
        ///     Returns a rectangle with the size and coordinates forced to be non-negative.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        /// <remarks>Returns the same rect instance if both the size and coordinates are non-negative.</remarks>
        public static BritezaRect Normalize(this BritezaRect rect)
        {
            // Only negative sizes are flipped. A negative width moves x to the far edge, so X 10
            // with W -4 becomes X 6 with W 4. Negative coordinates are kept.
            if (rect.Size.Width >= 0 && rect.Size.Height >= 0)
                return rect;

            float x, y, width, height;
            if (rect.Size.Width < 0)
            {
                x = rect.Location.X + rect.Size.Width;
                width = -rect.Size.Width;
            }
            else
            {
                x = rect.Location.X;
                width = rect.Size.Width;
            }

            if (rect.Size.Height < 0)
            {
                y = rect.Location.Y + rect.Size.Height;
                height = -rect.Size.Height;
            }
            else
            {
                y = rect.Location.Y;
                height = rect.Size.Height;
            }

            return new BritezaRect(x, y, width, height);
        }

        /// <summary>
        ///     Given two points, return the Euclidean distance between them
        /// </summary>
        /// <param name="point"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static float Distance(this BritezaPoint point, BritezaPoint other)
        {
            var dx = point.X - other.X;
            var dy = point.Y - other.Y;
            return (float) Sqrt(dx * dx + dy * dy);
        }

        public static BritezaPoint ConstrainToRect(this BritezaPoint point, BritezaRect rect)
        {
            // Normalizing first keeps the minimum at or below the maximum when the size is
            // negative.
            rect = rect.Normalize();
            var x = point.X;
            var minX = rect.Location.X;
            // The small inset keeps a clamped point inside the half-open bounds that Contains
            // uses.
            var maxX = rect.Location.X + rect.Size.Width - 1e-06f;
            x = x < minX ? minX : (x > maxX ? maxX : x);
            var y = point.Y;
            var minY = rect.Location.Y;
            var maxY = rect.Location.Y + rect.Size.Height - 1e-06f;
            y = y < minY ? minY : (y > maxY ? maxY : y);
            return new BritezaPoint(x, y);
        }

        /// <summary>
        /// multiplies both the width and height of the passed in size with a positive scale greater than zero
        /// </summary>
        /// <param name="size"></param>
        /// <param name="scale">a positive number by which the size needs to be scaled</param>
        /// <returns>returns a new <see cref="BritezaSize"/> scaled with width and height of <paramref name="size"/> </returns>
        public static BritezaSize Scale(this BritezaSize size, float scale)
        {
            // Zero is rejected along with negative values.
            if (scale <= 0)
                throw new ArgumentException("Scale cannot be a negative number", nameof(scale));
            
            return new BritezaSize(size.Width * scale, size.Height * scale);
        }

        /// <summary>
        ///     Returns a rectangle with the specified location
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="location">a location to offset the rectangle with</param>
        /// <returns>returns a new <see cref="BritezaRect"/> with its location changed with the point passed in</returns>
        public static BritezaRect Offset(this BritezaRect rect, BritezaPoint location)
        {
            return Offset(rect, location.X, location.Y);
        }

        /// <summary>
        ///     Returns a rectangle with the specified location
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="left">horizontal offset</param>
        /// <param name="top">vertical offset</param>
        /// <returns>returns a new <see cref="BritezaRect"/> with its location changed with the point passed in</returns>
        public static BritezaRect Offset(this BritezaRect rect, float left, float top)
        {
            // Adds to the current location rather than replacing it, so (5,5) offset by (2,3)
            // becomes (7,8).
            return new BritezaRect(rect.Left + left, rect.Top + top, rect.Width, rect.Height);
        }

        /// <summary>
        ///     Returns a rectangle with the specified inflation. Negative values shrink the rectangle.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="uniformInflation">the value by which the rectangle's bounds will be inflated on all the four sides</param>
        /// <param name="constraintRect">the constraintRectangle within which the inflated rect should lie</param>
        /// <returns>inflated rectangle</returns>
        public static BritezaRect Inflate(this BritezaRect rect, float uniformInflation, BritezaRect? constraintRect = null)
        {
            return Inflate(rect, uniformInflation, uniformInflation, uniformInflation, uniformInflation, constraintRect);
        }

        /// <summary>
        ///     Returns a rectangle with the specified inflation. Negative values shrink the rectangle.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="inflateLeft">the value by which the left coordinate will be deflated</param>
        /// <param name="inflateTop">the value by which the top coordinate will be deflated</param>
        /// <param name="inflateRight">the value by which the right coordinate will be deflated</param>
        /// <param name="inflateBottom">the value by which the bottom coordinate will be deflated</param>
        /// <param name="constraintRect">the constraintRectangle within which the inflated rect should lie</param>
        /// <returns>inflated rectangle</returns>
        public static BritezaRect Inflate(this BritezaRect rect, float inflateLeft, float inflateTop,
            float inflateRight, float inflateBottom, BritezaRect? constraintRect = null)
        {
            // Positive values grow outward. For example, (10,10,20,20) inflated by 2 becomes
            // (8,8,24,24).
            var x = rect.Left - inflateLeft;
            var y = rect.Top - inflateTop;
            var width = rect.Width + inflateLeft + inflateRight;
            var height = rect.Height + inflateTop + inflateBottom;
            if (constraintRect != null)
            {
                // Only the left and top edges and the size are limited. A rect whose x is pushed
                // inside can still extend past the constraint's right or bottom edge.
                x = Max(x, constraintRect.Value.Left);
                y = Max(y, constraintRect.Value.Top);
                width = Min(width, constraintRect.Value.Width);
                height = Min(height, constraintRect.Value.Height);
            }

            return new BritezaRect(x, y, width, height);
        }

        /// <summary>
        /// Finds the center of the rectangle and returns its corrdinates as a <see cref="BritezaPoint"/>
        /// </summary>
        /// <param name="rect">the rect whose center needs to be calculated</param>
        /// <returns></returns>
        public static BritezaPoint Center(this BritezaRect rect)
        {
            return new BritezaPoint(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }

        /// <summary>
        ///     Returns a value indicating whether the specified element bounds intersect the specified window bounds.
        ///     The cropping of the symbol set elements should be taken into consideration as the actual hitTestRect of the
        ///     element might be smaller when cropping is applied
        /// </summary>
        /// <param name="windowBounds">The rectangle to test</param>
        /// <param name="elementBounds">The available size of the element</param>
        /// <param name="elementActualSize">The actual size of the element</param>
        /// <returns>true if the element can be considered intersecting; otherwise, false.</returns>
        public static bool DoElementsIntersect(BritezaRect windowBounds, BritezaRect elementBounds, BritezaSize elementActualSize)
        {
            // Returns true only when the overlap covers the whole actual size, rounded to two
            // decimals, in both dimensions.
            var actualIntersectingArea = BritezaRect.Intersect(windowBounds, elementBounds);
            return actualIntersectingArea.Width >= Round(elementActualSize.Width, 2)
                   && actualIntersectingArea.Height >= Round(elementActualSize.Height, 2);
        }

        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // The minimum is checked first, so if min is greater than max, a value below min
            // returns min.
            if (val.CompareTo(min) < 0)
                return min;

            return val.CompareTo(max) > 0 ? max : val;
        }

        public static int Luma(this BritezaColor color)
        {
            // The weights sum to 256, so shifting right by 8 divides by 256. White (255,255,255)
            // gives 255.
            return (color.R * 77 + color.G * 150 + color.B * 29) >> 8;
        }

        /// <summary>
        /// True when the index lies in the range: from its start up to, not including, its end.
        /// </summary>
        public static bool Contains(this BritezaRange<int> range, int index)
        {
            var normalized = range.Normalize();
            return index >= normalized.Location && index < normalized.Location + normalized.Length;
        }

        extension(BritezaRange<int> range)
        {
            /// <summary>
            /// The end of the range once it is normalized: location 10 with length -4 ends at 10.
            /// </summary>
            public int NormalizedEnd
            {
                get
                {
                    var normalized = range.Normalize();
                    return normalized.Location + normalized.Length;
                }
            }
        }

        /// <summary>
        /// The item at the index, or the default when the index is outside the sequence.
        /// </summary>
        public static T AtOrDefault<T>(this IEnumerable<T> enumerable, int index)
        {
            return index < 0 ? default : enumerable.ElementAtOrDefault(index);
        }

        /// <summary>
        /// The item just before the first one equal to the given item; the default when the item is
        /// first or missing.
        /// </summary>
        public static T ElementBefore<T>(this IEnumerable<T> enumerable, T item)
        {
            var previous = default(T);
            foreach (var current in enumerable)
            {
                if (EqualityComparer<T>.Default.Equals(current, item))
                {
                    return previous;
                }
                previous = current;
            }
            return default;
        }

        /// <summary>
        /// Lazy, with one item of lookahead, and the source is enumerated once. An empty or
        /// single-item source yields nothing.
        /// </summary>
        public static IEnumerable<T> ExceptLast<T>(this IEnumerable<T> enumerable)
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    yield break;
                var item = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    yield return item;
                    item = enumerator.Current;
                }
            }
        }

        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static IReadOnlyList<T> AsReadOnlyList<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // A source that is already an IReadOnlyList is returned as the same instance. Anything
            // else is copied.
            return source as IReadOnlyList<T> ?? source.ToList();
        }

        /// <summary>
        ///     Returns distinct elements from a sequence by using a specified System.Func
        ///     to select the key for comparison.
        /// </summary>
        /// <param name="source">An System.Collections.Generic.IEnumerable to remove duplicate elements from.</param>
        /// <param name="keySelector">A System.Func to select the key for comparison.</param>
        /// <typeparam name="TItem">The type of the source.</typeparam>
        /// <typeparam name="TKey">The type of the key for comparison.</typeparam>
        /// <returns>An IEnumerable representing the distinct elements of the given sequence.</returns>
        public static IEnumerable<TItem> DistinctBy<TItem, TKey>(this IEnumerable<TItem> source, Func<TItem, TKey> keySelector)
        {
            // These checks are inside an iterator, so they throw only when enumeration starts, not
            // at the call.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            var seenKeys = new HashSet<TKey>();
            foreach (var item in source)
            {
                // The first item with each key wins, using the default key equality.
                if (seenKeys.Add(keySelector(item)))
                    yield return item;
            }
        }


        /// <summary>
        ///     An IEnumerable extension to convert an IEnumerator to an IEnumerable
        /// </summary>
        /// <param name="enumerator">The enumerator to be converted</param>
        /// <typeparam name="T">the type of the enumerator to be converted</typeparam>
        /// <returns>Converts the input IEnumerator and returns an IEnumerable</returns>
        public static IEnumerable<T> ToIEnumerable<T>(this IEnumerator<T> enumerator)
        {
            // Continues from the enumerator's current position and neither resets nor disposes it.
            while (enumerator.MoveNext())
                yield return enumerator.Current;
        }

        /// <summary>
        ///     An IEnumerable extension to listen to cancellation of an enumeration
        /// </summary>
        /// <param name="source">The source whose enumeration needs to be monitored</param>
        /// <param name="cancellationToken">Token monitor enumerator source for cancellation</param>
        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> source, System.Threading.CancellationToken cancellationToken)
        {
            // The loop runs lazily, so the cancellation check happens only while the result is
            // being enumerated.
            foreach (var item in source)
            {
                // throw if cancellation has been requested.
                // this will call the dispose() method on the current enumerator
                // and stop iterating through the data
                cancellationToken.ThrowIfCancellationRequested();

                yield return item;
            }
        }

        /// <summary>
        ///     Combines a collection of string using a given separator <paramref name="seperator"/>
        /// </summary>
        /// <param name="strings">collection of strings to combine</param>
        /// <param name="seperator">separator to be used to combine the strings in <paramref name="seperator"/></param>
        public static string Combine(this IEnumerable<string> strings, string seperator = "")
        {
            return string.Join(seperator, strings);
        }

        /// <summary>
        ///     Orders the sequence of items by a reference sequence
        /// </summary>
        /// <param name="items">The sequence of items that need to be ordered</param>
        /// <param name="referenceOrder">The reference sequence</param>
        /// <param name="itemConverter">Convert the item to a reference sequence type</param>
        /// <param name="itemComparer">Comparison between the items</param>
        /// <typeparam name="TItem">type of source type</typeparam>
        /// <typeparam name="TReference">type of reference and conversion</typeparam>
        /// <returns>a new sequence ordered by the reference sequence</returns>
        /// <example><![CDATA[plugins.OrderByReference(pluginOrderReference, plugin => plugin.UniqueName);]]></example>
        public static IReadOnlyList<TItem> OrderByReference<TItem, TReference>(this IEnumerable<TItem> items, IEnumerable<TReference> referenceOrder, Func<TItem, TReference> itemConverter, IEqualityComparer<TReference> itemComparer = null)
        {
            var preferredIndices = itemComparer == null ? new Dictionary<TReference, int>() : new Dictionary<TReference, int>(itemComparer);
            var defaultIndex = 0;

            // Null entries are skipped. A repeated entry keeps its last index, and the counter
            // still advances.
            foreach (var item in referenceOrder)
            {
                if (item == null)
                    continue;
                try
                {
                    preferredIndices[item] = defaultIndex;
                    defaultIndex++;
                }
                catch { }
            }

            int index;
            // Unlisted items get indices after every listed one, keeping their original order.
            // With reference [B, A] and items [A, C, B, D], the result is B, A, C, D. A converter
            // returning null makes the lookup throw.
            return items.OrderBy(item => preferredIndices.TryGetValue(itemConverter(item), out index) ? index : defaultIndex++).ToList();
        }

        /// <summary>
        ///     Orders the sequence of items by a reference sequence
        /// </summary>
        /// <param name="items">The sequence of items that need to be ordered</param>
        /// <param name="referenceOrder">The reference sequence</param>
        /// <typeparam name="TItem">type of source type</typeparam>
        /// <returns>a new sequence ordered by the reference sequence</returns>
        /// <example><![CDATA[symbols.OrderByReference(symbolOrderReference);]]></example>
        public static IReadOnlyList<TItem> OrderByReference<TItem>(this IEnumerable<TItem> items, IEnumerable<TItem> referenceOrder)
        {
            // A null comparer means the dictionary uses default equality.
            return OrderByReference(items, referenceOrder, t => t, (IEqualityComparer<TItem>)null);
        }

        /// <summary>
        ///     Fisher-Yates algorithm to shuffle a list <paramref name="list"/> in O(n)
        /// </summary>
        /// <param name="list">List to be shuffled</param>
        /// <param name="random">random number generator</param>
        /// <typeparam name="T">the type of the list</typeparam>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            // Shuffles in place. Next(n + 1) can return n, so an element may stay where it is.
            // Lists of 0 or 1 items are unchanged.
            var n = list.Count;
            while (n > 1)
            {
                n--;
                var randomIndex = random.Next(n + 1);
                var value = list[randomIndex];
                list[randomIndex] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// returns the index of the starting position of the element in the list
        /// </summary>
        /// <param name="collection">collection from where the element needs to be extracted</param>
        /// <param name="element">the element whose starting position within the array has to be found</param>
        /// <typeparam name="T">type of collection and element</typeparam>
        /// <returns>index where the element starts in the collection. Returns -1 if the element is not found in the collection.</returns>
        public static int IndexOf<T>(this IEnumerable<T> collection, T element)
        {
            // Count() and ElementAt are called on each pass, so a lazy source is enumerated again
            // every time. Null elements never match, so searching for null returns -1.
            for (var i = 0; i < collection.Count(); i++)
            {
                var elementAtPosition = collection.ElementAt(i);
                if (elementAtPosition == null ? false : elementAtPosition.Equals(element)) return i;
            }
            return -1;
        }

        /// <summary>
        ///    Responsible for invoking all the event handlers attached to PropertyChanged + derived types
        /// </summary>
        /// <param name="source">the object on which the event needs to be raised</param>
        /// <param name="propertyName">the name of the property on which the PropertyChanged should be raised</param>
        public static void SafeRaisePropertyChanged(this object source, string propertyName)
        {
            // Raises nothing unless the object implements INotifyPropertyChanged and has a
            // PropertyChanged backing field.
            if (!(source is System.ComponentModel.INotifyPropertyChanged))
            {
                return;
            }

            var type = source.GetType();
            System.Reflection.FieldInfo eventField = null;
            while (type != null)
            {
                // Private fields of base types are not returned for a derived type, so each level
                // is searched in turn.
                eventField = type.GetField("PropertyChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (eventField != null) break;
                type = type.BaseType;
            }

            if (eventField == null) return;
            var eventValue = eventField.GetValue(source);
            if (eventValue == null) return;
            var multicastDelegate = eventValue as MulticastDelegate;
            if (multicastDelegate == null) return;

            var invocationList = multicastDelegate.GetInvocationList();
            var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            foreach (var handler in invocationList)
            {
                // Each handler is invoked by reflection with the source as sender. An exception
                // from one handler stops the rest.
                handler.Method.Invoke(handler.Target, new[] { source, args });
            }
        }
    }
}
