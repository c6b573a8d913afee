/*
 * Holds one batch of time-series samples as parallel lists of dates, offsets and float values,
 * tagged with a caller-chosen ClientId.
 */
namespace ResultsApiCS {
	using System.Collections.Generic;

	public class TimeValues {
		public TimeValues(int client_id = 0) {
			ClientId = client_id;
		}

		public int ClientId {
			get; set;
		}

		private List<float> _values;
		private List<double> _dates;
		private List<double> _offsets;

		/// <summary>
		/// Copies each array into a new list. Every accessor reads these lists, which stay null
		/// until this runs, so call it first. Count follows the values list only.
		/// </summary>
		public void SetData(ulong num_values, double[] dates, double[] offsets, float[] values) {
			_dates = new List<double>(dates);
			_offsets = new List<double>(offsets);
			_values = new List<float>(values);
		}

		public int Count {
			get { return _values.Count; }
		}

		public float this[int index] {
			get { return _values[index]; }
		}

		public float[] GetValues() {
			return _values.ToArray();
		}

		public double[] GetDoubleDates() {
			return _dates.ToArray();
		}

		public double[] GetOffsets() {
			return _offsets.ToArray();
		}


		public double Offset(int index) {
			return _offsets[index];
		}

		public double Date(int index) {
			return _dates[index];
		}

		public float Value(int index) {
			return _values[index];
		}
	}
}
