using SYVOLIA.CmostPlus.Validation;
using System;


namespace cmostx.connections.shared
{
	#region ATTRIBUTE CalculationStartAndEndDateValidateAttribute
	[AttributeUsage(AttributeTargets.Property)]
	public class CalculationStartAndEndDateValidateAttribute : CmostValidationAttribute
	{
		/// <summary>
		/// Only UserDefinedTimeSeries instances are checked; any other declaring object passes.
		/// Equal start and end dates also pass, because only a strictly later start fails.
		/// </summary>
		public override ValidationResult IsValid(object value, ValidationContext context)
		{
			if(context.ObjectInstance is UserDefinedTimeSeries)
			{
				var instance1 = context.ObjectInstance as UserDefinedTimeSeries;
				var csd1 = instance1.CalculationStartDateTime;
				var ced1 = instance1.CalculationEndDateTime;

				if(csd1 > ced1)
				{
					return new ValidationResult($"The Calculation Start Date ({csd1}) must be less than the Calculation End Date ({ced1})");
				}

			}
			return ValidationResult.Success;
		}
	}
	#endregion
}
