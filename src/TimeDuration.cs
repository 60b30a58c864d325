/*
 * Holds a label and three packed time slots for display: D1 to D3 format each slot as text, and
 * GetD returns the raw int for index 0 to 2, or 0 for any other index.
 */
using System;
using System.Text;

namespace WinLogonConfig {
	public class TimeDuration {
		private int d1 = 0;
		private int d2 = 0;
		private int d3 = 0;
		public string Week { get; set; }
		public string D1 {
			get {
				return GetDStr(d1);
			}
		}
		public string D2 {
			get {
				return GetDStr(d2);
			}
		}
		public string D3 {
			get {
				return GetDStr(d3);
			}
		}

		private string GetDStr(int d) {
			byte[] b = BitConverter.GetBytes(d);
			// With little-endian BitConverter output, 5947 (0x173B) gives b[3]=0, b[2]=0, b[1]=23,
			// b[0]=59, so "0:0-23:59".
			return string.Format("{0}:{1}-{2}:{3}", b[3], b[2], b[1], b[0]);
		}

		public void SetD1(int d) {
			d1 = d;
		}
		public void SetD2(int d) {
			d2 = d;
		}
		public void SetD3(int d) {
			d3 = d;
		}
		public TimeDuration(string Weekname, int D1, int D2, int D3) {
			Week = Weekname;
            d1 = D1;
			d2 = D2;
            d3 = D3;
		}

		public int GetD(int Index) {
			int i = 0;
			switch(Index) {
				case 0:
					i = d1;
					break;
				case 1:
					i = d2;
					break;
				case 2:
					i = d3;
					break;
				default:
					break;
			}
			return i;
		}
	}
  
    
}
