/*
 * Holds one run's settings: start time, step count, step size (treated as seconds) and a
 * fast-forward flag. Setters raise PropertyChanged so bound views refresh. Changing steps or sizes
 * also recomputes total. Derived strings format the size and dates, using totals passed in through
 * setSumTotal.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Globalization;
using System.Xml.Serialization;
using CForce2.Engine;

namespace CForce2.Engine
{
	public class TSEntry : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;
		public int ID { get; set; }
		public DateTime RunStart
		{ 
			get => runStart; 
			set {
				runStart = value;
				OnPropertyChanged("RunStart");
			} 
		}	

		public int Steps
		{ 
			get => steps; 
			set
			{
				steps = value;
				// Total is kept equal to steps times sizes, but no PropertyChanged is raised for
				// Total.
				total = steps * sizes;
				OnPropertyChanged("Steps");
			}
		}
		public int Sizes { 
			get => sizes; 
			set {
				sizes = value;
				total = steps * sizes;
				OnPropertyChanged("Sizes");
			} 
		}
		public bool FastForward { 
			get => fastForward; 
			set {
				fastForward = value;
				OnPropertyChanged("FastForward");
			} 
		}
		[XmlIgnore]
		public int Total {
			get => total;
			private set { 
				total = value;
			} 
		}
		[XmlIgnore]
		public string StrSize {
			get {
				// The size is split into whole days, hours, minutes and seconds, and zero parts
				// are dropped. For example, 3725 gives "1 H 2 M 5 S", and 0 gives an empty string.
				int d = (int)(sizes/(24 * 3600.0));
				double s = (sizes - d * 24 * 3600);

				int h = (int)(s/3600.0);
				s -=  h*3600;

				int m = (int)(s/60.0);
				s -= m*60;

				string sdd = "";
				string shh = "";
				string smm = "";
				string sss = "";

				if ( d > 0) {
					sdd =  $"{d} D";
				}
				if ( h > 0 ){
					shh =  $"{h} H";
				}
				if ( m > 0 ){
					smm =  $"{m} M";
				}
				if (s>0)
				{
					sss = $"{(int)s} S";
				}
				StrSize =  string.Join(" ", new[] { sdd, shh, smm, sss }.Where(x => x.Length > 0));
				return strSize;
			}
			private set {
				strSize = value;
			} 
		}
		/// <summary>
		/// The value is printed in invariant scientific notation, so 60 gives "6.000000E+001".
		/// </summary>
		public string SumTotal{ get => ( sumRTotal + sumSTotal).ToString("E6", CultureInfo.InvariantCulture);}
		public string StartDate{ get => runStart.Date.ToString("yyyy-MM-dd");}
		/// <summary>
		/// The end date is the start moved forward by both sums, in seconds, keeping only the date.
		/// </summary>
		public string EndDate { get => runStart.AddSeconds(sumRTotal+sumSTotal).Date.ToString("yyyy-MM-dd");}
		public string State{get => fastForward ? "PS" : "TS";}

		//Size is based on number of steps and step sizes.
		private int steps = 10;
		private int sizes = 6;
		private int total = 60;
		private string strSize = "1 Min";
		public void setTotal()
		{
			total = steps*sizes;
		}
		private int sumRTotal = 60;
		private int sumSTotal = 0;
		/// <summary>
		/// This raises no PropertyChanged.
		/// </summary>
		public void setSumTotal(int sumR, int sumS)
		{
			sumRTotal = sumR;
			sumSTotal = sumS;
		}
		
		private DateTime runStart = DateTime.Now;
		private bool fastForward = false;

		
		protected void OnPropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

	}
}
