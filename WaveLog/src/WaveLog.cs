/*
 * Drives one kind of radio module through a WavePort. Each request becomes a hex command frame,
 * and each hex response is decoded into attributes and child elements of an XmlElement "draft".
 * One of the Connect overloads must run first, because every exchange goes through the stored Lan
 * port. Each operation has two overloads: one works on an element and records failures in its
 * "Error" attribute, and a string overload wraps it, copying that attribute into an out error
 * string. Get and Set dispatch a command name to these methods, and names they do not recognise go
 * straight to the port. String drafts are parsed into one shared XmlDocument, which each such call
 * rewrites.
 */
using System;
using System.Xml;
using System.IO;

using System.Runtime.InteropServices;

namespace Renvetra
{
	/// <summary>
	/// Communication with a WaveLog module through a WavePort
	/// </summary>
	[GuidAttribute("FF2A37FA-DBBB-40e5-A7AC-92B688C0FBEF")]
	public class WaveLog : IWaveLog
	{
		/// <summary>
		/// Port used for every radio exchange and for the configuration-driven Get/Set; it stays
		/// null until a Connect overload succeeds, and Close sets it back to null.
		/// </summary>
		protected WavePort Lan=null;
		/// <summary>
		/// Single document owning every draft element this class creates; GetDraftFromString
		/// overwrites its content, so an element returned by an earlier string call is detached or
		/// replaced by the next one.
		/// </summary>
		private XmlDocument draftdocument=null;
		/// <summary>
		/// Base timeout handed to every RadioExchange/RadioPacket; GetExtendedDatalog adds 600 per
		/// 16 requested records on top of it.
		/// </summary>
		protected int m_timeoutFrame=6100;

		/// <summary>
		/// Serial settings applied only when Connect(curDirectory, comName) builds its own
		/// WavePort; Init changes them, so it has to run before that Connect to take effect.
		/// </summary>
		private int m_baudrate=9600;
		private short m_databits=8;
		private short m_parity=0;
		private short m_stopbit=1;
		/// <summary>
		/// Passed through unchanged to WavePort.Init together with the settings above.
		/// </summary>
		private int m_dcbMask=0x8504;

		/// <summary>
		/// Message prefixes stored in "Error" attributes; the ones ending in " : " have a parameter
		/// name or value appended, e.g. XML_ParamUndefined+"NbRecord".
		/// </summary>
		public class ErrorEnum
		{
			public static string XML_InvalidForModule="invalid method for current module";
			public static string XML_GetInvalid="invalid Get method in the XML configuration file : ";
			public static string XML_SetInvalid="invalid Set method in the XML configuration file : ";
			public static string XML_ParamInvalid="invalid parameter in the XML configuration file : ";
			public static string XML_ParamLengthInvalid="invalid parameter length in the XML configuration file : ";

			public static string XML_GetUndefined="Get method not defined in the XML configuration file : ";
			public static string XML_SetUndefined="Set method not defined in the XML configuration file : ";
			public static string XML_ParamUndefined="parameter not defined in the XML configuration file : ";
			public static string XML_ParamLengthUndefined="parameter length not defined in the XML configuration file : ";
			
			public static string COM_RadioError="radio communication error";
			public static string COM_RS232Error="rs232 communication error";
			public static string COM_InvalidParamLength="invalid parameter length : ";
			public static string COM_InvalidParamValue="invalid parameter value : ";
			public static string COM_InvalidAddress="invalid address : ";
			public static string COM_InvalidBufferSize="invalid buffer size : ";
		}
		/// <summary>
		/// Builds the shared draft document with an XML declaration and a WaveLog root;
		/// GetDraftFromString parses non-empty drafts as children of that root.
		/// </summary>
		public WaveLog()
		{
			this.draftdocument=new XmlDocument();
			// With no resolver, parsing a draft string never loads external DTDs or entities.
			this.draftdocument.XmlResolver=null;
			XmlProcessingInstruction xmltag=this.draftdocument.CreateProcessingInstruction("xml","version='1.0'");
			this.draftdocument.AppendChild(xmltag);
			XmlElement root=this.draftdocument.CreateElement("WaveLog");
			this.draftdocument.AppendChild(root);
		}
		/// <summary>
		/// Uses a port created elsewhere and switches it to the given configuration file, falling
		/// back to "wavelog.xml" when configXml is null or empty; the result is whatever
		/// SwitchConfiguration reports.
		/// </summary>
		public bool Connect(IWavePort thisLan, string configXml)
		{
			if (thisLan==null)
				return false;
			// The cast requires the concrete WavePort type; any other IWavePort implementation
			// throws InvalidCastException here.
			this.Lan=(WavePort)thisLan;
			string selectedconfigfile="wavelog.xml";
			if (configXml!=null && 0<configXml.Length)
				selectedconfigfile=configXml;
			return (this.Lan.SwitchConfiguration(selectedconfigfile));

		}
		/// <summary>
		/// Adopts an existing port without touching its configuration; only a null port gives
		/// false.
		/// </summary>
		public bool Connect(IWavePort thisLan)
		{
			if (thisLan==null)
				return false;
			this.Lan=(WavePort)thisLan;
			return true;

		}
		/// <summary>
		/// Builds and opens a new port, returning it on success, or null when the configuration
		/// file is missing or the port fails to open.
		/// </summary>
		public IWavePort Connect(string curDirectory, string comName)
		{
			string selectedconfigfile=null;
			// Path rules: empty gives "wavelog.xml"; a path containing "xml" after its first
			// character is used as the file itself (so "D:\\xmldata" is also taken as a file); a
			// path ending in a slash or backslash gets "wavelog.xml" appended; any other path gets
			// "\\wavelog.xml". Example: "C:\\cfg" becomes "C:\\cfg\\wavelog.xml".
			if (curDirectory==null || curDirectory.Length==0)
				selectedconfigfile="wavelog.xml";
			else if (0<curDirectory.ToLower().IndexOf("xml"))
				selectedconfigfile=curDirectory;
			else if (curDirectory[curDirectory.Length-1].Equals('\\') || curDirectory[curDirectory.Length-1].Equals('/'))
				selectedconfigfile=curDirectory+"wavelog.xml";
			else
				selectedconfigfile=curDirectory+"\\"+"wavelog.xml";

			// Checked before the WavePort is created, so a missing file never constructs a port.
			if (!File.Exists(selectedconfigfile))
				return null;
			this.Lan=new WavePort(selectedconfigfile,comName);
			// Opens the port with the fields set by Init or with their defaults; on failure
			// this.Lan still holds the new, unopened port.
			if (!this.Lan.Init(this.m_baudrate, this.m_databits, this.m_parity, this.m_stopbit, this.m_dcbMask))
				return null;
			return this.Lan;
		}
		/// <summary>
		/// Initializes the RS232 parameters of the WaveLog module communication port 
		/// </summary>
		public bool Init(int baudrate, short dataBits, short parity, short stopbit, int dcbMask)
		{
			// Only stores the values; nothing is sent, and they apply to the next
			// Connect(curDirectory, comName).
			this.m_baudrate=baudrate;
			this.m_databits=dataBits;
			this.m_parity=parity;
			this.m_stopbit=stopbit;
			this.m_dcbMask=dcbMask;
			return true;
		}
		/// <summary>
		/// closes the comunication port of the wavelog module
		/// </summary>
		public void Close()
		{
			// Requires a prior successful Connect; once Lan is null, any exchange needs another
			// Connect before it can run.
			this.Lan.Close();
			this.Lan=null;
		}
		/// <summary>
		/// Appends an OpMode child to draft and lets the port expand the mode bits into it.
		/// </summary>
		private void ExtractOpMode(string address, string opMode, ref XmlElement draft)
		{
			XmlElement opModes=draft.OwnerDocument.CreateElement("OpMode");
			opModes=(XmlElement)draft.AppendChild(opModes);
			// opMode is read as hex, e.g. "0A" gives 10; a value above 7FFF overflows Int16 and
			// throws.
			short bits=Convert.ToInt16(opMode,16);
			this.Lan.bitsToElement(bits,ref opModes,"01");
		}

		/// <summary>
		/// Validation used by the callers that pass address by value: creates a detached element
		/// named id when draft is null and, on an empty address, writes the Error attribute itself
		/// rather than going through the port.
		/// </summary>
		private bool CheckParameters(string address, ref XmlElement draft, string id)
		{
			if (draft==null)
			{
				// The new element belongs to draftdocument but is not appended, so callers hand it
				// back through the ref parameter only.
				draft=draftdocument.CreateElement(id);
			}
			else if (draft.NodeType!=XmlNodeType.Element)
			{
				return false;
			}
			// The draft check comes first, so even on an address failure the caller gets an
			// element holding the Error attribute.
			if (address==null || address.Length==0)
			{
				draft.SetAttribute("Error",ErrorEnum.COM_InvalidAddress);
				return false;
			}
			return true;
		}

//	#################################GETTERS  #################################################	
		/// <summary>
		/// Gets a value from a remote device
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool Get(string address, string repeater, string id,ref XmlElement draft)
		{
			// Strips a leading "get" in any case, e.g. "getDate" or "GetDate" gives "Date"; the
			// dispatch below then matches the remainder case-sensitively, so "date" falls through
			// to the port.
			bool bResult=true;
			string myID=id.ToLower();
			int index=myID.IndexOf("get");
			// Substring is taken from the original id, so the remainder keeps its own
			// capitalisation.
			if (index==0)
				myID=id.Substring(3);
			else 
				myID=id;

			// The element is created here under the stripped name, so each handler below receives
			// a non-null draft.
			if (draft==null)
			{
				draft=this.draftdocument.CreateElement(myID);
			}
			// Names handled by a method of this class; any other name is resolved by the port from
			// its XML configuration.
			if (myID.Equals("Value"))
				bResult=this.GetValue(address, repeater, ref draft);
			else if (myID.Equals("Status"))
				bResult=this.GetStatus(address, repeater, ref draft);
			else if (myID.Equals("OperationModes"))
				bResult=this.GetOperationModes(address, repeater, ref draft);
			else if (myID.Equals("Datalog"))
				bResult=this.GetDatalog(address, repeater, ref draft);
			else if (myID.Equals("ExtendedDatalog"))
				bResult=this.GetExtendedDatalog(address, repeater, ref draft);
			else if (myID.Equals("BatteryLifeDate"))
				bResult=this.GetBatteryLifeDate(address, repeater, ref draft);
			else if (myID.Equals("Date"))
				bResult=this.GetDate(address, repeater, ref draft);
			else if (myID.Equals("RSSI"))
				bResult=this.GetRSSI(address, repeater, ref draft);
			else if (myID.Equals("Firmware"))
				bResult=this.GetFirmware(address, repeater, ref draft);
			else if (myID.Equals("AlarmConfiguration"))
				bResult=this.GetAlarmConfiguration(address, repeater, ref draft);
			else if (myID.Equals("DatalogCount"))
				bResult=this.GetDatalogCount(address, repeater, ref draft);
			else if (myID.Equals("GroupNumber"))
				bResult=this.GetGroupNumber(address, repeater, ref draft);
			else if (myID.Equals("InputParameters"))
				bResult=this.GetInputParameters(address, repeater, ref draft);
			else if (myID.Equals("WakeUp"))
				bResult=this.GetWakeUp(address, repeater, ref draft);
			else if (myID.Equals("OutputPulseDuration"))
				bResult=this.GetOutputPulseDuration(address, repeater, ref draft);
			else if (myID.Equals("PeriodicalWakeUpDelay"))
				bResult=this.GetPeriodicalWakeUpDelay(address, repeater, ref draft);
			else if (myID.Equals("PeriodicalEmitParameters"))
				bResult=this.GetPeriodicalEmitParameters(address, repeater, ref draft);
			else 
			{
				// Marks the draft with the requested id before the port resolves it.
				draft.SetAttribute("missing",id);
				bResult=this.Lan.Get(address, repeater, myID, ref draft);
			}
			// On success the exchange bookkeeping attributes and every data child are stripped, so
			// the caller sees only decoded values.
			if (bResult)
			{
				draft.RemoveAttribute("Address");
				draft.RemoveAttribute("Send");
				draft.RemoveAttribute("Receive");
				// Repeats the lookup after each removal until it returns null, so all matching
				// data elements are removed one by one.
				for (XmlElement dataElem=(XmlElement)Serial.SelectSingleNode(draft,"//data");dataElem!=null;dataElem=(XmlElement)Serial.SelectSingleNode(draft,"//data"))
					draft.RemoveChild(dataElem);		
				return true; //always return true at this point
			}
			return false;
		}
		/// <summary>
		/// Gets the status and the inputs and outputs states
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetValue(string address, string repeater, ref XmlElement draft)
		{
			// This overload also goes through the port's Error helper, so on an empty address the
			// message is written by Lan.Error.
			if (!this.CheckParameters(ref address, ref draft, "Value"))
				return false;
			string error=null;
			string ptCmd="01";
			string readFrame=null;
			// Command byte "01" with no payload; a null reply means the exchange failed and error
			// holds the reason.
			readFrame=this.Lan.RadioExchange(address,ptCmd, repeater, this.m_timeoutFrame, ref error);
			if (readFrame==null)
			{
				draft.SetAttribute("Error",error);
				return false;
			}
			int readFrameLength=readFrame.Length;
			// Needs at least six hex characters: the status byte and the input/output byte are
			// read from the last four.
			if (6>readFrameLength)
				return this.Lan.Error(ref draft, WaveLog.ErrorEnum.COM_InvalidBufferSize+"response",1);
			// The last byte packs the four inputs in its low nibble and the four outputs in its
			// high nibble.
			string states=readFrame.Substring(readFrameLength-2);
			// Padding to eight binary digits makes bin[7] bit 0. Example: "A5" is 165, giving
			// "10100101"; sensor 1 gets Input=bin[7]="1", Output=bin[3]="0"; sensor 2 gets
			// Input=bin[6]="0", Output=bin[2]="1".
			string bin=Convert.ToString(Convert.ToInt32(states,16),2);
			while (bin.Length<8)
			{
				bin="0"+bin;
			}
			for(int i=0;i<4;i++)
			{
				string inputState=bin.Substring(7-i,1);
				string outputState=bin.Substring(7-(i+4),1);
				string sensor="<Sensor Index=\""+Convert.ToString(i+1)+"\" Input=\""+inputState+"\" Output=\""+outputState+"\"/>";
				// Appending through InnerXml re-parses the element's whole content on each pass,
				// giving four Sensor children with Index 1 to 4.
				draft.InnerXml+=sensor;
			}
			// The status byte is the one just before the input/output byte; the port expands its
			// bits into a Status child.
			short bCStatus=Convert.ToInt16(readFrame.Substring(readFrameLength-4,2),16);
			XmlElement status=draft.OwnerDocument.CreateElement("Status");
			status=(XmlElement)draft.AppendChild(status);
			this.Lan.bitsToElement(bCStatus,ref status,"20");
			return true;
		}
		/// <summary>
		/// Gets the status and the inputs and outputs states
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetValue(string address, string repeater, ref string draft, ref string error)
		{
			// Starts from null so GetValue creates a fresh element; on failure that element still
			// exists and carries the Error attribute read here.
			XmlElement draftElem=null;
			if (this.GetValue(address, repeater,ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Gets the datalogs data
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetDatalog(string address, string repeater, ref XmlElement draft)
		{
			// Reads the module's current datalog page: status and input/output bytes, then eight
			// fixed records of 18 hex characters each.
			if (!this.CheckParameters(ref address, ref draft, "Datalog"))
				return false;
			string error=null;
			string ptCmd="03";
			string readFrame=this.Lan.RadioExchange(address,ptCmd, repeater, this.m_timeoutFrame,ref error);
			if (readFrame==null)
			{
				draft.SetAttribute("Error",error);
				return false;
			}
			// Unlike GetValue, this reply is read from the front: status at characters 2-3,
			// input/output byte at 4-5, records from character 6.
			string status=readFrame.Substring(2,2);
			short bCStatus=Convert.ToInt16(status,16);
			XmlElement bCStatusElement=draft.OwnerDocument.CreateElement("Status");
			bCStatusElement=(XmlElement)draft.AppendChild(bCStatusElement);
			this.Lan.bitsToElement(bCStatus,ref bCStatusElement,"20");
			// Same bit layout as in GetValue: low nibble holds the inputs, high nibble the
			// outputs.
			string states=readFrame.Substring(4,2);
			string bin=Convert.ToString(Convert.ToInt32(states,16),2);
			while (bin.Length<8)
			{
				bin="0"+bin;
			}
			int i=0;
			//inputs/outputs states
			for(;i<4;i++)
			{
				string inputState=bin.Substring(7-i,1);
				string outputState=bin.Substring(7-(i+4),1);
				string sensor="<Sensor Index=\""+Convert.ToString(i+1)+"\" Input=\""+inputState+"\" Output=\""+outputState+"\"/>";
				draft.InnerXml+=sensor;
			}
			// Record i occupies characters 6+18i to 23+18i, so all eight records need 150
			// characters.
			for(i=0;i<8;i++)
			{
				XmlElement eventElem=draft.OwnerDocument.CreateElement("Event");
				eventElem=(XmlElement)draft.AppendChild(eventElem);
				// The Event element is appended before this check, so a short reply leaves an
				// empty Event child alongside the Error attribute.
				if (readFrame.Length < 6+i*18+18)
				{
					draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
					return false;
				}
				string datalog=readFrame.Substring(6+i*18,18);
				// A record of all F characters is an empty slot, marked Validity="False" with no
				// other data.
				if (datalog.ToUpper()=="FFFFFFFFFFFFFFFFFF")
				{
					eventElem.SetAttribute("Validity","False");
				}
				else
				{
					XmlElement eventStatusElem=draft.OwnerDocument.CreateElement("Status");
					eventStatusElem=(XmlElement)eventElem.AppendChild(eventStatusElem);
					// First record byte, padded to eight bits: bits 0-3 become InputState1 to
					// InputState4, bit 6 AlarmOnDetect, bit 7 AlarmAckReceived.
					string evStatus=Convert.ToString(Convert.ToInt16(datalog.Substring(0,2),16),2);
					while (evStatus.Length<8)
					{
						evStatus="0"+evStatus;
					}
					for (int j=0;j<4;j++)
					{
						eventStatusElem.SetAttribute("InputState"+Convert.ToString(j+1),evStatus.Substring(7-j,1));
					}
					eventStatusElem.SetAttribute("AlarmOnDetect",evStatus.Substring(1,1));
					eventStatusElem.SetAttribute("AlarmAckReceived",evStatus.Substring(0,1));
					// Second byte: its high nibble gives the sensor number and its low nibble the
					// event type.
					string evSensor=Convert.ToString(Convert.ToInt16(datalog.Substring(2,2),16),2);
					while (evSensor.Length<8)
					{
						evSensor="0"+evSensor;
					}
					string sensorBits=evSensor.Substring(0,4);
					// Sensor is 4 minus the position of the first set bit in the high nibble.
					// Example: byte "21" gives "00100001"; the high nibble "0010" has its first 1
					// at position 2, so Sensor="2". With no set bit, IndexOf gives -1 and
					// Sensor="5".
					eventElem.SetAttribute("Sensor",Convert.ToString(4-sensorBits.IndexOf("1")));
					string type=evSensor.Substring(4,4);
					// The type is taken from the first set bit of the low nibble: position 1 gives
					// Close, 2 OpenLapse, 3 CloseLapse, and position 0 or no bit at all gives
					// Open. "0001" from the example above gives CloseLapse.
					int typeBit=type.IndexOf("1");
					string typ="Open";
					if (1==typeBit)
						typ="Close";
					else if (2==typeBit)
						typ="OpenLapse";
					else if (3==typeBit)
						typ="CloseLapse";
					eventElem.SetAttribute("Type",typ);
					System.DateTime date=System.DateTime.Now;
					short day=0;
					// The last 14 hex characters are decoded by the port; when decodeDate fails,
					// the event simply has no Date, DayOfWeek or DayNumber attributes.
					if (this.Lan.decodeDate(datalog.Substring(4),ref date, ref day))
					{
						string seconds=date.Second.ToString();
						while (seconds.Length<2)
							seconds="0"+seconds;
						// Seconds are padded to two digits and appended, e.g. 5 seconds gives
						// "dd/MM/yyyy HH:mm:05".
						eventElem.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm")+":"+seconds);
						eventElem.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
						eventElem.SetAttribute("DayNumber",day.ToString());
					}
					eventElem.SetAttribute("Validity","True");
				}
			}
			return true;
		}
		/// <summary>
		/// Gets the datalogs data
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetDatalog(string address, string repeater, ref string draftElem, ref string error)
		{
			// Same wrapper shape as the GetValue string overload: a fresh element, serialised on
			// success.
			XmlElement draft=null;
			if (this.GetDatalog(address, repeater, ref draft))
			{
				error=null;
				draftElem=draft.OuterXml;
				return true;
			}
			error=draft.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Gets N datalog data from index I : N is NbRecord
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetExtendedDatalog(string address, string repeater, ref XmlElement draft)
		{
			// Reads the NbRecord and Start attributes from draft, so draft must already be an
			// element; Get and the string overload both make sure of this.
			int nbRecord=500, indexFirst=0;
			string value=null;
			// A missing attribute only stores an Error message; the request still goes out with
			// the default (500 records, or start 0).
			value=draft.GetAttribute("NbRecord");
			if (value!=null && 0<value.Length)
				nbRecord=Convert.ToInt32(value,10);
			else
				draft.SetAttribute("Error",ErrorEnum.XML_ParamUndefined+"NbRecord");
			// Requests are capped at 500 records.
			if (nbRecord>=500)
				nbRecord=500;
			value=draft.GetAttribute("Start");
			if (value!=null && 0<value.Length)
				indexFirst=Convert.ToInt32(value,10);
			else
				draft.SetAttribute("Error",ErrorEnum.XML_ParamUndefined+"Start");

			// Both counts are sent as four hex digits with zero padding; Convert gives lower case.
			// Example: NbRecord=32 and Start=10 give the frame "06"+"0020"+"000a".
			string nb=Convert.ToString(nbRecord,16);
			while (4>nb.Length)
				nb="0"+nb;
			string index=Convert.ToString(indexFirst,16);
			while (4>index.Length)
				index="0"+index;
			string dataFrame="06"+nb+index;

			// The timeout grows with the number of 16-record pages: 32 records give
			// 6100+600*2=7300, and 500 records give 6100+600*31=24700.
			int page=nbRecord/16;
			int multiplefactor=600;
			int timeoutframe=this.m_timeoutFrame+multiplefactor*page;

			string error=null;
			// RadioPacket is used instead of RadioExchange because the reply can span several
			// fragments concatenated in one string.
			string readframe=this.Lan.RadioPacket(address,dataFrame, repeater, timeoutframe, ref error);
			if (readframe==null || readframe.Length==0)
			{
				draft.SetAttribute("Error",error);
				return false;
			}
			// A reply of exactly "86FF" is the module rejecting the request.
			if (readframe.ToUpper().Equals("86FF"))
			{
				draft.SetAttribute("Error",ErrorEnum.COM_InvalidParamValue+"response ("+readframe+")");
				return false; //error
			}
			// Characters 2-3 and 4-5 give the first and last fragment numbers; fragments in that
			// range are decoded in order; a first of 0 (no data) decodes none.
			int first=Convert.ToInt32(readframe.Substring(2,2),16);	//when no data available, first field is 0
			int last=Convert.ToInt32(readframe.Substring(4,2),16);
			// Position just past the 14-character header of the first fragment; it advances by 18
			// per record, and by 14 more for each later fragment header.
			int indexFrame=14;
			int index_global=0;
			// Also stops at once when first is 0, so an empty log returns true with no Event
			// children.
			for (int frag=first;0<frag && frag<last+1;frag++)
			{
				if (1==frag)
				{
					// Record count is the header word at 6-9 minus the word at 10-13, plus one;
					// e.g. 0x0010 and 0x0001 give 16 records, which end at character 14+16*18=302.
					int nbEvents=Convert.ToInt32(readframe.Substring(6,4),16)-Convert.ToInt32(readframe.Substring(10,4),16)+1;
					// This length check uses four characters per record, while the per-record
					// check below enforces the full 18.
					if ((nbEvents*4+10)>readframe.Length)
					{
						draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize+" response");
						return false;
					}
					// Each record is decoded exactly as in GetDatalog: status bits, sensor and
					// type nibbles, then the date.
					for (int index_ev=0;index_ev<nbEvents;index_ev++)
					{
						XmlElement eventElem=draft.OwnerDocument.CreateElement("Event");
						eventElem=(XmlElement)draft.AppendChild(eventElem);
						if (readframe.Length < 14+index_ev*18+18)
						{
							draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
							return false;
						}
						string datalog=readframe.Substring(14+index_ev*18,18);
						if (datalog.ToUpper()=="FFFFFFFFFFFFFFFFFF")
						{
							eventElem.SetAttribute("Validity","False");
						}
						else
						{
							XmlElement eventStatusElem=draft.OwnerDocument.CreateElement("Status");
							eventStatusElem=(XmlElement)eventElem.AppendChild(eventStatusElem);
							string evStatus=Convert.ToString(Convert.ToInt16(datalog.Substring(0,2),16),2);
							while (evStatus.Length<8)
							{
								evStatus="0"+evStatus;
							}
							for (int j=0;j<4;j++)
							{
								eventStatusElem.SetAttribute("InputState"+Convert.ToString(j+1),evStatus.Substring(7-j,1));
							}
							eventStatusElem.SetAttribute("AlarmOnDetect",evStatus.Substring(1,1));
							eventStatusElem.SetAttribute("AlarmAckReceived",evStatus.Substring(0,1));
							string evSensor=Convert.ToString(Convert.ToInt16(datalog.Substring(2,2),16),2);
							while (evSensor.Length<8)
							{
								evSensor="0"+evSensor;
							}
							string sensorBits=evSensor.Substring(0,4);
							eventElem.SetAttribute("Sensor",Convert.ToString(4-sensorBits.IndexOf("1")));
							string type=evSensor.Substring(4,4);
							int typeBit=type.IndexOf("1");
							string typ="Open";
							if (1==typeBit)
								typ="Close";
							else if (2==typeBit)
								typ="OpenLapse";
							else if (3==typeBit)
								typ="CloseLapse";
							eventElem.SetAttribute("Type",typ);
							System.DateTime date=System.DateTime.Now;
							short day=0;
							if (this.Lan.decodeDate(datalog.Substring(4),ref date, ref day))
							{
								string seconds=date.Second.ToString();
								while (seconds.Length<2)
									seconds="0"+seconds;
								eventElem.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm")+":"+seconds);
								eventElem.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
								eventElem.SetAttribute("DayNumber",day.ToString());
							}
							eventElem.SetAttribute("Validity","True");
						}
						indexFrame+=18;
						index_global++;
					}
					// First is the header word at characters 6-9 of fragment 1, converted to
					// decimal.
					draft.SetAttribute("First",Convert.ToInt32(readframe.Substring(6,4),16).ToString());
				}
				else
				{
					// A later fragment's header starts where the previous fragment's records
					// ended; when first is above 1, the first header read is at character 14.
					int fragStart=indexFrame;
					if ((fragStart+14)>readframe.Length)
					{
						draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize+" response");
						return false;
					}
					// Moves indexFrame past this header so the next fragment starts after this
					// one's records.
					indexFrame+=14;//pass ext datalog command preambulate
					// The count is the same word difference as for fragment 1, read relative to
					// this fragment's start.
					int nbEvents=Convert.ToInt32(readframe.Substring(fragStart+6,4),16)-Convert.ToInt32(readframe.Substring(fragStart+10,4),16)+1;
					if ((nbEvents*4+14)>readframe.Length)
					{
						draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize+" response");
						return false;
					}
					
					for (int index_ev=0;index_ev<nbEvents;index_ev++)
					{
						XmlElement eventElem=draft.OwnerDocument.CreateElement("Event");
						eventElem=(XmlElement)draft.AppendChild(eventElem);
						// Records of this fragment start 14 characters after fragStart.
						if (readframe.Length < fragStart+14+index_ev*18+18)
						{
							draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
							return false;
						}
						string datalog=readframe.Substring(fragStart+14+index_ev*18,18);
						if (datalog.ToUpper()=="FFFFFFFFFFFFFFFFFF")
						{
							eventElem.SetAttribute("Validity","False");
						}
						else
						{
							XmlElement eventStatusElem=draft.OwnerDocument.CreateElement("Status");
							eventStatusElem=(XmlElement)eventElem.AppendChild(eventStatusElem);
							string evStatus=Convert.ToString(Convert.ToInt16(datalog.Substring(0,2),16),2);
							while (evStatus.Length<8)
							{
								evStatus="0"+evStatus;
							}
							for (int j=0;j<4;j++)
							{
								eventStatusElem.SetAttribute("InputState"+Convert.ToString(j+1),evStatus.Substring(7-j,1));
							}
							eventStatusElem.SetAttribute("AlarmOnDetect",evStatus.Substring(1,1));
							eventStatusElem.SetAttribute("AlarmAckReceived",evStatus.Substring(0,1));
							string evSensor=Convert.ToString(Convert.ToInt16(datalog.Substring(2,2),16),2);
							while (evSensor.Length<8)
							{
								evSensor="0"+evSensor;
							}
							string sensorBits=evSensor.Substring(0,4);
							eventElem.SetAttribute("Sensor",Convert.ToString(4-sensorBits.IndexOf("1")));
							string type=evSensor.Substring(4,4);
							int typeBit=type.IndexOf("1");
							string typ="Open";
							if (1==typeBit)
								typ="Close";
							else if (2==typeBit)
								typ="OpenLapse";
							else if (3==typeBit)
								typ="CloseLapse";
							eventElem.SetAttribute("Type",typ);
							System.DateTime date=System.DateTime.Now;
							short day=0;
							if (this.Lan.decodeDate(datalog.Substring(4),ref date, ref day))
							{
								string seconds=date.Second.ToString();
								while (seconds.Length<2)
									seconds="0"+seconds;
								eventElem.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm")+":"+seconds);
								eventElem.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
								eventElem.SetAttribute("DayNumber",day.ToString());
							}
							eventElem.SetAttribute("Validity","True");
						}
						indexFrame+=18;
						index_global++;
					}
					// Last is overwritten by each later fragment, so it ends up holding the final
					// fragment's word at characters 10-13.
					draft.SetAttribute("Last",Convert.ToInt32(readframe.Substring(fragStart+10,4),16).ToString());
				}
			}
			// Also reached when first is greater than last, with no events decoded.
			return true;
		}
		/// <summary>
		/// Gets N datalog data from index I : N is NbRecord
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			// The string draft must carry the NbRecord and Start attributes; an empty string gives
			// a bare element, so both defaults apply and Error stays set.
			if (this.GetDraftFromString("GetExtendedDatalog", draft, ref draftElem) && this.GetExtendedDatalog(address, repeater,ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// gets the date reported by the wavelog module
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetDate(string address, string repeater, ref XmlElement draft)
		{
			// Reads the module clock with command "12".
			if (!this.CheckParameters(ref address, ref draft, "Date"))
				return false;
			string error=null;
			string ptCmd="12";
			string readFrame=null;
			short day=0;
			// date starts as the current time and is overwritten only when decodeDate succeeds.
			readFrame=this.Lan.RadioExchange(address,ptCmd, repeater, m_timeoutFrame, ref error);
			System.DateTime date=System.DateTime.Now;
			if (readFrame!=null)
			{
				// A reply shorter than 14 characters cannot hold the 12 date characters that start
				// at index 2.
				if (14>readFrame.Length)
				{
					draft.SetAttribute("Error",ErrorEnum.COM_RadioError);
				}
				else if (this.Lan.decodeDate(readFrame.Substring(2,12),ref date, ref day))
				{
					// The result has no seconds, unlike the datalog events; this "dd/MM/yyyy
					// HH:mm" form is the one SetDate parses first.
					draft.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm"));
					draft.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
					draft.SetAttribute("DayNumber",day.ToString());
					return true;
				}
				else
				{
					draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Date");
				}
			}
			else
			{
				draft.SetAttribute("Error",error);
			}
			return false;
		}
		/// <summary>
		/// gets the date reported by the wavelog module
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool GetDate(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDate(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Reads the signal level with command "20".
		/// </summary>
		public bool GetRSSI(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "RSSI"))
				return false;
			string error=null;
			string readFrame=null;
			string ptCmd="20";
			readFrame=this.Lan.RadioExchange(address, ptCmd, repeater, this.m_timeoutFrame ,ref error);
			if (readFrame!=null)
			{
				// Shorter replies keep the connection ok but replace the error with a fixed
				// message.
				if (10>readFrame.Length)
				{
					error="radio response length";
				}
				else
				{
					// The byte at characters 4-5 is stored in decimal, e.g. "3C" gives RSSI="60".
					string rssiHex=readFrame.Substring(4,2);
					int rssiInt=Convert.ToInt16(rssiHex,16);
					draft.SetAttribute("RSSI",rssiInt.ToString());
					return true;
				}
			}
			draft.SetAttribute("Error",error);
			return false;
		}
		public bool GetRSSI(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetRSSI(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Reads the firmware with command "28".
		/// </summary>
		public bool GetFirmware(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "Firmware"))
				return false;
			string ptCmd="28";
			string error=null;
			string readFrame=null;
			readFrame=this.Lan.RadioExchange(address, ptCmd, repeater, this.m_timeoutFrame, ref error);
			if (readFrame!=null)
			{
				// The reply must be exactly 12 characters; its last four are stored as the
				// Firmware attribute.
				if (12==readFrame.Length)
				{
					draft.SetAttribute("Firmware",readFrame.Substring(readFrame.Length-4));
					return true;
				}
				draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
				return false;
			}
			draft.SetAttribute("Error",error);
			return false;
		}
		public bool GetFirmware(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetFirmware(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Like the other one-line getters below, this only validates and lets the port build and
		/// decode the frame from its configuration under a fixed name.
		/// </summary>
		public bool GetAlarmConfiguration(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "AlarmConfiguration"))
				return false;
			return(this.Lan.Get(address, repeater, "AlarmConfiguration", ref draft));
		}
		public bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetAlarmConfiguration(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Uses the by-value CheckParameters, so an empty address writes the Error attribute
		/// directly instead of through Lan.Error; GetPeriodicalEmitParameters,
		/// GetOutputPulseDuration, GetOperationModes and GetStatus do the same.
		/// </summary>
		public bool GetInputParameters(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(address, ref draft, "InputParameters"))
				return false;
			return(this.Lan.Get(address, repeater, "InputParameters", ref draft));
		}
		public bool GetInputParameters(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetInputParameters(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetPeriodicalEmitParameters(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(address, ref draft, "PeriodicalEmitParameters"))
				return false;
			return(this.Lan.Get(address, repeater, "PeriodicalEmitParameters", ref draft));
		}
		public bool GetPeriodicalEmitParameters(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetPeriodicalEmitParameters(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetOutputPulseDuration(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(address, ref draft, "OutputPulseDuration"))
				return false;
			return(this.Lan.Get(address, repeater, "OutputPulseDuration", ref draft));
		}
		public bool GetOutputPulseDuration(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetOutputPulseDuration(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetDatalogCount(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "DatalogCount"))
				return false;
			return(this.Lan.Get(address, repeater, "DatalogCount", ref draft));
		}
		public bool GetDatalogCount(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDatalogCount(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetPeriodicalWakeUpDelay(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "PeriodicalWakeUpDelay"))
				return false;
			return(this.Lan.Get(address, repeater, "PeriodicalWakeUpDelay", ref draft));
		}
		public bool GetPeriodicalWakeUpDelay(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetPeriodicalWakeUpDelay(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "BatteryLifeDate"))
				return false;
			return(this.Lan.Get(address, repeater, "BatteryLifeDate", ref draft));
		}
		public bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetBatteryLifeDate(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetOperationModes(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(address, ref draft, "OperationModes"))
				return false;
			return(this.Lan.Get(address, repeater, "OperationModes", ref draft));
		}
		public bool GetOperationModes(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetOperationModes(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetStatus(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(address, ref draft, "Status"))
				return false;
			return(this.Lan.Get(address, repeater, "Status", ref draft));
		}
		public bool GetStatus(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetStatus(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetGroupNumber(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "GroupNumber"))
				return false;
			return(this.Lan.Get(address, repeater, "GroupNumber", ref draft));
		}
		public bool GetGroupNumber(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetGroupNumber(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		public bool GetWakeUp(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "WakeUp"))
				return false;
			return(this.Lan.Get(address, repeater, "WakeUp", ref draft));
		}
		public bool GetWakeUp(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetWakeUp(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
//	#################################SETTERS  #################################################	
		/// <summary>
		/// Sets some configuration attributes on a remote device
		/// </summary>
		/// <param name="address"></param>
		/// <param name="attributes"></param>
		/// <returns></returns>
		public bool Set(string address, string repeater, string id, ref XmlElement draft)
		{
			// A null draft is created under the full id, e.g. "SetDate"; the handlers then find it
			// non-null and keep that element name.
			if (!this.CheckParameters(ref address, ref draft, id))
				return false;  
			// Unlike Get, no prefix is stripped and matching is case-sensitive, so "setDate" or
			// "Date" go to the port unchanged.
			if (id.Equals("SetDate"))
				return(this.SetDate(address,  repeater, ref draft));	
			else if (id.Equals("SetWakeUp"))
				return(this.SetWakeUp(address,  repeater, ref draft));	
			else if (id.Equals("SetAlarmConfiguration"))
				return(this.SetAlarmConfiguration(address,  repeater, ref draft));	
			else if (id.Equals("SetGroupNumber"))
				return(this.SetGroupNumber(address,  repeater, ref draft));	
			else if (id.Equals("SetInputParameters"))
				return(this.SetInputParameters(address,  repeater, ref draft));	
			else if (id.Equals("SetOutput"))
				return(this.SetOutput(address,  repeater, ref draft));	
			else if (id.Equals("SetPeriodicalWakeUpDelay"))
				return(this.SetPeriodicalWakeUpDelay(address,  repeater, ref draft));	
			else if (id.Equals("SetOperationModes"))
				return(this.SetOperationModes(address,  repeater, ref draft));	
			else if (id.Equals("SetStatus"))
				return(this.SetStatus(address,  repeater, ref draft));	
			else if (id.Equals("SetOutputPulseDuration"))
				return(this.SetOutputPulseDuration(address,  repeater, ref draft));	
			else if (id.Equals("SetPeriodicalEmitParameters"))
				return(this.SetPeriodicalEmitParameters(address,  repeater, ref draft));	
			else if (id.Equals("SetDatalogInit"))
				return(this.SetDatalogInit(address,  repeater, ref draft));
			else
				return this.Lan.Set(address, repeater, id, ref draft);
		}	
		/// <summary>
		/// creates an xml draft element from an input string
		/// </summary>
		/// <param name="id"> the element name in this string xml form</param>
		/// <param name="draft">the input string</param>
		/// <param name="draftElem">the outputted xml element initialized from the input string</param>
		/// <returns>true if succeeded</returns>
		private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem)
		{
			// Both branches reuse draftdocument, so the element from any previous string call is
			// lost once this runs.
			if (draft==null || draft.Length==0)
			{
				// Replacing the whole document content drops the declaration and the WaveLog root,
				// so <id/> becomes the document element; later non-empty drafts are then parsed as
				// children of <id/>.
				this.draftdocument.InnerXml="<"+id+"/>";
				draftElem=(XmlElement)this.draftdocument.FirstChild;
				return true;
			}
            try
            {

                // The string is parsed as the inner content of the current root element; any text
                // before the first element makes FirstChild a non-element.
                this.draftdocument.DocumentElement.InnerXml = draft;
                // A first child that is not an element, such as leading whitespace or a comment,
                // makes the cast throw; this is caught below like a parse error.
                draftElem = (XmlElement)this.draftdocument.DocumentElement.FirstChild;
            }
            catch
            {
                // On failure, a bare <id/> carries the Error attribute, which the string wrappers
                // read once this returns false.
                this.draftdocument.InnerXml="<"+id+"/>";
                draftElem=(XmlElement)this.draftdocument.FirstChild;
                draftElem.SetAttribute("Error",ErrorEnum.COM_InvalidParamValue+"draft element parse error");
                return false;
            }
            return true;
        }
        /// <summary>
        /// sets the date of a device
        /// <Package>
        ///		<Profile>software</Profile>
        ///		<SetDate Date="2005-12-06 12:30:45" DayOfWeek="Thursday" DayNumber="3" quality="1" />
        ///	</Package>
        /// </summary>
        /// <param name="address"></param>
        /// <param name="draft"></param>
        /// <returns></returns>
        public bool SetDate(string address, string repeater, ref XmlElement draft)
		{
			// A null draft becomes an element named "Date", not "SetDate".
			if (!this.CheckParameters(ref address, ref draft, "Date"))
				return false;  
			string error=null;
			System.DateTime date=System.DateTime.Now;
			string dataFrame="13";
			// Only the Date attribute is read; any other attributes in the draft are ignored here.
			string value=draft.GetAttribute("Date");
			if (value!=null && 0<value.Length)
			{
				// The form GetDate gives ("dd/MM/yyyy HH:mm") is read as such; any other must be in a
				// form the current culture accepts; without it the current time is sent.
				if (!System.DateTime.TryParseExact(value,"dd/MM/yyyy HH:mm",null,System.Globalization.DateTimeStyles.None,out date))
					date=System.DateTime.Parse(value);
			}
			else
			{
				date=System.DateTime.Now;
			}
			// The port's date encoding follows command "13"; any non-null reply counts as success,
			// whatever it contains.
			dataFrame+=this.Lan.encodeDate(date);
			string readFrame=null;
			readFrame=this.Lan.RadioExchange(address, dataFrame, repeater, this.m_timeoutFrame,ref error);
			// When DateTime.Parse cannot read the value, it throws FormatException before any
			// exchange takes place.
			if (readFrame!=null)
			{
				return true;
			}
			draft.SetAttribute("Error",error);
			return false;
		}
		/// <summary>
		/// sets the date of a device
		/// <Package>
		///		<Profile>software</Profile>
		///		<SetDate Date="2005-12-06 12:30:45" DayOfWeek="Thursday" DayNumber="3" quality="1" />
		///	</Package>
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetDate(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			// The success path leaves the draft string unchanged; only error is set.
			if (this.GetDraftFromString("SetDate", draft, ref draftElem) && this.SetDate(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Wakes up a device(Wavelog only)
		/// <params>
		///		<type>01</type>  product identifier (ie mean all sensor in a panel)
		///									 Wavelog=01
		///	<params>
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public bool SetWakeUp(string address, string repeater, ref XmlElement draft)
		{
			// The port looks up and sends the "WakeUp" entry of its configuration using the
			// draft's attributes.
			if (!this.CheckParameters(ref address, ref draft, "WakeUp"))
				return false;  
			return(this.Lan.Set(address, repeater, "WakeUp", ref draft));
		}
		/// <summary>
		///  Wakes up a device(Wavelog only)
		/// </summary>
		/// <param name="address"></param>
		/// <param name="draftOuterXml"></param>
		/// <returns></returns>
		public bool SetWakeUp(string address, string repeater, ref string draft, ref string error)
		{ 
			// Same wrapper shape for this and each Set string overload below: parse or create the
			// draft, run the element overload, then report through the Error attribute.
			XmlElement draftElem=null;
			if ( this.GetDraftFromString("WakeUp", draft, ref draftElem) && this.SetWakeUp(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;

		}
		/// <summary>
		/// sets an alarm description to a Wavelog device
		/// <params>
		///		<attributes>int custNumber of the team of devices subject to alarm</attributes>
		///		<custNumber>
		///		<attributes>int idNumber of the device : " &lt;6000 " means all the devices in the wave mesh network </attributes> 
		///		<idNumber>
		///		<attributes>int inputType associated with this alarm: 0=no alarm 1=close 2=open 3=lapse 4=enum</attributes>
		///		<inputType>
		///		<attributes>hex reportChannel is the bitmap for which inputs are to be taken into account to send an alarm : default is 0F = 4 activable bits</attributes>
		///		<reportChannel>
		///		<attributes>Hex alarmLevel 96xyzOH : reports Battery alarm<attribute> 
		///		<alarmLevel> 
		///		<attributes>int TimeOut is the delay in seconds before the inputState is again verified : default =0</attributes> 
		///		<timeout>
		/// </params>
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetAlarmConfiguration(string address, string repeater, ref XmlElement draft)
		{
			// All alarm fields come from draft attributes, which the port maps through its
			// configuration.
			if (!this.CheckParameters(ref address, ref draft, "AlarmConfiguration"))
				return false;  
			return(this.Lan.Set(address, repeater, "AlarmConfiguration", ref draft));
		}
		/// <summary>
		/// sets an alarm description to a Wavelog device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetAlarmConfiguration(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDraftFromString("AlarmConfiguration", draft, ref draftElem) && this.SetAlarmConfiguration(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}

		/// <summary>
		/// sets an input description to a Wavelog device (history)
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetInputParameters(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "InputParameters"))
				return false;  
			return this.Lan.Set(address, repeater, "InputParameters", ref draft);
		}
		/// <summary>
		/// sets an input description to a Wavelog device (history)
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetInputParameters(string address, string repeater,ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDraftFromString("InputParameters", draft, ref draftElem) && this.SetInputParameters(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets a device to a group of device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetGroupNumber(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "GroupNumber"))
				return false;  
			return this.Lan.Set(address, repeater, "GroupNumber", ref draft);
		}
		/// <summary>
		/// sets a device to a group of device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetGroupNumber(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDraftFromString("GroupNumber", draft, ref draftElem) && this.SetGroupNumber(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets device emission parameters
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetPeriodicalEmitParameters(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "PeriodicalEmitParameters"))
				return false;  
			return this.Lan.Set(address, repeater, "PeriodicalEmitParameters", ref draft);
		}
		/// <summary>
		/// sets device emission parameters
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetPeriodicalEmitParameters(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDraftFromString("PeriodicalEmitParameters", draft, ref draftElem) && this.SetPeriodicalEmitParameters(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets the periodical wake up delay of a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetPeriodicalWakeUpDelay(string address, string repeater, ref XmlElement draft)
		{
			// Unlike the sibling setters, both the created element name and the configuration name
			// keep the "Set" prefix.
			if (!this.CheckParameters(ref address, ref draft, "SetPeriodicalWakeUpDelay"))
				return false;  
			return this.Lan.Set(address, repeater, "SetPeriodicalWakeUpDelay", ref draft);
		}
		/// <summary>
		/// sets the periodical wake up delay of a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetPeriodicalWakeUpDelay(string address, string repeater, ref string draftOuterXml, ref string error)
		{
			XmlElement draftElem=null;
			// An empty string creates <PeriodicalWakeUpDelay/>, while the element overload asks
			// the port for "SetPeriodicalWakeUpDelay".
			if (this.GetDraftFromString("PeriodicalWakeUpDelay", draftOuterXml, ref draftElem) && this.SetPeriodicalWakeUpDelay(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Sets the outputs of a wavelog type device
		/// </summary>
		/// <param name="address"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool SetOutput(string address, string repeater, ref XmlElement draft)
		{
			// i is shared by both loops; the fallback loop relies on it still being 0 when the
			// first branch is skipped.
			int i=0;
			// Needs at least one attribute; otherwise the draft is filled with a template of zero
			// attributes plus an Error and false is returned.
			if (draft!=null && draft.HasAttributes)
			{
				string input="0000";
				string type="0000";
				string level="0000";
				// Each byte is four zero bits followed by channel values for 4, 3, 2 and 1, so
				// channel 1 is bit 0. Example: Input1="1" and Input3="1" give "00000101".
				for(;i<4;i++)
				{
					string attr=draft.GetAttribute("Input"+Convert.ToString(4-i));
					if (attr!=null && ""!=attr)
					{
						input+=attr;
					}
					else
					{
						input+="0";
					}
					attr=draft.GetAttribute("Type"+Convert.ToString(4-i));
					if (attr!=null && ""!=attr)
					{
						type+=attr;
					}
					else
					{
						type+="0";
					}
					attr=draft.GetAttribute("Level"+Convert.ToString(4-i));
					if (attr!=null && ""!=attr)
					{
						level+=attr;
					}
					else
					{
						level+="0";
					}
				}
				// Attributes must be "0" or "1", since any other digit makes the base-2 parse
				// throw FormatException; "00000101" becomes 5, padded to "05".
				string ihex=Convert.ToString(Convert.ToInt32(input,2),16);
				while (ihex.Length<2)
					ihex="0"+ihex;
				string thex=Convert.ToString(Convert.ToInt32(type,2),16);
				while (thex.Length<2)
					thex="0"+thex;
				string lhex=Convert.ToString(Convert.ToInt32(level,2),16);
				while (lhex.Length<2)
					lhex="0"+lhex;
				// Frame "02" followed by the input, type and level bytes, e.g. "02050000"; the
				// address is not checked here and goes to the port as given.
				string dataFrame="02"+ihex+thex+lhex;
				string error=null;
				string readFrame=this.Lan.RadioExchange(address,dataFrame, repeater, m_timeoutFrame,ref error);
				// Success is judged only by error staying null; the reply content is ignored.
				if (error==null)
				{
					return true;
				}
				draft.SetAttribute("Error",error);
				return false;
			}
			// Template path: lists every expected attribute with value "0" so a caller can see the
			// required shape.
			if (draft==null)
				draft=draftdocument.CreateElement("Output");
			for(;i<4;i++)
			{
				draft.SetAttribute("Input"+Convert.ToString(i+1),"0");
				draft.SetAttribute("Type"+Convert.ToString(i+1),"0");
				draft.SetAttribute("Level"+Convert.ToString(i+1),"0");
				draft.SetAttribute("Error",ErrorEnum.XML_ParamUndefined+"draft element");
			}
			return false;
		}
		/// <summary>
		/// Sets the outputs of a wavelog type device
		/// </summary>
		/// <param name="address"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool SetOutput(string address, string repeater, ref string draftOuterXml, ref string error)
		{ 
			XmlElement draftElem=null;
			// An empty string yields an element with no attributes, so SetOutput returns the
			// template and its Error.
			if (this.GetDraftFromString("Output", draftOuterXml, ref draftElem) && this.SetOutput(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Resets the datalogs buffer of a wavelog type device
		/// </summary>
		/// <param name="address"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool SetDatalogInit(string address, string repeater, ref XmlElement draft)
		{
			// Sends command "04" with no payload; address and draft are not validated, so draft
			// must be non-null when an error has to be recorded.
			string error=null;
			this.Lan.RadioExchange(address,"04",repeater, this.m_timeoutFrame, ref error);
			// Success depends only on error staying null; the reply is discarded.
			if (error!=null)
			{
				draft.SetAttribute("Error",error);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Resets the datalogs buffer of a wavelog type devices
		/// </summary>
		/// <param name="address"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool SetDatalogInit(string address, string repeater, ref string draft, ref string error)
		{
			// Creates its own element because the string draft is not parsed; on success the
			// element's XML is returned through draft.
			XmlElement draftElem=this.draftdocument.CreateElement("DatalogInit");
			if (this.SetDatalogInit(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets the output pulse duration on a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetOutputPulseDuration(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "OutputPulseDuration"))
				return false;  
			return this.Lan.Set(address, repeater, "OutputPulseDuration", ref draft);
		}
		/// <summary>
		/// sets the output pulse duration on a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetOutputPulseDuration(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			// The empty-string element name starts with a lower-case "s"; this wrapper also
			// returns the resulting XML through draft.
			if (this.GetDraftFromString("setOutputPulseDuration", draft, ref draftElem) && this.SetOutputPulseDuration(address, repeater, ref draftElem))
			{
				error=null;
				draft=draftElem.OuterXml;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets the operating modes and alarm repetition modes on a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetOperationModes(string address, string repeater, ref XmlElement draft)
		{
			// By-value CheckParameters, so an empty address writes the Error attribute directly.
			if (!this.CheckParameters(address, ref draft, "OperationModes"))
				return false;  
			return this.Lan.Set(address, repeater, "OperationModes", ref draft);
		}
		/// <summary>
		/// sets the operating modes and alarm repetition modes on a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetOperationModes(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDraftFromString("SetOperationModes", draft, ref draftElem) && this.SetOperationModes(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets the status of a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetStatus(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(address, ref draft, "Status"))
				return false;  
			return this.Lan.Set(address, repeater, "Status", ref draft);
		}
		/// <summary>
		/// sets the status of a device
		/// </summary>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool SetStatus(string address, string repeater, ref string draft, ref string error)
		{
			XmlElement draftElem=null;
			if (this.GetDraftFromString("SetStatus", draft, ref draftElem) && this.SetStatus(address, repeater, ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// Validation for the ref-address callers: a null draft becomes a detached element named
		/// methodID, and an empty address is reported through the port's Error helper, whose result
		/// is returned.
		/// </summary>
		private bool CheckParameters(ref string address, ref XmlElement draft, string methodID)
			{
			if (draft==null)
			{
				draft=draftdocument.CreateElement(methodID);
			}
			else if (draft.NodeType!=XmlNodeType.Element)
			{
				return false;
			}
			if (address==null || address.Length==0)
			{
				return this.Lan.Error(ref draft, ErrorEnum.COM_InvalidAddress);
			}
			return true;
		}
	/// <summary>
	/// Identifies the module family from the start of an RFID string: a 15-character id starts with
	/// five decimal digits, a 12-character id with four hex digits, and any other length leaves 0
	/// and gives false.
	/// </summary>
	public static bool IsWaveLog(string RFID)
		{
			ushort myRFID=0;
			// Values above 65535 throw OverflowException; a non-digit prefix throws
			// FormatException.
			if (15==RFID.Length)
				myRFID=Convert.ToUInt16(RFID.Substring(0,5),10); //RFID is coded is decimal form (5 digits long)
			else if (12==RFID.Length)
				myRFID=Convert.ToUInt16(RFID.Substring(0,4),16); //RFID is coded in hexa (4 digits long)
			// Only the low byte is compared. Example: hex prefix "001E" or decimal prefix "00030"
			// both give a low byte of 0x1E, so both return true.
			if (0x1E==(myRFID & 0xFF))//lsb returns the module family
			{
				return true;
			}
			return false;
		}
			/// <summary>
			/// sets the battery life date info to Now
			/// </summary>
			/// <param name="address"></param>
			/// <param name="repeater"></param>
			/// <param name="draft"></param>
			/// <returns></returns>
		public bool ResetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
		{
			// Sends a fixed frame with no fields taken from draft; any non-null reply is success.
			if (!this.CheckParameters(ref address, ref draft, "ResetBatteryLifeDate"))
				return false;  
			string dataframe="11019006000000000000";
			string error=null;
			string readFrame=this.Lan.RadioExchange(address, dataframe, repeater, this.m_timeoutFrame, ref error);
			if (readFrame==null)
			{
				draft.SetAttribute("Error",error);
				return false;
			}
			return true;
		}
		/// <summary>
		/// sets the battery life date info to Now
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool ResetBatteryLifeDate(string address, string repeater,ref string error)
		{
			// The draft starts null, so CheckParameters creates it and the Error attribute is
			// always readable afterwards.
			XmlElement draftElem=null;
			if (this.ResetBatteryLifeDate(address, repeater,ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
		/// <summary>
		/// sets the default life date info to Now
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool ResetSensorDefaultDate(string address, string repeater, ref XmlElement draft)
		{
			if (!this.CheckParameters(ref address, ref draft, "ResetSensorDefaultDate"))
				return false;  
			// Same as ResetBatteryLifeDate, apart from its own fixed frame.
			string dataframe="11019106000000000000";
			string error=null;
			string readFrame=this.Lan.RadioExchange(address, dataframe, repeater, this.m_timeoutFrame, ref error);
			if (readFrame==null)
			{
				draft.SetAttribute("Error",error);
				return false;
			}
			return true;
		}
		/// <summary>
		/// sets the default life date info to Now
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool ResetSensorDefaultDate(string address, string repeater,ref string error)
		{
			// Same wrapper as ResetBatteryLifeDate's; only error is returned, no XML.
			XmlElement draftElem=null;
			if (this.ResetSensorDefaultDate(address, repeater,ref draftElem))
			{
				error=null;
				return true;
			}
			error=draftElem.GetAttribute("Error");
			return false;
		}
	}
}
