using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;


namespace cmostx.connections.shared
{
	#region FiniteDifferenceOptions

	/// <summary>
	/// Supplies display names for FiniteDifferenceOptions in property grids and other
	/// type-descriptor UIs. Every enum field needs an entry in the map, because ConvertTo indexes
	/// it directly.
	/// </summary>
	public class FiniteDifferenceOptionsConverter : EnumConverter
	{

		/// <summary>
		/// The map is static, so it is shared by every instance. Only the first construction for
		/// the matching enum type fills it.
		/// </summary>
		public FiniteDifferenceOptionsConverter(Type enumType) : base(enumType)
		{
			// The Count check keeps later instances from calling Add again, which would throw on
			// the duplicate keys. The entries are looked up by key, so their order here does not
			// have to follow the enum declaration.
			if (enumType == typeof(FiniteDifferenceOptions) && map.Count == 0)
			{
				map.Add(FiniteDifferenceOptions.ForwardDifference , "Forward Difference");
				map.Add(FiniteDifferenceOptions.BackwardDifference , "Backward Difference");
				map.Add(FiniteDifferenceOptions.CentralDifference , "Central Difference");
			}
		}


		// Create an instance of an empty dictionary that will hold the toString and fromString mapped values for each enum field
		private static readonly Dictionary<FiniteDifferenceOptions,string> map = new Dictionary<FiniteDifferenceOptions, string>();
		


		////////  ENUM TO STRING / UI TO UNDERLYING ENUM ////////////////////////////		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			//check if an enum to string conversion is possible
			if (value is FiniteDifferenceOptions option && destinationType == typeof(string))
			{
				//if so, fetch the description of the enum field from the dictionary map
				// Throws KeyNotFoundException for any value without an entry, such as a numeric
				// value cast to the enum that names no field.
				return map[option];
			}

			//else do the default behavior
			return base.ConvertTo(context, culture, value, destinationType);
		}


		////////  STRING TO ENUM / UNDERLYING ENUM TO UI ////////////////////////////
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// if the input value is a string, iterate the keys in the dictionary that are of the Enum type and find the key who's value
			// in the dictionary matches the input value string.  There may not be a match
			if (value is string svalue)
			{
				// Matching is exact and case-sensitive, and the first key whose text matches wins.
				// A string with no match falls through to the base EnumConverter, which parses
				// field names such as "CentralDifference".
				foreach (FiniteDifferenceOptions enumKey in map.Keys.Where(key => map[key] == svalue))
				{
					return enumKey;
				}
			}
					
			//else do the default behavior
			return base.ConvertFrom(context, culture, value);			
		}


	}


	#endregion

	#region NumericalIntegrationOptions

	/// <summary>
	/// Same pattern as FiniteDifferenceOptionsConverter, applied to NumericalIntegrationOptions.
	/// Each field must have a map entry, or ConvertTo throws.
	/// </summary>
	public class NumericalIntegrationOptionsConverter : EnumConverter
	{

		public NumericalIntegrationOptionsConverter(Type enumType) : base(enumType)
		{
			// Fills the static map only once, for the matching enum type, so repeated construction
			// never adds duplicate keys.
			if (enumType == typeof(NumericalIntegrationOptions) && map.Count == 0)
			{
				map.Add(NumericalIntegrationOptions.BackwardRectangle , "Backward Rectangle");
				map.Add(NumericalIntegrationOptions.ForwardRectangle , "Forward Rectangle");
				map.Add(NumericalIntegrationOptions.TrapezoidalRule , "Trapezoidal Rule");
			}
		}


		// Create an instance of an empty dictionary that will hold the toString and fromString mapped values for each enum field
		private static readonly Dictionary<NumericalIntegrationOptions,string> map = new Dictionary<NumericalIntegrationOptions, string>();
		


		////////  ENUM TO STRING / UI TO UNDERLYING ENUM ////////////////////////////		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			//check if an enum to string conversion is possible
			if (value is NumericalIntegrationOptions option && destinationType == typeof(string))
			{
				//if so, fetch the description of the enum field from the dictionary map
				return map[option];
			}

			//else do the default behavior
			return base.ConvertTo(context, culture, value, destinationType);
		}


		////////  STRING TO ENUM / UNDERLYING ENUM TO UI ////////////////////////////
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// if the input value is a string, iterate the keys in the dictionary that are of the Enum type and find the key who's value
			// in the dictionary matches the input value string.  There may not be a match
			if (value is string svalue)
			{
				// Returns the first exact, case-sensitive display-name match. Anything else goes
				// to the base converter's field-name parsing.
				foreach (NumericalIntegrationOptions enumKey in map.Keys.Where(key => map[key] == svalue))
				{
					return enumKey;
				}
			}
					
			//else do the default behavior
			return base.ConvertFrom(context, culture, value);			
		}


	}


	#endregion

}
