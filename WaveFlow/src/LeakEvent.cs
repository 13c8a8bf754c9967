/*
 * Decodes one leak event from a ten-byte slice: a status byte whose bits give leak type, event
 * type and port, then a big-endian consumption rate, then a seven-byte timestamp handed to RTC.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
	[GuidAttribute("6A3CFC72-AA44-459e-9F5A-F9ADDBD9F189")]
	public class LeakEvent : ILeakEvent
	{
		public enum eLeakEvent { Disappearance = 0, Occurence = 1 };
		public enum eLeakType { Extreme = 0, Residual = 1 };

		RTC m_date;
		byte m_Status = 0;
		ushort m_ConsumptionRate = 0;

		public LeakEvent()
		{
		}

		[System.ComponentModel.DescriptionAttribute("Consumption rate")]
		[System.ComponentModel.CategoryAttribute("LeakEvent")]
		public ushort ConsumptionRate
		{
			get { return this.m_ConsumptionRate; }
		}

		[System.ComponentModel.DescriptionAttribute("Date of leak event")]
		[System.ComponentModel.CategoryAttribute("LeakEvent")]
		public IRTC Date
		{
			get { return m_date; }
		}


		internal LeakEvent(byte[] frame)
		{
			m_Status = frame[0];
			m_ConsumptionRate = (ushort)((frame[1] << 8) + frame[2]);

			// Bytes 3-9 are copied out because the RTC constructor needs an array of exactly seven
			// bytes.
			byte[] data = new byte[7];
			Array.Copy(frame, 3, data, 0, 7);

			m_date = new RTC(data);
		}

		public int GetLeakType()
		{
			return (int)LeakType;
		}

		public int GetEventType()
		{
			return (int)EventType;
		}

		[System.ComponentModel.DescriptionAttribute("Type of leak")]
		[System.ComponentModel.CategoryAttribute("LeakEvent")]
		public eLeakType LeakType
		{
			get
			{
				if ((m_Status & (1 << 1)) != 0)
					return eLeakType.Residual;
				return eLeakType.Extreme;
			}
		}

		[System.ComponentModel.DescriptionAttribute("Disappearance or occurrence")]
		[System.ComponentModel.CategoryAttribute("LeakEvent")]
		public eLeakEvent EventType
		{
			get
			{
				// Bit 0 set yields Disappearance, whose enum value is 0, so GetEventType returns 0
				// when the bit is 1 and returns 1 when it is 0.
				if ((m_Status & (1 << 0)) != 0)
					return eLeakEvent.Disappearance;
				return eLeakEvent.Occurence;
			}
			set { }
		}

		[System.ComponentModel.DescriptionAttribute("Number of the port, range 0-3")]
		[System.ComponentModel.CategoryAttribute("LeakEvent")]
		public byte Port
		{
			// The two top bits hold the port: status 0xC2 gives port 3, and status 0x42 gives port
			// 1.
			get { return (byte)(m_Status >> 6); }
			set { }
		}
	}

}
