using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
	/// <summary>
	/// WaveflowRTM Pulse alarm
	/// </summary>
	[GuidAttribute("73692B65-DA51-4ac4-9BDA-8FF9B3AB824A")]
	public class WaveflowRTMPulseAlarm : WaveflowRTMAlarm , IWaveflowRTMPulseAlarm
	{
		/// <summary>
		/// The frame layout is the alarm type at 0, the header at 1 to 23, three status bytes at
		/// 24, a 3-byte clock at 27 and a 2-byte data field at 30. The frame needs at least 32
		/// bytes.
		/// </summary>
		internal WaveflowRTMPulseAlarm( Header header , byte[] frame )
		{
			m_header = header;

			m_status = new byte[3];
			Array.Copy(frame,24,m_status,0,3);

			byte[] rtcFrame = new byte[3];
			Array.Copy(frame,27,rtcFrame,0,3);
			m_rtc = new RTC(rtcFrame);

			m_field = new byte[2];
			Array.Copy(frame,30,m_field,0,2);
		}

		/// <summary>Represents the residual leak detection status for each pipes in a port</summary>
		override public bool[] ResidualLeak
		{ 
			get 
			{ 
				bool[] res=new bool[4]; 

				byte b = this.m_status[2];
				byte m=0x01;
				// Each pipe uses two bits of status byte 2, residual on the even bit, so the mask
				// steps 0x01, 0x04, 0x10, 0x40.
				for(int i=0;i<4;i++)
				{
					res[i]=0!=(b&m);
					m<<=2;
				}
				return res;
			}
		}

		/// <summary>Represents the extreme leak detection status for each pipes in a port</summary>
		override public bool[] ExtremeLeak
		{ 
			get 
			{ 
				bool[] res=new bool[4]; 

				byte b = this.m_status[2];
				byte m=0x02;
				// Extreme leak uses the odd bit of each pair, 0x02, 0x08, 0x20, 0x80.
				for(int i=0;i<4;i++)
				{
					res[i]=0!=(b&m);
					m<<=2;
				}
				return res;
			}
		}

		/// <summary>Represents the tamper detection alarm</summary>
		public bool[] TamperDetection
		{ 
			get 
			{ 
				bool[] res=new bool[4];
				res[0] = 0!=(this.m_status[1]&0x02);
				res[1] = 0!=(this.m_status[1]&0x04);
				res[2] = 0!=(this.m_status[1]&0x08);
				res[3] = 0!=(this.m_status[1]&0x10);
				return res;
			}
		}

		public bool IsLeakFlow( out ushort value )
		{
			value = 0;
			byte mask=0x01;
			// Any set bit of status byte 2, residual or extreme on any pipe, counts as a leak
			// flow. The loop stops at the first one.
			for(int i=0;i<8;i++)
			{
				// Check the current bit
				if (0 != (m_status[2] & mask ) )
				{
					value = (ushort) ( m_field[0]*256+m_field[1] );
					return true;
				}
				// Move to next bit
				mask <<= 1;
			}
			
			return false;
		}

	}
}
