/*
 * WPF binding converters: bools, ints and Visibility values are mapped to Visibility or negated,
 * numbers are formatted as text and parsed back, and marker type codes pick brushes that are set
 * as properties. Most Convert methods unbox or cast the incoming value directly, so the binding
 * source must supply the exact type expected. Failed parsing in ConvertBack returns
 * DependencyProperty.UnsetValue, so the source keeps its value. Converters whose ConvertBack
 * throws work only in one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;

namespace Helpers {
	/// <summary>
	/// Maps a true value to Visible and anything else to Collapsed, which removes the element from
	/// layout; IsReversed swaps the outcome.
	/// </summary>
	public class BooleanToVisibilityConverter : IValueConverter {
		public bool IsReversed { get; set; }

		public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			// System.Convert.ToBoolean accepts bools, numbers and "True"/"False" strings; a null
			// value becomes false, so it gives Collapsed unless IsReversed is set.
			var val = System.Convert.ToBoolean(value);
			if (IsReversed) {
				val = !val;
			}
			if (val) {
				return Visibility.Visible;
			} else
				return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Works like BooleanToVisibilityConverter but hides with Hidden, so the element still takes up
	/// its layout space.
	/// </summary>
	public class BooleanToVisibilityConverter2 : IValueConverter {
		public bool IsReversed { get; set; }

		public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var val = System.Convert.ToBoolean(value);
			if (IsReversed) {
				val = !val;
			}
			if (val) {
				return Visibility.Visible;
			} else
				return Visibility.Hidden;
		}

		public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// One-way negation of a bool that also checks the binding target type.
	/// </summary>
	public class InverseBooleanConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			// Any other target type, including bool?, throws InvalidOperationException.
			if (targetType != typeof(bool))
				throw new InvalidOperationException("The target must be a boolean");

			// Unboxing requires a bool; a null value throws NullReferenceException.
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			throw new NotSupportedException();
		}
	}

	public class InverseVisibilityConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			if (targetType != typeof(Visibility))
				throw new InvalidOperationException("The target must be a Visibility enumeration value");

			Visibility visibility = (Visibility)value;
			// Visible becomes Collapsed, while both Hidden and Collapsed become Visible.
			if (visibility == Visibility.Visible)
				return Visibility.Collapsed;
			else
				return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Shows the element when the bound integer equals the integer ConverterParameter: value 2 with
	/// parameter "2" gives Visible and value 3 gives Collapsed, and IsReversed swaps both results.
	/// </summary>
	public class IntToVisibilityConverter : IValueConverter {
		public bool IsReversed { get; set; }

		public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var val = System.Convert.ToInt32(value);
			// System.Convert.ToInt32 turns a string parameter into its number and a missing
			// parameter into 0.
			var paramVal = System.Convert.ToInt32(parameter);
			var b = val == paramVal;
			if (IsReversed) {
				b = !b;
			}

			if (b) {
				return Visibility.Visible;
			} else
				return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			throw new NotImplementedException();
		}
	}

	//--------------------------------------------------------------------------------------------
	public class BooleanInverter : IValueConverter {
		/// <summary>
		/// Negates in both directions, so unlike InverseBooleanConverter it works in two-way
		/// bindings, and it does not check the target type.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter,
				System.Globalization.CultureInfo cultureInfo) {
			return !((bool)value);
		}

		public object ConvertBack(object value, Type targetType,
				object parameter,
				System.Globalization.CultureInfo cultureInfo) {
			return !((bool)value);
		}
	}

	/// <summary>
	/// Combines two bound bools into one Visibility: the element is Visible only when values[0] is
	/// true and values[1] is false. values[0] is negated into hasText, so true there means no text.
	/// </summary>
	public class TextInputToVisibilityConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Always test MultiValueConverter inputs for non-null
			// (to avoid crash bugs for views in the designer)
			if (values[0] is bool && values[1] is bool) {
				bool hasText = !(bool)values[0];
				bool hasFocus = (bool)values[1];

				if (hasFocus || hasText)
					return Visibility.Collapsed;
			}
			// DependencyProperty.UnsetValue and other non-bool inputs skip the checks above and
			// end here as Visible.
			return Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Formats a double with the format specifier given as ConverterParameter and parses edited
	/// text back.
	/// </summary>
	public class DoubleToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsDouble = (double)value;
			// The parameter is spliced into a composite format item: "F2" builds "{0:F2}", so
			// 3.14159 becomes "3.14", with the decimal separator taken from the current culture.
			var formatString = $"{{0:{(string)parameter}}}";
			return string.Format(formatString, valAsDouble);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			// double.TryParse uses the current culture here, the same culture string.Format used
			// in Convert.
			if (double.TryParse(valueAsString, out double doubleValue)) {
				return doubleValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	public class DoubleToStringWithUnitFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsDouble = (double)value;
			var formatString = $"{{0:{(string)parameter}}}";
			return string.Format(formatString, valAsDouble);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			string valueAsString = value as string;
			// The text passes through KnownUnits.FindAndRemoveUnits before TryParse, and the parse
			// succeeds only if what that call returns is a plain number.
			valueAsString = KnownUnits.FindAndRemoveUnits(valueAsString);

			if (double.TryParse(valueAsString, out double doubleValue)) {
				return doubleValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// Float counterpart of DoubleToStringFormatter; the value must be a boxed float, because
	/// unboxing a boxed double as float throws InvalidCastException.
	/// </summary>
	public class FloatToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsFloat = (float)value;
			var formatString = $"{{0:{(string)parameter}}}";
			return string.Format(formatString, valAsFloat);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			if (float.TryParse(valueAsString, out float floatValue)) {
				return floatValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	public class FloatToStringWithUnitFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsFloat = (float)value;
			var formatString = $"{{0:{(string)parameter}}}";
			return string.Format(formatString, valAsFloat);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;
			// This applies the same unit removal as the double variant before parsing as float.
			valueAsString = KnownUnits.FindAndRemoveUnits(valueAsString);

			if (float.TryParse(valueAsString, out float floatValue)) {
				return floatValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// Int counterpart of the unit formatters; the value must be a boxed int.
	/// </summary>
	public class IntToStringWithUnitFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsInt = (int)value;
			var formatString = $"{{0:{(string)parameter}}}";
			return string.Format(formatString, valAsInt);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			string valueAsString = value as string;
			valueAsString = KnownUnits.FindAndRemoveUnits(valueAsString);

			if (int.TryParse(valueAsString, out int intValue)) {
				return intValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// Formats an int with the plain "{0}" pattern and ignores ConverterParameter;
	/// Int32ToStringFormatter behaves the same way.
	/// </summary>
	public class IntToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsInt = (int)value;
			var formatString = "{0}";
			return string.Format(formatString, valAsInt);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			if (int.TryParse(valueAsString, out int intValue)) {
				return intValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// Unsigned counterpart; TryParse rejects negative text such as "-1", which then returns
	/// UnsetValue.
	/// </summary>
	public class UIntToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsUInt = (uint)value;
			var formatString = "{0}";
			return string.Format(formatString, valAsUInt);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			if (uint.TryParse(valueAsString, out uint uintValue)) {
				return uintValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	public class Int32ToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsInt = (int)value;
			var formatString = "{0}";
			return string.Format(formatString, valAsInt);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			if (int.TryParse(valueAsString, out int intValue)) {
				return intValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// The value must be a boxed short, and ConvertBack rejects text outside -32768..32767 by
	/// returning UnsetValue.
	/// </summary>
	public class Int16ToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valAsInt = (short)value;
			var formatString = "{0}";
			return string.Format(formatString, valAsInt);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			if (short.TryParse(valueAsString, out short intValue)) {
				return intValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// Behaves the same as UIntToStringFormatter, written with the UInt32 alias.
	/// </summary>
	public class UInt32ToStringFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			var valUInt = (UInt32)value;
			var formatString = "{0}";
			return string.Format(formatString, valUInt);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			var valueAsString = value as string;

			if (uint.TryParse(valueAsString, out UInt32 intValue)) {
				return intValue;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// Shows a double multiplied by a factor from ConverterParameter, rounded to one decimal, and
	/// divides edited values back by the same factor.
	/// </summary>
	public class DoubleWithMultiplierFormatter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo) {
			System.Globalization.NumberStyles validNumberStyles = System.Globalization.NumberStyles.Number;
			System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

			double multiplier = 1;

			if (parameter != null) {
				string multipierString = parameter as string;
				// The factor is parsed with the invariant culture, so "0.5" means one half under
				// any current culture; a missing or unparsable parameter leaves the factor at 1.
				if (!double.TryParse(multipierString, validNumberStyles, invariantCulture, out multiplier)) {
					multiplier = 1;
				}
			}

			var valAsFloat = (double)value;
			double realValue = (double)(valAsFloat * multiplier);

			// For example, value 0.1234 with parameter "100" gives 12.34 and is shown as "12.3";
			// ConvertBack then yields 0.123, so digits beyond the shown decimal are lost on a
			// round trip.
			string result = string.Format("{0:F1}", realValue);

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo cultureInfo) {
			System.Globalization.NumberStyles validNumberStyles =
				System.Globalization.NumberStyles.Number;
			System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

			// Accepts a boxed double or the formatted string that Convert returns; the string is
			// parsed with the current culture, as Convert formats it.
			double uiValue;
			if (value is string uiString) {
				if (!double.TryParse(uiString, out uiValue)) {
					return DependencyProperty.UnsetValue;
				}
			} else
				uiValue = (double)value;
			double multiplier = 1;

			if (parameter != null) {
				string multipierString = parameter as string;
				if (!double.TryParse(multipierString, validNumberStyles, invariantCulture, out multiplier)) {
					multiplier = 1;
				}
			}

			// A parameter of "0" parses, so the factor stays 0 and this division yields an
			// infinity, or NaN when the value is also 0.
			return uiValue / multiplier;
		}
	}

	/// <summary>
	/// Picks one of four settable brushes by marker code: -1, 0, 1 and 2 select the Diagnosis,
	/// None, Live and Analyse brush, and any other code selects the None brush.
	/// </summary>
	public class MarkerTypeToSolidBrushFormatter : System.Windows.Data.IValueConverter {
		public object DiagnosisMarkerSolidColorBrushValue { get; set; }

		public object NoneMarkerSolidColorBrushValue { get; set; }

		public object LiveMarkerSolidColorBrushValue { get; set; }

		public object AnalyseMarkerSolidColorBrushValue { get; set; }

		public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			// A null value converts to 0 and so selects the None brush.
			var markerType = System.Convert.ToInt32(value);

			if (markerType == -1) {
				// The brush properties are typed as object, so a value that is not a
				// SolidColorBrush comes back as null through the as cast.
				return DiagnosisMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
			} else if (markerType == 0) {
				return NoneMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
			} else if (markerType == 1) {
				return LiveMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
			} else if (markerType == 2) {
				return AnalyseMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
			} else
				return NoneMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
		}

		public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Multi-binding variant: values[0] carries the marker code, and for code 3 values[1] picks one
	/// of two reference brushes.
	/// </summary>
	public class MarkerTypeToSolidBrushMultiFormatter : System.Windows.Data.IMultiValueConverter {
		public object DiagnosisMarkerSolidColorBrushValue { get; set; }

		public object NoneMarkerSolidColorBrushValue { get; set; }

		public object LiveMarkerSolidColorBrushValue { get; set; }

		public object AnalyseMarkerSolidColorBrushValue { get; set; }

		public object ReferenceMarkerTyp0SolidColorBrushValue { get; set; }

		public object ReferenceMarkerTyp1SolidColorBrushValue { get; set; }

		public object Convert(object[] values, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			// A missing, null or unresolved first value falls back to the None brush before it
			// reaches Convert.ToInt32.
			if ((values.Length < 1) || (values[0] == null) || (values[0] == DependencyProperty.UnsetValue))
				return NoneMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;

			int markerType;
			// A code that cannot be converted to int is caught here and also gives the None brush.
			try
			{
				markerType = System.Convert.ToInt32(values[0]);
			}
			catch
			{
				return NoneMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
			}

			if (markerType == -1)
				return DiagnosisMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;

			if (markerType == 0)
				return NoneMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;

			if (markerType == 1)
				return LiveMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;

			if (markerType == 2)
				return AnalyseMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;

			// markerType == 3 => Referenzerkennung
			if (markerType == 3)
			{
				if ((values.Length >= 2) && (values[1] != null))
				{
					try
					{
						// values[1] is matched by its exact runtime type: a ReferenceMarkerData
						// supplies its own ReferenceMarkerType, and any other value is converted
						// to int and cast to the enum.
						if (values[1].GetType() == typeof(VisuPress.CoreTypes.ReferenceMarkerData))
						{
							VisuPress.CoreTypes.ReferenceMarkerData refMarkerData = (VisuPress.CoreTypes.ReferenceMarkerData)values[1];

							if (refMarkerData.ReferenceMarkerType == VisuPress.CoreTypes.ReferenceMarkerType.Type0)
							{
								return ReferenceMarkerTyp0SolidColorBrushValue as System.Windows.Media.SolidColorBrush;
							}

							if (refMarkerData.ReferenceMarkerType == VisuPress.CoreTypes.ReferenceMarkerType.Type1)
							{
								return ReferenceMarkerTyp1SolidColorBrushValue as System.Windows.Media.SolidColorBrush;
							}
						}
						else
						{
							// An int matching neither Type0 nor Type1 falls out of the checks, and
							// any conversion exception is swallowed, so both cases end at the None
							// brush.
							VisuPress.CoreTypes.ReferenceMarkerType refMarkerType = (VisuPress.CoreTypes.ReferenceMarkerType)System.Convert.ToInt32(values[1]);

							if (refMarkerType == VisuPress.CoreTypes.ReferenceMarkerType.Type0)
							{
								return ReferenceMarkerTyp0SolidColorBrushValue as System.Windows.Media.SolidColorBrush;
							}

							if (refMarkerType == VisuPress.CoreTypes.ReferenceMarkerType.Type1)
							{
								return ReferenceMarkerTyp1SolidColorBrushValue as System.Windows.Media.SolidColorBrush;
							}

						}
					}
					catch (Exception)
					{ }
				}
				
			}

			// This is reached for unknown codes and for code 3 without a usable second value.
			return NoneMarkerSolidColorBrushValue as System.Windows.Media.SolidColorBrush;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

}
