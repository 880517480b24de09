using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Extensions for <see cref="IElement"/>
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Reinterprets this instance as an instance of <see cref="T"/>.
        /// If the instance has not been set to an instance of <see cref="T"/>,and <see cref="T"/> is
        /// not a <see cref="ElementReference"/>, null will be returned.
        /// </summary>
        /// <typeparam name="T">
        /// The <see cref="IElement"/> type the instance is being reinterpreted as.
        /// When <see cref="T"/> is a <see cref="ElementReference"/>, the <see cref="IElement"/> is returned
        /// directly if it is either null, or reinterpreted as an
        /// instance of <see cref="ElementReference"/>.
        /// </typeparam>
        /// <param name="element">The instance to test type compatible properties of.</param>
        /// <returns>A <see cref="T"/> instance (possibly null).</returns>
        public static T GetAs<T>(this IElement element) where T : class, IElement
        {
            if (element == null)
            {
                return null;
            }

            // A reference is unwrapped to its target, unless ElementReference itself is the
            // requested type.
            if (element is ElementReference re)
            {
                if (typeof(T) == typeof(ElementReference))
                {
                    return (T)element;
                }

                if (re.Element == null)
                {
                    return null;
                }

                // Matches the exact runtime type, not assignability. A subclass of T, or an
                // interface T, yields null.
                return typeof(T) != re.Element.GetType()
                    ? null
                    : re.Element as T;
            }

            // The same exact-type rule applies to elements that are not references.
            return typeof(T) != element.GetType()
                ? null
                : (T)element;
        }

        /// <summary>
        /// Determines if the instance can be reinterpreted as an instance of <see cref="T"/>.
        /// See <see cref="GetAs{T}"/> for more information.
        /// If the operation succeeds, the reinterpreted instance is returned in <see cref="instance"/>.
        /// </summary>
        /// <typeparam name="T">The intended interpretation type.</typeparam>
        /// <param name="element">The instance to test</param>
        /// <param name="instance">The instance reinterpretation if successful, or null otherwise.</param>
        /// <returns>True if the instance is compatible with <see cref="T"/>, false otherwise.</returns>
        public static bool TryGetAs<T>(this IElement element, out T instance) where T : class, IElement
        {
            // A null element, or any type mismatch, gives false with instance set to null.
            instance = GetAs<T>(element);
            return instance != null;
        }
    }
}
