using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPress.Logging;

namespace Helpers {
	public static class ArrayHelper {

		/// <summary>
		/// Erstellt ein neues Array von Generics des Typs T, Elementanzahl und Initwert sind parametrisierbar
		/// Beispiel:
		///   double[] doubleArray = CreateAndInitArray(127, Double.NaN);
		/// </summary>
		public static T[] CreateAndInitArray<T>(int length, T initValue = default(T)) {
			// The length must not be negative, and a zero length returns an empty array.
			var array = new T[length];
			for (var i = 0; i < length; i++) {
				// Value types are copied into each element; reference types must be cloned so that
				// each element is a separate instance.
				if (typeof(T).IsValueType) // i.E. double, int etc
				{
					array[i] = initValue; // Kopier-Initialisierung
				} else {
					// i.E. Referenztypen
					if (initValue != null) {
						// A reference type without ICloneable throws here, but only when the
						// length is not zero and the value is not null.
						if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
							array[i] = (T)((ICloneable)initValue).Clone(); // Clone-Initialisierung (sprich: Objektinstanz)
						else
							throw new Exception($"CreateAndInitArray<{typeof(T).Name}>(...): could not initialize array with initial value! Generic initial value type must either be a ValueType or implement ICloneable interface!");
					} else {
						// A null initial value fills the array with null and needs no ICloneable.
						array[i] = initValue; // null-Initialisierung
					}
				}
			}
			return array;
		}

		/// <summary>
		/// Prüft, ob irgendein Element des Markierungsarrays die Markierung enthält
		/// </summary>
		public static bool IfAny<T>(this T[] arrayToCheck, T compareValue) {
			// For an empty array this returns false.
			for (int i = 0; i < arrayToCheck.Length; i++) {
				if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(arrayToCheck[i], compareValue))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Prüft, ob alle Elemente des Markierungsarrays die Markierung enthalten
		/// </summary>
		public static bool IfAll<T>(this T[] arrayToCheck, T compareValue) {
			// For an empty array this returns true.
			for (int i = 0; i < arrayToCheck.Length; i++) {
				if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(arrayToCheck[i], compareValue))
					return false;
			}
			return true;
		}

		static bool IsNegative<T>(T value) {
			// Compares against default(T), which is zero for numeric types; T needs a default
			// comparer or Compare throws.
			return Comparer<T>.Default.Compare(value, default) < 0;
		}

		static bool IsPositiveOrZero<T>(T value) {
			return Comparer<T>.Default.Compare(value, default) >= 0;
		}

		public static T[] FilterNegativeValues<T>(this T[] inputArray) {
			if (inputArray == null)
				return null;

			// Negative entries keep default(T), which is zero for numeric types, so the result has
			// the same length and positions as the input.
			T[] arrFiltered = new T[inputArray.Length];

			// Each index writes only to its own slot, so the parallel loop needs no locking.
			Parallel.For(0, inputArray.Length, idx => {
				if (IsPositiveOrZero(inputArray[idx]))   // inputArray[idx] >= 0
				{
					arrFiltered[idx] = inputArray[idx];
				}
			});

			return arrFiltered;
		}

		/// <summary>
		/// Array-Convert double -> float
		/// </summary>
		public static float[] D2F(double[] arrayToConvert) {
			if (arrayToConvert == null)
				return null;

			try {
				// Doubles outside the float range become infinity, and the rest lose precision.
				return Array.ConvertAll(arrayToConvert, x => (float)x);

			} catch (ArgumentNullException) {     // Method throws exception or return null if parameter array is null
				return null;
			}
		}

		/// <summary>
		/// Array-Convert float -> double
		/// </summary>
		public static double[] F2D(float[] arrayToConvert) {
			if (arrayToConvert == null)
				return null;

			try {
				return Array.ConvertAll(arrayToConvert, x => { return (double)x; });

			} catch (ArgumentNullException) {     // Method throws exception or return null if parameter array is null
				return null;
			}
		}
	}
}
