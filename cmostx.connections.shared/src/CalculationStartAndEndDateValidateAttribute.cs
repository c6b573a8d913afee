/*
 * Fails validation when a UserDefinedTimeSeries has its calculation start later than its
 * calculation end; any other object passes.
 */
using SYVOLIA.CmostPlus.Validation;
using System;


namespace cmostx.connections.shared
{
	#region ATTRIBUTE CalculationStartAndEndDateValidateAttribute
	[AttributeUsage(AttributeTargets.Property)]
	public class CalculationStartAndEndDateValidateAttribute : CmostValidationAttribute
	{
		public override ValidationResult IsValid(object value, ValidationContext context)
		{
			// The passed value is ignored and the dates are read from the owning object, so the
			// attribute can sit on any property.
			if(context.ObjectInstance is UserDefinedTimeSeries instance)
			{
				var startDate = instance.CalculationStartDateTime;
				var endDate = instance.CalculationEndDateTime;

				// Equal dates pass.
				if(startDate > endDate)
				{
					return new ValidationResult($"The Calculation Start Date ({startDate}) must be less than the Calculation End Date ({endDate})");
				}

			}
			return ValidationResult.Success;
		}
	}
	#endregion
}
