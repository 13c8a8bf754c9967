/*
 * Stores a date and time and converts it to and from a seven-byte form: day, month, year offset
 * from 2000, day of week, hour, minute and second. MinValue marks the absence of a date, which is
 * why ToString returns an empty string and IsValid returns false for it.
 */
using System;
using System.Runtime.InteropServices;


namespace Renvetra
{
	[GuidAttribute("33F84F59-A075-40f5-8D29-396FA0FF84B7")]
	public class RTC : ControlByte, IRTC
	{
		[System.ComponentModel.BrowsableAttribute(false)]
		static public readonly byte parameterID = 0x04;

		public RTC()
		{
			m_ID = RTC.parameterID;
			m_length = 7;
		}

		/// <summary>
		/// Reverse of GetBytes. An all-00 or all-FF slot, or any other length than 7, is no date
		/// (MinValue).
		/// </summary>
		public RTC(byte[] data) : this()
		{
			_Time = DateTime.MinValue;
			if (data.Length != 7 || Array.TrueForAll(data, b => b == 0x00) || Array.TrueForAll(data, b => b == 0xFF))
				return;
			// Byte 3, the day of week, is not read. Out-of-range fields make the DateTime
			// constructor throw ArgumentOutOfRangeException, which Header catches.
			_Time = new DateTime(2000 + data[2], data[1], data[0], data[4], data[5], data[6]);
		}

		/// <summary>
		/// Field initializers run before constructor bodies, so the parameterless constructor
		/// yields the current local time, which the byte constructor then replaces.
		/// </summary>
		private DateTime _Time = System.DateTime.Now;
		[System.ComponentModel.DescriptionAttribute("DateTime")]
		[System.ComponentModel.CategoryAttribute("RTC")]
		public DateTime Time
		{
			get { return this._Time; }
			set { this._Time = value; }
		}

		[System.ComponentModel.DescriptionAttribute("Day of the week)")]
		[System.ComponentModel.CategoryAttribute("RTC")]
		public System.DayOfWeek DayOfWeek
		{
			get { return Time.DayOfWeek; }
		}

		public override string ToString()
		{
			if (_Time == DateTime.MinValue)
				return "";

			return _Time.ToString();
		}

		public bool IsValid()
		{
			return (_Time != DateTime.MinValue) && (_Time != DateTime.MaxValue);
		}

		public override byte[] GetBytes()
		{
			byte[] data = new byte[7];

			data[0] = (byte)Time.Day;
			data[1] = (byte)Time.Month;
			// Only the low eight bits survive the cast, so only the years 2000-2255 round-trip.
			data[2] = (byte)(Time.Year - 2000);
			data[3] = (byte)Time.DayOfWeek;
			data[4] = (byte)Time.Hour;
			data[5] = (byte)Time.Minute;
			data[6] = (byte)Time.Second;

			return data;
		}
	}
}
