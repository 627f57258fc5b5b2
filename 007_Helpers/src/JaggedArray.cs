/*
 * Allocates every level of a jagged array by recursion; CreateJaggedArray<int[][]>(2, 3), for
 * example, yields an int[][] holding two int[3] rows, and lengths needs one entry per nesting
 * level.
 */
using System;

namespace Helpers
{
	public static class JaggedArray
	{
		public static T CreateJaggedArray<T>(params uint[] lengths) {
		return (T)InitializeJaggedArray(typeof(T).GetElementType(), 0, lengths);
	}

	public static object InitializeJaggedArray(Type type, int index, uint[] lengths) {
		// Array.CreateInstance(type, n) makes an array whose elements are of type, so passing
		// int[] here creates an int[][].
		Array array = Array.CreateInstance(type, (int)lengths[index]);
		Type elementType = type.GetElementType();

		if (elementType != null) {
			for (int i = 0; i < lengths[index]; i++) {
				array.SetValue(
					InitializeJaggedArray(elementType, index + 1, lengths), i);
			}
		}

		return array;
	}
	}
}
