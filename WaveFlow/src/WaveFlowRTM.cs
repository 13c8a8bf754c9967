/*
 * Talks to one radio module through a WavePort. Each instance holds the module address and an
 * optional repeater route. Each call builds a request frame whose first byte selects the command
 * and sends it as hex with WPort.RadioExchange (RadioPacket for the datalogging table). It
 * converts the hex reply back to bytes, checks the first byte against the expected reply code, and
 * decodes fixed offsets: a 23-byte header at bytes 1–23, then a clock, datalogging parameters and
 * big-endian counters. Failures return false with a message in error. A static constructor
 * subscribes once to WavePort.RadioEvent, and unsolicited frames become the static Alarm and
 * BubbleUp events, shared by every instance and gated by EnableEvents.
 */
namespace Renvetra
{
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices ;
	using System.Runtime.InteropServices ;

	[GuidAttribute("FA819535-38D9-4fd4-8199-D06F687F8D2A")]
	public class WaveFlowRTM : IWaveFlowRTM
	{
		#region Public members

		[CategoryAttribute("Waveflow"),
        DescriptionAttribute("Communication mode with WavePort")]
		public RenvetraMode RenvetraPort = RenvetraMode.Local;

		[CategoryAttribute("Waveflow"),
		DescriptionAttribute("WavePort interface")]
		public WavePort WPort = null;

		[CategoryAttribute("Waveflow"),
		DescriptionAttribute("radio module profile (Pulse or Encoder)")]
		public Profile profile
		{
			get
			{
				return m_profile;
			}
		}


		[CategoryAttribute("Waveflow"),
		DescriptionAttribute("Windows object anchoring")]
		public object Tag
		{
			get
			{
				return m_tag;
			}
			set
			{
				m_tag = value;
			}
		}

		/// <summary>
		/// Static, so a handler receives frames from every module the WavePort hears, not only this
		/// instance's address; the synchronized accessors lock the type so that concurrent add and
		/// remove calls don't interleave.
		/// </summary>
		public static event BubbleUpEvent.EventHandler BubbleUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_bubbleUpHandler += new BubbleUpEvent.EventHandler(value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_bubbleUpHandler -= new BubbleUpEvent.EventHandler(value); }
		}

		public static event WaveflowRTMAlarm.AlarmHandler Alarm
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_alarmHandler += new WaveflowRTMAlarm.AlarmHandler(value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_alarmHandler -= new WaveflowRTMAlarm.AlarmHandler(value); }
		}



		/// <summary>
		/// A 15-digit serial is split into 5, 2 and 8 decimal digits, rendered as 4, 2 and at least
		/// 6 lowercase hex characters. E.g. "012340512345678": 1234 gives "04d2", 05 gives "05",
		/// 12345678 gives "bc614e", so the address is "04d205bc614e". Null or empty input gives
		/// null. Non-digit input makes Convert throw, and so does a first group above 65535.
		/// </summary>
		public string GetAddressFromSerialNumber(string SerialNumber)
		{
			string address = null;

			if (SerialNumber == null || SerialNumber.Length == 0)
				return null;
            
            if (15 == SerialNumber.Length)
			{
				string sManuf = SerialNumber.Substring(0, 5);
				string sModel = SerialNumber.Substring(5, 2);
				string sUnique = SerialNumber.Substring(7, 8);

				address = Convert.ToString(Convert.ToUInt16(sManuf, 10), 16);
				while (address.Length < 4) address= '0' + address;

				address += Convert.ToByte(sModel, 10).ToString("x2");

				string sId = Convert.ToString(Convert.ToInt64(sUnique, 10), 16);
				while (sId.Length < 6) sId= '0' + sId;

				address += sId;

				return address;
			}

			// A 12-character serial is taken as an address already and returned unchanged; any
			// other length gives null.
			if (12 == SerialNumber.Length)
				return SerialNumber;

			return null;
		}

		/// <summary>
		/// Static switch read by WavePort_RadioEvent: when false, no Alarm or BubbleUp handler is
		/// called for any instance. It starts true.
		/// </summary>
		public static bool EnableEvents
		{
			get
			{
				return m_EventFired;
			}
			
			set
			{
				m_EventFired = value;
			}
		}

		// WavePort hands on the whole serial frame: STX, LEN, command (0x40 or 0x91), the sender's
		// address, the module's frame, CRC (2), ETX. Alarms and bubble-up events keep the command
		// and what follows, up to the CRC, so the sender's address is at characters 2 to 13.
		private static void WavePort_RadioEvent(WavePort sender, RenvetraEvent evt)
		{
		
			// The alarm frame drops the 9 leading bytes (STX, LEN, command, 6-byte address) and
			// the 3 trailing ones (CRC, ETX), leaving only the module's frame. The handler is
			// called even when CreateAlarm returns null.
			if (m_EventFired && 0x40 == evt.codeEvent && m_alarmHandler != null)
			{
				byte[] alarmFrame = new byte[evt.buffer.Length - 12];
				Array.Copy(evt.buffer, 9, alarmFrame, 0, alarmFrame.Length);
				WaveflowRTMAlarm alarm = WaveflowRTMAlarm.CreateAlarm(alarmFrame);
				if (alarm != null)
					alarm.Packet = Serial.binToString(evt.buffer, (uint) evt.buffer.Length - 5, 2);
				m_alarmHandler(sender, alarm);
				
			}
            else if (m_EventFired && 0x91 == evt.codeEvent && m_bubbleUpHandler != null)
			{
				BubbleUpEvent e = new BubbleUpEvent(Serial.binToString(evt.buffer, (uint) evt.buffer.Length - 5, 2));
				
				m_bubbleUpHandler(sender ,e);
			}
		}

		/// <summary>
		/// Runs once before the type is first used, so the RadioEvent subscription is made once
		/// however many instances exist.
		/// </summary>
		static WaveFlowRTM()
		{
			WavePort.RadioEvent += new WavePort.RenvetraEventHandler(WavePort_RadioEvent);
		}

		public WaveFlowRTM(WavePort ConnectedWavePort)
		{
			if(null != ConnectedWavePort)
				WPort = ConnectedWavePort;
			else
				WPort = null;
		}


		/// <summary>
		/// Tests characters 2–3 of the address, ignoring case, for "50" or "51"; an address shorter
		/// than 4 characters makes Substring throw.
		/// </summary>
		public static bool IsWaveFlowRTM(string address)
		{
			return address.Substring(2, 2).ToUpper().Equals("50") || address.Substring(2, 2).ToUpper().Equals("51");
		}
		#endregion

		/// <summary>
		/// Module address passed to every exchange.
		/// </summary>
		[CategoryAttribute("Waveflow"),
		DescriptionAttribute("Radio module address")]
		public string Address
		{
			get
			{
				return m_Address;
			}
			set
			{
				m_Address = value;
			}
		}

		[CategoryAttribute("Waveflow"),
		DescriptionAttribute("Radio module route. Maximum of 3 repeaters")]
		public string[] Route
		{
			get
			{
				return m_Route;
			}
			set
			{
				m_Route = value;
			}
		}
		
		#region IWavePortRTM Members

		/// <summary>
		/// ilist must be a Parameters instance. Its reading frame is sent, and a reply starting
		/// with 0x98 is stored in ReadingResponse. The profile is refreshed only when Get succeeds,
		/// yet any 0x98 reply returns true with error cleared.
		/// </summary>
		public bool ReadParameters(IParameters ilist, out string error)
		{
			Parameters parList = ilist as Parameters;

			error = null;
			byte[]	sendFrame = parList.GetReadingFrame(out error);

			if (sendFrame == null)
				return false;

			string route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("",Route);

			string receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x98 == response[0])	// test du code fonction
				{
					parList.ReadingResponse = response;
					IProfile prof;
					if (parList.Get(out prof, out error))
					{
						
						m_profile = prof as Profile;
					}
					error = null;
					return true;
				}
				else
					error = "Unexpected response";
			}

			return false;
		}


		/// <summary>
		/// Same exchange as ReadParameters, but with the writing frame for opMode; the reply must
		/// start with 0x99. Any exception thrown inside, such as a failed conversion, is caught and
		/// its message returned in error.
		/// </summary>
		public bool WriteParameters(IOperatingMode opMode, IParameters ilist, out string error)
		{
			Parameters parList = ilist as Parameters;

			error = null;

			try
			{
			
				byte[]	sendFrame = parList.GetWritingFrame(opMode, out error);

				if (sendFrame == null)
					return false;

				string route = null;

				if(Route != null)
					route = Route.Length.ToString("x2") + string.Join("",Route);

				string receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

				if (!StringIsNullOrEmpty(receive))
				{
					// Décodage de la trame reçue
					byte[]	response = Parameters.ConvertHexaToByteArray(receive);

					if (0x99 == response[0])	// test du code fonction
					{
						parList.WritingResponse = response;
						return true;;
					}
					else
						error = "Unexpected response";	// test du code fonction
				}
			}
			catch(Exception ex)
			{
				error = ex.Message;

			}

			return false;
		}

		/// <summary>
		/// Sends the one-byte request 0x01. A reply starting with 0x81 must hold at least 32 bytes:
		/// the code, the 23-byte header, then big-endian 32-bit indexes from byte 24.
		/// </summary>
		public bool GetIndex(out IHeader iheader, out uint[] indexes, out string error)
		{
			iheader = null;
			indexes = null;
			error = null;


			byte[]	sendFrame = {0x01};
			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("",Route);

			receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);
            
			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x81 == response[0])	// test du code fonction
				{
					if (response.Length < 32)
					{
						error = "Invalid response length" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
						return false;
					}

					byte[] rawHeader = new byte[23];
	
					Array.Copy (response, 1, rawHeader, 0, rawHeader.Length);
					
					Header header = new Header(rawHeader);
					iheader = header;

					// An Encoder profile has two indexes, at bytes 24–31.
					if (header.profile.Value == eProfile.Encoder)
					{
						indexes = new uint[2];
						for (int i = 0; i < 2; i++)
						{
							indexes[i] =	(uint) ((response[24+4*i])   * 0x1000000 +
												(response[25+4*i]) * 0x10000 +
												(response[26+4*i]) * 0x100 +
												(response[27+4*i]));
						}
					}
					else
					{
						indexes = new uint[4];
						// Other profiles try four indexes at bytes 24–39. A reply shorter than 40
						// bytes throws on the first missing byte and falls back to two indexes;
						// e.g. a 32-byte reply fails at byte 32, so indexes holds only bytes
						// 24–31.
						try
						{
							for (int i = 0; i < 4; i++)
							{
								indexes[i] =	(uint) ((response[24+4*i])   * 0x1000000 +
									(response[25+4*i]) * 0x10000 +
									(response[26+4*i]) * 0x100 +
									(response[27+4*i]));
							}
						}
						catch
						{
							try
							{
								indexes = new uint[2];
								for (int i = 0; i < 2; i++)
								{
									indexes[i] =	(uint) ((response[24+4*i])   * 0x1000000 +
										(response[25+4*i]) * 0x10000 +
										(response[26+4*i]) * 0x100 +
										(response[27+4*i]));
								}
							}
							catch
							{
								indexes = null;								
							}
						}
					}
					
					return true;
				}
				else
					error = "Unexpected response";	// test du code fonction
				
			}
			return false;
		}


		public bool GetDailyConsumptionProfile(out IHeader iheader, out IRTC rtc, out IDataloggingParams datalogParams, out object[] indexes, out string error)
		{
			iheader = null;
			rtc = null;
			datalogParams = null;
			indexes = null;
			error = null;

			// Request 0x03 and reply 0x83. The fixed part has the header at 1–23, the clock at
			// 24–30 and the datalogging parameters at 31–37, so at least 38 bytes are needed.
			byte[]	sendFrame = new byte [] {0x03};
			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x83 == response[0])	// test du code fonction
				{
					if (response.Length < 38)
					{
						error = "Invalid response length" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
						return false;
					}

					byte[] rawHeader = new byte[23];
       
					Array.Copy (response, 1, rawHeader, 0, rawHeader.Length);
					
					Header header = new Header(rawHeader);
					iheader = header;

					byte[] raw = new byte[7];

					Array.Copy (response, 24, raw, 0, 7);
					try
					{
						// A bad clock leaves rtc null and error set, but decoding goes on, so the
						// method can still return true with a message.
						rtc = new RTC(raw);
					}
					catch(Exception ex)
					{
						error = ex.Message + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
					}

					raw = new byte[7];
					Array.Copy (response, 31, raw, 0, 7);
					datalogParams = new DataloggingParams(raw);


					if (header.profile.Value == eProfile.Pulse)
					{
						OperatingModePulse opMode = (OperatingModePulse) header.operatingMode;
						// PortManagement + 1 ports each carry six 32-bit values, which is 24 bytes
						// per port after the 38-byte fixed part.
						int nbIndex = (int) opMode.PortManagement + 1;

						if (response.Length < 38 + 24 * nbIndex)
						{
							error = "Invalid response length" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
							return false;
						}

						indexes = new object[nbIndex];
						
						for (int i = 0; i < nbIndex; i++)
							indexes[i] = new uint[6]; 

						// The current index of each port comes first, in port order, then the five
						// other values of port 0, then of port 1, and so on. E.g. two ports:
						// current indexes at 38 and 42, port 0's others at 46–65, port 1's at
						// 66–85, 86 bytes in all.
						int offset = 38;
                  
						for (int i = 0; i < nbIndex; i++)
						{
							uint [] port = (uint[]) indexes[i];
							port[0] = GetUInt(response, ref offset);
						}

						for (int i = 0; i < nbIndex; i++)
						{
							for (int j = 1; j < 6; j++)
							{
								uint [] port = (uint[]) indexes[i];								
								port[j] = GetUInt(response, ref offset);
							}
						}

						return true;
					}
					else if (header.profile.Value == eProfile.Encoder)
					{
						// Same layout as the Pulse branch, with the port count read through the
						// Encoder operating mode.
						OperatingModeEncoder opMode = (OperatingModeEncoder) header.operatingMode;
						int nbIndex = (int) opMode.PortManagement + 1;

						if (response.Length < 38 + 24 * nbIndex)
						{
							error = "Invalid response length" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
							return false;
						}

						indexes = new object[nbIndex];
						
						for (int i = 0; i < nbIndex; i++)
							indexes[i] = new uint[6]; 

						int offset = 38;

						for (int i = 0; i < nbIndex; i++)
						{
							uint [] port = (uint[]) indexes[i];
							port[0] = GetUInt(response, ref offset);
						}

						for (int i = 0; i < nbIndex; i++)
						{
							for (int j = 1; j < 6; j++)
							{
								uint [] port = (uint[]) indexes[i];								
								port[j] = GetUInt(response, ref offset);
							}
						}

						return true;
					}
					else
					{
						error= "header profile is undefined. Set the profile first\r\n" + Parameters.ConvertByteArrayToHexaString(response);
						return false;
					}	
					
				}
				else
					error = "Unexpected response";	// test du code fonction
				
			}
			return false;
		}



		/// <summary>
		/// Picks one port's six values from the array filled by GetDailyConsumptionProfile. Port
		/// must be 0–3 and below obj.Length, and an element that isn't a uint[] gives "Invalid
		/// object". The returned array is the stored element itself.
		/// </summary>
		public bool GetDailyConsumptionProfileFromObject(int Port, object[] obj, out uint[] values, out string error)
		{
			error = null;
			values = null;
			
			if (Port < 0 || Port > 3  )
			{
				error = "index is out of range 0-3";
				return false;
			}
			
			if (Port >= obj.Length)
			{
				error =  "Values not available for this port";
				return false;
			}

			try
			{
				values = (uint[]) obj[Port];
				return true;
			}
			catch
			{
				error = "Invalid object";
			}

			return false;
		}

		/// <summary>
		/// Reads four bytes at offset as a big-endian value and leaves offset four bytes further
		/// on; e.g. 00 00 01 2C gives 300. Too few bytes throw IndexOutOfRangeException.
		/// </summary>
		internal static uint GetUInt(byte[] response, ref int offset)
		{
			return	(uint) ((response[offset++] * 0x1000000) +
							(response[offset++] * 0x10000)	 +
							(response[offset++] * 0x100)	 +
							(response[offset++]));
		}

		/// <summary>
		/// Returns a new array with sink's values followed by source's; a null sink returns source
		/// itself, so the first frame's array is kept as it is.
		/// </summary>
		private uint[] Merge(uint[] sink, uint[] source)
		{
			if (sink == null)
				return source;

			uint[] buffer = new uint[sink.Length + source.Length];

			Array.Copy(sink, 0, buffer, 0, sink.Length);
			Array.Copy(source, 0, buffer,sink.Length, source.Length );

			return buffer;
		}

		public bool ReadDataloggingTable(bool[] ports, ushort count, ushort offset,out IHeader header, out IDataloggingParams Params,out IRTC rtc,out object[] PortValues,out string error)
		{
			header = null;
			Params = null;
			rtc = null;
			PortValues = null;

			error = null;

			if (ports == null || ports.Length > 4)
			{
				error = "Invalid parameter : port range 0-3";
				return false;				
			}
			
			// Bit i of sPort is set when ports[i] is true, e.g. { true, false, true } gives 0x05;
			// at most four ports are accepted.
			byte			sPort = 0;		// "port selection" bits of the 1st command byte.
			byte			mask = 0x01;	
			
			for (int i = 0; i < ports.Length; i++)
			{
				if (ports != null && ports[i]) 
					sPort |= mask;
				mask <<= 1;
			}


			// count and offset go out big-endian, e.g. count 300 gives cnt1 0x01 and cnt0 0x2C.
			byte	cnt1 = (byte) (count / 0x100);
			byte	cnt0 = (byte) (count & 0xFF);

			byte	ofs1 = (byte) (offset / 0x100);
			byte	ofs0 = (byte) (offset & 0xFF);

			byte[]	sendFrame = new byte [] {0x07 , sPort , cnt1 , cnt0 , ofs1, ofs0};

			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("",Route);

			receive = WPort.RadioPacket(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x87 != response[0])	// test du code fonction
				{
					error = "Unexpected response" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
					return false;
				}

				// A two-byte reply means datalogging is not configured. Otherwise at least 39
				// bytes must arrive: the code, the header at 1–23, the parameters at 24–30, the
				// clock at 31–37 and the frame count at 38.
				if (2 == response.Length)
				{
					error = "Datalogging not set";
					return false;
				}
						
				if (response.Length < 39)
				{
					error = "Invalid datalogging response" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
					return false;
				}

				byte[] rawHeader = new byte[23];
			       
				Array.Copy (response, 1, rawHeader, 0, 23);
				
				header = new Header(rawHeader);

				byte[] raw = new byte[7];

				Array.Copy (response, 24, raw, 0, 7);
				Params = new DataloggingParams(raw);
				raw = new byte[7];
				Array.Copy (response, 31, raw, 0, 7);
				try
				{
					rtc = new RTC(raw);
				}
				catch(Exception ex)
				{
					error = ex.Message + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
				}

				// The do block runs once; the break after the frame loop ends it.
				do
				{
					byte sFrameNumber = response[38];
					int  pos = 39;

					// Always four entries. An entry stays null only when no frame is decoded,
					// which ReadDataloggingTableFromObject reports as no record.
					PortValues = new object[4];

					for (int frame=1; frame <= sFrameNumber; frame++)
					{
						if (response.Length < pos + 4)
						{
							error = "Invalid datalogging response on frame " + frame.ToString();
							return false;
						}

						// Each frame starts with four counts, one per port, followed by that many
						// 32-bit values in port order; e.g. counts 2, 0, 1, 0 need 12 more bytes.
						// Values from later frames are appended to each port by Merge.
						byte p0	= response[pos++];
						byte p1	= response[pos++];
						byte p2	= response[pos++];
						byte p3	= response[pos++];

						if (response.Length < pos + 4 * (p0 + p1 + p2 + p3))
						{
							error = "Invalid datalogging response on frame " + frame.ToString();
							return false;
						}

						uint [] v0 = new uint[p0];
						uint [] v1 = new uint[p1];
						uint [] v2 = new uint[p2];
						uint [] v3 = new uint[p3];

						for (byte i = 0; i < p0; i++)
                              v0[i] = GetUInt(response, ref pos);
						PortValues[0] = Merge( (uint[]) PortValues[0], v0);
						for (byte i = 0; i < p1; i++)
							v1[i] = GetUInt(response, ref pos);
						PortValues[1] = Merge( (uint[]) PortValues[1], v1);
						for (byte i = 0; i < p2; i++)
							v2[i] = GetUInt(response, ref pos);
						PortValues[2] = Merge( (uint[]) PortValues[2], v2);
						for (byte i = 0; i < p3; i++)
							v3[i] = GetUInt(response, ref pos);
						PortValues[3] = Merge( (uint[]) PortValues[3], v3);


						// When more than one byte remains, the next two bytes must be 0x87 and the
						// current frame number before the next frame is read; anything else ends
						// with an error.
						if (response.Length > pos + 1)
						{
							if (0x87 == response[pos++])
								if (frame == response[pos++]) 
									continue;
							
							error = "Invalid datalogging response on frame " + response[pos-1].ToString();
							return false;
						}


						
					}
					break;
				}while(true);

				return true;

			}

			return false;
		}

		/// <summary>
		/// Returns one port's values as gathered by ReadDataloggingTable. A null entry means no
		/// record, and an element that isn't a uint[] fails the cast and gives "Invalid object".
		/// </summary>
		public bool ReadDataloggingTableFromObject(int Port , object[] PortValues, out uint[] values, out string error)
		{
			values = null;
			error = null;

			if (Port < 0 || Port > 3)
			{
				error = "Port number range is 0-3";
				return false;
			}
			
			if (Port >= PortValues.Length)
			{
				error =  "Values not available for this port";
				return false;
			}

			try
			{
				if (PortValues[Port] == null)	
				{
					error =  "No record avalaible";
					return false;
				}

				values = (uint[]) PortValues[Port];
				return true;
			}
			catch
			{
			}
			
			error = "Invalid object";

			return false;
		}
		
		/// <summary>
		/// Request 0x06 and reply 0x86. The allowed lengths are 38 + 28·n for n = 1 to 4 buckets
		/// (66, 94, 122, 150), each bucket being seven 32-bit values.
		/// </summary>
		public bool ReadTOUBuckets(out IHeader header, out IRTC rtc, out ITotalizer[] totalizers, out string error)
		{
			header = null;
			rtc = null;
			totalizers = null;
			error = null;

			byte[]	sendFrame = new byte [] {0x06};

			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);
        
			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x86 == response[0])	// test du code fonction
				{
					if (response.Length != 66 && response.Length != 94 && response.Length != 122 && response.Length != 150)
					{
						error = "Invalid response length" + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
						return false;
					}

					byte[] raw = new byte[23];
					       
					Array.Copy (response, 1, raw, 0, 23);
					
					header = new Header(raw);
        
					raw = new byte[7];
					Array.Copy (response, 24, raw, 0, 7);
					try
					{
						rtc = new RTC(raw);
					}
					catch (Exception ex)
					{
						// On a bad clock, an empty RTC with Time set to DateTime.MinValue is
						// returned instead, error keeps the message, and decoding continues.
						error = ex.Message + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
						rtc = new RTC();
						rtc.Time = DateTime.MinValue;
					}

					if (response.Length == 66)
						totalizers = new Totalizer[1];
					else if (response.Length == 94)
						totalizers = new Totalizer[2];
					else if (response.Length == 122)
						totalizers = new Totalizer[3];
					else if (response.Length == 150)
						totalizers = new Totalizer[4];

					// The seven bytes after the clock are the TOU buckets parameter (as in Parameters).
					for (byte i = 0; i < totalizers.Length; i++)
						totalizers[i] = new Totalizer(response, 38 + 28*i);
					return true;
				}
				else
					error = "Unexpected response";
	
			}

			return false;
		}

		/// <summary>
		/// Reuses the parameter writing frame but overwrites its first byte with 0x19. opMode and a
		/// Parameters list are required, and a reply starting with 0x99 counts as success.
		/// </summary>
		public bool WriteBubbleUp(IOperatingMode opMode, IParameters ilist, out string error)
		{
			Parameters parList = ilist as Parameters;

			error = null;

			if (opMode == null)
			{
				error = "Operating mode must be defined";
				return false;
			}

			if (parList == null)
			{
				error = "Parameters list must be defined";
				return false;
			}

			byte[]	sendFrame = parList.GetWritingFrame(opMode, out error);
            
			if (sendFrame == null)
				return false;

			sendFrame[0] = 0x19;

			string route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("",Route);

			string receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x99 == response[0])	// test du code fonction
				{
					parList.WritingResponse = response;
					return true;;
				}
				else
					error = "Unexpected response";	// test du code fonction
			}

			return false;
		}

		/// <summary>
		/// Decodes a bubble-up event locally, with no radio exchange. The first 7 bytes (14 hex
		/// characters) of Packet are skipped. In the bytes that remain, the 23-byte header starts
		/// at byte 14, and every byte from 37 on becomes the ReadingResponse of a new Parameters.
		/// Always returns true; evt must be a BubbleUpEvent.
		/// </summary>
		public bool ReadBubbleUp(IBubbleUpEvent evt, out IHeader header, out IParameters iresult)
		{
            BubbleUpEvent evtBubbleup =	evt as BubbleUpEvent;

			string sHexa = evtBubbleup.Packet.Substring(2 * 7);	// Skip the first 7 bytes.

            byte[] response = Parameters.ConvertHexaToByteArray(sHexa);
            byte[] rawHeader = new byte[23];

		    Array.Copy (response, 14, rawHeader, 0, rawHeader.Length);
			
			header = new Header(rawHeader);
         
			int offset = 37;
            
			byte[] RawConfig = new byte[response.Length - offset];

			Array.Copy (response, offset, RawConfig, 0, RawConfig.Length);
			Parameters opParams = new Parameters();
			opParams.ReadingResponse = RawConfig;
			iresult = opParams;

			return true;
		}

		/// <summary>
		/// Request 0x04 and reply 0x84: the header, then five 10-byte leak records at bytes 24–73.
		/// </summary>
		public bool ReadLeakEventTable(out IHeader header, out ILeakEvent[] leakEvents, out string error)
		{
			header = null;
			leakEvents = null;
            
			error = null;
			byte[]	sendFrame = new byte [] {0x04};
			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x84 == response[0])	// test du code fonction
				{
					// A reply too short for the five records makes Array.Copy throw; the handler
					// returns false with the reply dumped in error.
					try
					{
					byte[] Raw = new byte[23];

					Array.Copy (response, 1, Raw, 0, Raw.Length);
					
					header = new Header(Raw);
					LeakEvent[] le = new LeakEvent[5];
					int n = 0;

					for (int i = 0; i < 5; i++)
					{
						// Raw is reused, and each record overwrites only its first 10 bytes.
						// Records whose date isn't valid are dropped and the valid ones packed in
						// order, so leakEvents stays null when none is valid, yet true is
						// returned.
						Array.Copy (response, 24 + 10 * i, Raw, 0, 10);
						le[n] = new LeakEvent(Raw);
						if (le[n].Date.IsValid())
							n++;
						else
							le[n] = null;
					}
					if (n > 0)
					{
						leakEvents = new LeakEvent[n];
						Array.Copy(le, leakEvents, n);
					}
						
					}
					catch(Exception ex)
					{
						error = ex.Message + "\r\n" + Parameters.ConvertByteArrayToHexaString(response);
						return false;
					}
					return true;
				}
				else
					error = "Unexpected response";	// test du code fonction

			}
			return false;
		}

		/// <summary>
		/// Sends 0x0A followed by the configuration's bytes; only a reply starting with 0x8A
		/// succeeds.
		/// </summary>
		public bool SetRoute(IAlarmConfiguration config, out string error)
		{
			error = null;
			byte[] inBytes = config.GetBytes();

			byte[] sendFrame = new byte[inBytes.Length + 1];
			sendFrame[0] = 0x0A;
			Array.Copy(inBytes, 0, sendFrame, 1,inBytes.Length);

			string route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("",Route);

			string receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x8A == response[0])	// test du code fonction
					return true;

				error = "Unexpected response";	// test du code fonction
			}

			return false;
		}

		/// <summary>
		/// Sends the received alarm frame back behind 0xC0. The reply's content is not checked: any
		/// non-empty reply succeeds as long as RadioExchange left error empty.
		/// </summary>
		public bool ResetAlarm (byte[] receivedFrame, out string error)
		{
			error = null;
			
			byte[] packet = new byte[1 + receivedFrame.Length];
			packet[0] = 0xC0;

			Array.Copy(receivedFrame, 0, packet, 1, receivedFrame.Length);

			string route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			string receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(packet), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				Parameters.ConvertHexaToByteArray(receive);

				return StringIsNullOrEmpty(error);
			}

			return false;
		}

		/// <summary>
		/// Takes the alarm frame as a hex string and converts it to bytes for the overload above.
		/// </summary>
		public bool ResetAlarm (string AlarmFrame, out string error)
		{
			return ResetAlarm(Parameters.ConvertHexaToByteArray(AlarmFrame), out error);
		}

		/// <summary>
		/// Builds an 18-byte frame: 0x02, the writing type byte, then the four indexes big-endian;
		/// e.g. CurrentA = 300 fills bytes 2–5 with 00 00 01 2C. Success needs a reply of 0x82 with
		/// a zero status byte; a non-zero status puts the reply, in hex, into error.
		/// </summary>
		public bool SetIndex(IPulseWritingType iWritingType, uint CurrentA, uint CurrentB, uint CurrentC, uint CurrentD, out string error)
		{
			PulseWritingType wt = iWritingType as PulseWritingType;

			error = null;

			if (wt == null)
			{
				error = "WritingType must be defined";
				return false;
			}

			byte[] buffer = new byte[18];

			uint [] indexes = new uint[4]{CurrentA, CurrentB, CurrentC, CurrentD};


			buffer[0] = 0x2;
			buffer[1] = wt.GetByte();

			for (int i = 0; i < 4; i++)
			{
				buffer[2 + i * 4] = (byte) (indexes[i] >> 24);
				buffer[3 + i * 4]= (byte) ((indexes[i] >> 16) & 0xFFul);
				buffer[4 + i * 4]= (byte) ((indexes[i] >> 8) & 0xFFul);
				buffer[5 + i * 4]= (byte) ((indexes[i]) & 0xFFul);
			}

			string route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			string receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(buffer), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x82 == response[0])	// test du code fonction
				{
					if (response[1] != 0)
						error = Parameters.ConvertByteArrayToHexaString(response);
					return (response[0] == 0x82 && response[1] == 0);
				}

				error = "Unexpected response";	// test du code fonction
			}

			return false;
		}

		/// <summary>
		/// Reply 0x8C, at least 7 bytes. For sensor A there is a status at 1 and manufacturer and
		/// model at 2–3; sensor B has the same at 4–6. Element 0 of each array is A and element 1
		/// is B, and a sensor with a non-zero status leaves zeros. Returns true if either sensor
		/// answers, while error keeps the message of the last sensor that failed.
		/// </summary>
		public bool GetEncoderModel(out byte[] Manufacturer, out byte[] Model, out string error)
		{
			Manufacturer = null;
			Model = null;
			error = null;
			byte[]	sendFrame = new byte [] {0x0C};

			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x8C == response[0])	// test du code fonction
				{
					if (response.Length < 7)
					{
						error = "Invalid response length";
						return false;
					}

					Manufacturer = new byte[2];
					Model = new byte[2];
					bool Ret = false;

					if (0 == response[1])
					{
						Manufacturer[0] = response[2];
						Model[0] = response[3];
						Ret = true;
					}
					else
					{
						error = "sensor A error";
					}

					if (0 == response[4])
					{
						Manufacturer[1] = response[5];
						Model[1] = response[6];
						Ret = true;
					}
					else
					{
						error = "sensor B error";
					}

					return Ret;
				}
				else
					error = "Unexpected response";	// test du code fonction
				
			}

			return false;
		}

		/// <summary>
		/// Reply 0x8B: A's manufacturer and model at 1–2 and B's at 3–4, with 0xFF 0xFF meaning not
		/// set; byte 5 is A's data length and byte 6 is B's. A's data starts at 7 and B's right
		/// after it; e.g. lengths 3 and 2 put A at 7–9 and B at 10–11, needing 12 bytes.
		/// </summary>
		public bool GetEncoderInternalData(out byte[] Manufacturer, out byte[] Model, out byte[] dataA, out byte[] dataB, out string error)
		{
			Manufacturer = null;
			Model = null;
			dataA = null;
			dataB = null;
			error = null;
			byte[]	sendFrame = new byte [] {0x0B};

			string receive = null, route = null;

			if(Route != null)
				route = Route.Length.ToString("x2") + string.Join("", Route);

			receive = WPort.RadioExchange(m_Address, Parameters.ConvertByteArrayToHexaString(sendFrame), route, Parameters.GetRouteTimeout(Route), ref error);

			if (!StringIsNullOrEmpty(receive))
			{
				// Décodage de la trame reçue
				byte[]	response = Parameters.ConvertHexaToByteArray(receive);

				if (0x8B == response[0])	// test du code fonction
				{
					if (response.Length < 7)
					{
						error = "Invalid response length";
						return false;
					}

					bool Ret = false;
					Manufacturer = new byte[2];
					Model = new byte[2];

					if (0xFF != response[1] || 0xFF != response[2])
					{
						if (response.Length < 7 + response[5])
						{
							error = "Invalid response length";
							return false;
						}

						Manufacturer[0] = response[1];
						Model[0] = response[2];
						dataA = new byte[response[5]];
						Array.Copy (response, 7, dataA, 0, response[5]);
						Ret = true;
					}
					else
					{
						error = "Encoder parameters not set on port A";
					}

					if (0xFF != response[3] || 0xFF != response[4])
					{
						// B's data offset always counts A's length byte, even when port A is not
						// set.
						if (response.Length < 7 + response[5] + response[6])
						{
							error = "Invalid response length";
							return false;
						}

						Manufacturer[1] = response[3];
						Model[1] = response[4];
						dataB = new byte[response[6]];
						Array.Copy (response, 7 + response[5], dataB, 0, response[6]);
						Ret = true;
					}
					else
						if (null == error)
						error = "Encoder parameters not set on port B";
						else
						error += "\r\n" + "Encoder parameters not set on port B";

					return Ret;
				}
				else
					error = "Unexpected response";	// test du code fonction
				
			}

			return false;
		}		
		#endregion

		#region Private data members
		/// <summary>
		/// Static handlers shared by all instances and called only from WavePort_RadioEvent.
		/// </summary>
		private static BubbleUpEvent.EventHandler			m_bubbleUpHandler = null;
		private static WaveflowRTMAlarm.AlarmHandler		m_alarmHandler = null;
 
		private static bool		m_EventFired = true;

        /// <summary>
        /// Same test as string.IsNullOrEmpty; used on every reply and on error.
        /// </summary>
        private static bool StringIsNullOrEmpty(string input)
        {
            return input == null || input.Length == 0 ;
        }

		#endregion

		#region private members
		private object		m_tag;
		private Profile				m_profile = null;
		private string				m_Address = null;
		private string[]			m_Route;
		#endregion

	}
}
