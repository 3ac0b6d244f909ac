/*
 * Checks that WPF binding input parses as a double and falls within Min to Max inclusive. Zero can
 * optionally be accepted even when it lies outside that range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Validators
{
	public class RangeValidator : ValidationRule
	{
		public double Min { get; set; }
		public double Max { get; set; }
		public bool CheckZeroValue { get; set; }
		public string itemChecking { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			double parsed = 0;
			try
			{
				// An empty string skips parsing and is validated as 0. A non-string or null value
				// throws here and is reported as a wrong character.
				if (((string)value).Length > 0)
				{
					// Parses with the thread's current culture, not the cultureInfo argument.
					parsed = double.Parse((string)value);
				}
			}
			catch (Exception ex)
			{
				return new ValidationResult(false, "Wrong Character - " + ex.Message);
			}
			// If CheckZeroValue is set, zero passes even when Min is above it.
			if (CheckZeroValue && parsed == 0)
			{
				return new ValidationResult(true, null);
			}
			// For example, with Min 0.5 and Max 2, the input "3" fails and "2" passes.
			if (parsed < Min || parsed > Max)
			{
				return new ValidationResult(false, String.Format(string.Format("The {0} range is: {1} - {2}", itemChecking, Min, Max)));
			}
			return new ValidationResult(true, null);
		}
	}
}
