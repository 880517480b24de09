namespace Snap.Core.Common
{
	/// <summary>
	/// Extension methods for briteza data.
	/// </summary>
	public static class BritezaDataExtensions
	{
		/// <summary>
		/// A null instance gives null. A DeepCopy override returning another type throws
		/// InvalidCastException.
		/// </summary>
		public static T DeepCopy<T>(this T instance) where T : class, IBritezaData
		{
			return (T)instance?.DeepCopy();
		}
	}
}
