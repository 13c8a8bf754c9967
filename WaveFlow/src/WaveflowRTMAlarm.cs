using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
	/// <summary>
	/// WaveflowRTM alarm
	/// </summary>
	[GuidAttribute("3CBF98B2-7735-404b-BD7D-6D72E8D189E3")]
	public class WaveflowRTMAlarm : RenvetraAlarm , IWaveflowRTMAlarm
	{
		override internal bool Valid	
		{
			get
			{ 
				return null!=Data && 12==Data.Length && WaveFlowRTM.IsWaveFlowRTM(Data); 
			}
		}

		/// <summary>
		/// Create an alarm from the specified frame
		/// </summary>
		/// <param name="frame">Hexadecimal string representing a frame</param>
		/// <returns>An renvetra alarm or null if the frame is invalid</returns>
		static internal WaveflowRTMAlarm CreateAlarm( string frame )
		{
			return CreateAlarm(Parameters.ConvertHexaToByteArray(frame));
		}	
		

		/// <summary>
		/// Create an alarm from the specified frame
		/// </summary>
		/// <param name="frame">Array of bytes representing a frame</param>
		/// <returns>An renvetra alarm or null if the frame is invalid</returns>
		static internal WaveflowRTMAlarm CreateAlarm( byte[] frame )
		{
			//WaveflowRTM Alarm
			if ( frame.Length >= 32 && 0x40 == frame[0] )
			{
				//Adapt alarm to profile
				byte[] profileFrame = new byte[23];
				// Byte 0 is the alarm type, so the 23 header bytes start at offset 1, and the
				// frame must hold at least 24 bytes.
				Array.Copy(frame,1,profileFrame,0,23);
				Header header = new Header(profileFrame);

				// Any profile other than Pulse, including ones not yet known, is decoded with the
				// encoder layout.
				if (header.profile.Value.Equals(Renvetra.eProfile.Pulse))
					return new WaveflowRTMPulseAlarm(header,frame);	
				return new WaveflowRTMEncoderAlarm(header,frame);					
			}
			// Frames shorter than the 32 bytes the alarm classes read, or whose first byte is not
			// 0x40, give null, not an exception.
			return null;
		}

		/// <summary>
		/// The base class has no leak layout, so it returns null, and only the subclasses give
		/// arrays.
		/// </summary>
		public virtual bool[] ResidualLeak { get {return null;} }
		public virtual bool[] ExtremeLeak { get { return null; } }

		public bool IsLowBatteryWarning( out ushort currentLifeCounter )
		{
			currentLifeCounter = 0;
			// Low battery is bit 0 of status byte 1 in both pulse and encoder frames.
			if ( 0 != ( this.m_status[1] & 0x01 ) )
			{
				// The counter is big-endian in the data field, e.g. bytes 0x01 0x2C give 300.
				currentLifeCounter = (ushort)(m_field[0]*256+m_field[1]);
				return true;
			}			
			return false;
		}

		public WaveflowRTMAlarm()
		{

		}

		protected Header m_header = null;
		protected RTC m_rtc = null;
		protected byte[] m_status = null;
		protected byte[] m_field = null;


		public RTC rtc { get { return m_rtc;} }
		public Header header { get { return m_header;} }

		public delegate void AlarmHandler( WavePort Sender , RenvetraAlarm Alarm );

	}
}
