/*
 * String and array helpers: ordinal case-insensitive equality, and in-order element equality where
 * arrays of different length differ.
 */
using System;
using System.Linq;

namespace Core.Shared.Utilities
{
	public static class Extensions
	{
		public static bool CompareIgnoreCase(this string text, string other) => string.Equals(text, other, StringComparison.OrdinalIgnoreCase);

		public static bool ContentIsSameAs<T>(this T[] array, T[] other) => array.SequenceEqual(other);
	}
}
