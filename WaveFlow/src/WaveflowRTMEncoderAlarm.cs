using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
	/// <summary>
	/// WaveflowRTM encoder alarm
	/// </summary>
	[GuidAttribute("28B50DB4-04F1-4e2f-92B7-8A29218AF7A3")]
	public class WaveflowRTMEncoderAlarm : WaveflowRTMAlarm , IWaveflowRTMEncoderAlarm
	{
		public enum eEncoderAlarm : int
		{
			/// <summary>Open circuit detected at potential free contact</summary>
			OpenCircuitContact = 0x01,
			/// <summary>Short circuit detected at potential free contact</summary>
			ShortCircuitContact = 0x02,
			/// <summary>Factory serial number corrupted</summary>
			FactorySerialNumber = 0x04,
			/// <summary>Invalid data from encoder</summary>
			InvalidData = 0x08,
			/// <summary>No slave encoder movement</summary>
			NoSlaveMovement = 0x10,
			/// <summary>No master encoder movement</summary>
			NoMasterMovement = 0x20,
			/// <summary>Slave encoder error</summary>
			SlaveError = 0x40,
			/// <summary>Manually logged reading</summary>
			ManuallyLoggedReading = 0x80
		};

		/// <summary>
		/// This uses the same byte offsets as the pulse frame. Only the meaning of the status bits
		/// differs.
		/// </summary>
		internal WaveflowRTMEncoderAlarm( Header header , byte[] frame )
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
				bool[] res=new bool[2];

				byte b = this.m_status[2];
				byte m=0x01;
				// Encoder frames cover two meters, so only the low four bits of status byte 2 are
				// read, giving masks 0x01, 0x04 for residual and 0x02, 0x08 for extreme.
				for(int i=0;i<2;i++)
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
				bool[] res=new bool[2];

				byte b = this.m_status[2];
				byte m=0x02;
				for(int i=0;i<2;i++)
				{
					res[i]=0!=(b&m);
					m<<=2;
				}
				return res;
			}
		}

		/// <summary>Represents the communication error alarm</summary>
		public bool[] CommunicationError
		{ 
			get 
			{ 
				bool[] res=new bool[2]; 

				// Check status byte 1 bits 1 and 2
				res[0] = 0 != ( this.m_status[1] & 0x02 );
				res[1] = 0 != ( this.m_status[1] & 0x04 );

				return res;
			}
		}

		/// <summary>Represents the reading error alarm</summary>
		public bool[] ReadingError
		{ 
			get
			{ 
				bool[] res=new bool[2]; 
				
				// Check status byte 1 bits 3 and 4
				res[0] = 0 != ( this.m_status[1] & 0x08 );
				res[1] = 0 != ( this.m_status[1] & 0x10 );

				return res;
			}
		}

		/// <summary>Represents the backflow error alarm</summary>
		public bool[] BackflowError
		{ 
			get
			{ 
				bool[] res=new bool[2]; 
				
				// Check status byte 1 bits 5 and 6
				res[0] = 0 != ( this.m_status[1] & 0x20 );
				res[1] = 0 != ( this.m_status[1] & 0x40 );

				return res;
			}
		}

		public bool IsReadingError( out eEncoderAlarm errorCode )
		{
			// InvalidData is only a placeholder here. It has meaning only when the method returns
			// true.
			errorCode = eEncoderAlarm.InvalidData;
			if ( 0 != ( this.m_status[1] & 0x08 ) ||  0 != ( this.m_status[1] & 0x10) )
			{
				// The first data byte holds eEncoderAlarm flags, so several can be set at once,
				// e.g. 0x18 is InvalidData together with NoSlaveMovement.
				errorCode = (eEncoderAlarm)m_field[0];
				return true;
			}			
			return false;
		}

		public bool IsBackflow( out ushort detectionFlags )
		{
			detectionFlags = 0;
			if ( 0 != ( this.m_status[1] & 0x20 ) ||  0 != ( this.m_status[1] & 0x40) )
			{
				// Both data bytes are read big-endian as one flag word, e.g. 0x00 0x03 gives 3.
				detectionFlags = (ushort)(m_field[0]*256+m_field[1]);
				return true;
			}			
			return false;
		}
	}
}
