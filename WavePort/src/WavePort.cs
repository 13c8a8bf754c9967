/*
 * Drives a radio module over a serial port or a TCP endpoint. Requests are framed as STX, length,
 * command, data, CRC and ETX, and the module confirms each one with an ACK or NACK frame. On top
 * of that it offers module parameter reads and writes, frame exchanges with remote modules
 * (direct, through repeaters, polling, broadcast and fragmented), XML-driven Get and Set of remote
 * parameter groups, and SDP network requests. Each operation takes a process-wide mutex with
 * GetLink, sends with PutRequest, reads the reply with GetResponse, GetPacket or GetSDPResponse,
 * and calls ReleaseLink before returning. Open or Init must run first because they create comport,
 * and only Init records the hardware family in familleHard and writes the xlan defaults set by
 * InitXLan. Unrequested frames are read by WaitForAlarm and turned into Alarm, RadioEvent or
 * SDPEvents notifications; after SetUsingWindowsService(true) many calls are forwarded to CService
 * instead.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;	// DLL mgt
using System.Threading;					// mutex
using System.Text;						// Encodings
using System.Xml;						// Xml DOM
using System.IO;						// Streams
using System.Collections.Specialized;	// HybridDictionnary

namespace Renvetra
{
    /// Summary description for WavePort.
    [Guid("C02F4CD9-A172-48b3-9878-EAA177ED7FE7")]
	public partial class WavePort : System.ComponentModel.Component, IWavePort
	{
		#region Private fields

        /// <summary>
        /// Raised synchronously on the calling thread by OnAlarm, which SendAlarm calls with the
        /// event it has just built.
        /// </summary>
        public event alarmHandler Alarm;

		/// <summary>
		/// Static, so one mutex serialises port access for every WavePort instance in the process;
		/// GetLink waits on it and ReleaseLink releases it. A Mutex is owned by the thread that
		/// acquired it and may be acquired again by that thread, which nested calls rely on
		/// (RadioExchangePolling holds the link while ReadRadioParam takes it again); every WaitOne
		/// needs a matching ReleaseMutex on the same thread.
		/// </summary>
		static private Mutex comMutex = new Mutex();
		/// <summary>
		/// Count of GetLink calls not yet balanced by ReleaseLink, shared by all instances like the
		/// mutex.
		/// </summary>
		static private int m_nTokens = 0;

		/// <summary>
		/// Only the parameterless constructor creates this container, through InitializeComponent;
		/// Dispose skips it while it is null.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Transport for every frame: a Serial on PortName from the serial Open/Init, or an
		/// IP2Serial from the endpoint overloads. Each Open/Init closes and replaces the previous
		/// one, and many methods use it without a null check, so one of them must have run first.
		/// </summary>
		private ISerial comport = null;

		/// <summary>
		/// Remote endpoint built from the IP text and port given to the endpoint overloads of Open
		/// and Init.
		/// </summary>
		private System.Net.IPEndPoint WaveportEndPoint = null;
		/// <summary>
		/// XML configuration holding the get, set and byte definitions that Get, Set, GetAnalyse,
		/// AppendByteToSend and the bit helpers query through Serial.SelectSingleNode; it stays
		/// null after the parameterless constructor until Open, Init or SwitchConfiguration creates
		/// it.
		/// </summary>
		public System.Xml.XmlDocument doc = null;
		/// <summary>
		/// Port name used whenever Open or Init creates a Serial; SetCommPortNumber rewrites it as
		/// "COM" plus a number.
		/// </summary>
		private string PortName = null;				// COMx present in the ini

		/// <summary>
		/// Service proxy created and connected by SetUsingWindowsService(true); while
		/// usingWindowsService is set, many public methods hand their arguments to it and never
		/// touch the local port.
		/// </summary>
		private CService cService = null;
		private bool usingWindowsService = false;

		/*-------------------------------------------------------------*/
		/*      array of allocated variables                           */
		/*-------------------------------------------------------------*/
		private string familleHard = null;

		/// <summary>
		/// Reply timeout in milliseconds that Get and Set pass to RadioExchange, which multiplies
		/// it when repeaters are used.
		/// </summary>
		private int m_timeoutFrame = 6100;

		/// <summary>
		/// Cached module settings: InitXLan fills the defaults that Init writes to the module, and
		/// the getters and setters below refresh it after reads or update it around writes.
		/// </summary>
		private XLAN xlan;			// radio card operating mode

		/// <summary>
		/// Helper created with this instance; its WatchLink method is the body of readerThread, and
		/// WatchLink in this class calls its Fire methods chosen by device type.
		/// </summary>
		internal waiting reader = null;
		/// <summary>
		/// Started by Open or Init only while null; Close and WatchLink set reader.bAbort and drop
		/// this reference without waiting, so a later Open or Init starts a new thread.
		/// </summary>
		private Thread readerThread = null;
		
		#endregion

		#region public methods

        /// <summary>
        /// True only when a transport exists and reports itself open; before any Open or Init
        /// comport is null and the result is false.
        /// </summary>
        public bool IsOpen()
        {
            if (comport != null)
                return comport.IsOpen();

            return false;
        }

		#endregion

		#region wrapped methods

		/// <summary>
		/// Leaves doc null, so Get and Set return false until Open, Init or SwitchConfiguration
		/// provides a document; PortName stays null until SetCommPortNumber sets it.
		/// </summary>
		public WavePort()
		{
			// This call is required by the Component Designer.
			InitializeComponent();

			doc = null;
			InitXLan();

			PortName = null;
			reader = new waiting( this );
		}	

		/// <summary>
		/// Registers with the designer container and loads configXml at once, so the path must name
		/// a readable XML file; comName becomes the port name used by the serial Open and Init.
		/// </summary>
		public WavePort(System.ComponentModel.IContainer container, string configXml, string comName)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			/// 
			container.Add(this);

			InitXLan();

			// The new XML document
			doc = new System.Xml.XmlDocument();

			doc.Load( configXml );
			PortName = comName;
			reader = new waiting( this );
		}

		/// <summary>
		/// Always creates a document but loads it only for a non-empty path, so an empty configXml
		/// leaves an empty document until Open, Init or SwitchConfiguration loads one.
		/// </summary>
		public WavePort(string configXml, string comName)
		{
			doc = new System.Xml.XmlDocument();

			if( configXml!=null && 0<configXml.Length )
				doc.Load( configXml );

			InitXLan();

			PortName = comName;

			reader = new waiting( this );
		}

        /// <summary>
        /// true builds a new CService and connects it; false closes the existing one, so false
        /// expects an earlier true. The flag changes only after Connect or Close has returned.
        /// </summary>
        public void SetUsingWindowsService(bool TrueFalse)
        {
            if (TrueFalse)
            {
                cService = new CService(this);
                cService.Connect();
            }
            else
                cService.Close();

            usingWindowsService = TrueFalse;
        }


		/// <summary>
		/// Reads the first UART configuration: request 102 with no data, then reply 103 awaited for
		/// 800 ms. The link is held for the whole exchange and released on both paths; Value stays
		/// null on failure.
		/// </summary>
		public bool GetPhysicalConfiguration0(out string Value)
		{
			Value = null;
			GetLink();

			// Get the Uart 1 configuration of the wavePort
			byte[] array = new byte[256];
			uint len = comport.stringToBin("", ref array, 0);

			// Trame #1: Configuration #1 (102) => Configuration #1 (103)
			if ( PutRequest( 102, ref array, len) == true )
			{
				// Wait for a positive response
				bool status = GetResponse( 103,ref array, ref len, 800);
				if ( status == true )
				{
					string strValue = Serial.binToString(array, len, 0);
					// Substring(2) drops the first reply byte (two hex characters), which
					// WaitForResponse has already required to be 0.
					Value = strValue.Substring(2);
					ReleaseLink();
					return true;
				}
			}

			ReleaseLink();
			return false;

		}

		/// <summary>
		/// Same exchange as GetPhysicalConfiguration0 for the second configuration, using request
		/// 110 and reply 111.
		/// </summary>
		public bool GetPhysicalConfiguration1(out string Value)
		{
			Value = null;
			GetLink();

			// Get the Uart 2 configuration of the wavePort
			byte[] array = new byte[256];
			uint len = comport.stringToBin("", ref array, 0);

			// Trame #1: Configuration #2 (110) => Configuration #2 (111)
			if ( PutRequest( 110, ref array, len) == true )
			{
				// Wait for a positive response
				bool status = GetResponse( 111, ref array, ref len, 800);
				if ( status == true )
				{
					string strValue = Serial.binToString(array, len, 0);
					Value = strValue.Substring(2);
					ReleaseLink();
					return true;
				}
			}

			ReleaseLink();
			return false;
		}

		/// <summary>
		/// Sends the bytes stringToBin makes from Value as request 100 and waits 800 ms for reply
		/// 101; true means the reply arrived with a zero first byte.
		/// </summary>
		public bool SetPhysicalConfiguration0(string Value)
		{
			GetLink();

			// Set the Uart 1 configuration of the wavePort
			byte[] array = new byte[256];
			uint len = comport.stringToBin(Value, ref array, 0);

			// Trame #1: Configuration #1 (100) => Configuration #1 (101)
			if ( PutRequest( 100, ref array, len) == true )
			{
				// Wait for a positive response
				bool status = GetResponse( 101,ref array, ref len, 800);
				if ( status == true )
				{
					Value = Serial.binToString(array, len, 0);
					ReleaseLink();
					return true;
				}
			}

			ReleaseLink();
			return false;
		}

		/// <summary>
		/// Counterpart of SetPhysicalConfiguration0 for the second configuration, with request 108
		/// and reply 109.
		/// </summary>
		public bool SetPhysicalConfiguration1(string Value)
		{
			GetLink();

			// Set the Uart 2 configuration of the wavePort
			byte[] array = new byte[256];
			uint len = comport.stringToBin(Value, ref array, 0);

			// Trame #1: Configuration #2 (108) => Configuration #2 (109)
			if ( PutRequest( 108, ref array, len) == true )
			{
				// Wait for a positive response
				bool status = GetResponse( 109,ref array, ref len, 800);
				if ( status == true )
				{
					Value = Serial.binToString(array, len, 0);
					ReleaseLink();
					return true;
				}
			}

			ReleaseLink();
			return false;
		}

		/// <summary>
		/// Parameter 21 is written as one byte, "01" to enable and "00" to disable; WriteRadioParam
		/// refuses any other data length for this parameter.
		/// </summary>
		public bool SetSecondaryPhysicalConfigurationEnabled(bool Value )
		{
			string data = Value ? "01" : "00";
			return WriteRadioParam( 21,ref data );
		}
		/// <summary>
		/// Reads parameter 21; only the exact text "01" counts as enabled, and Value stays false
		/// when the read fails.
		/// </summary>
		public bool GetSecondaryPhysicalConfigurationEnabled(out bool Value )
		{
			Value = false;
			string data = null;

			if ( ReadRadioParam( 21,ref data) == false )
				return false;

			Value = ("01" == data) ? true : false;
			return true;
		}


        /// <summary>
        /// Opens an IP2Serial to IP:Port without writing any module parameter, unlike Init. Any
        /// open transport is closed first, the document is created if missing and reloaded only for
        /// a non-empty path, and on success the reader thread is started if none is running.
        /// </summary>
        public bool Open(string configXml, string IP, int Port)
        {
            if (comport != null)
            {
                if (comport.IsOpen())
                    comport.Close();
            }

            // The new XML document
            if (doc == null)
                doc = new System.Xml.XmlDocument();

            if (configXml != null && 0 < configXml.Length)
                doc.Load(configXml);

            // IPAddress.Parse throws FormatException for malformed text; by then the previous
            // transport is already closed.
            WaveportEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(IP), Port);

            comport = new IP2Serial();

            bool status = ((IP2Serial)comport).Open(WaveportEndPoint);
            if (status)
            {
                // The field is tested, not the thread's state, so a thread left from an earlier
                // Open prevents a second one; Close clears the field so a later Open can start a
                // new thread.
                if (readerThread == null)
                {
                    if (reader == null)
                        reader = new waiting(this);

                    reader.bAbort = false;
                    readerThread = new Thread(new ThreadStart(reader.WatchLink));
                    readerThread.Start();
                }
            }

            return status;
        }

		/// <summary>
		/// Serial counterpart of the endpoint Open. In service mode the settings go to CService;
		/// otherwise any open transport is closed, a Serial on PortName is opened with the given
		/// line settings, and the reader thread is started on success.
		/// </summary>
		public bool Open(int dwBaud,short dataBits,short parity,short stopbit,int dcbMask)
		{
            if (usingWindowsService)
                return cService.Open(dwBaud, dataBits, stopbit, parity, dcbMask);

			if( comport!=null )
			{
				if ( comport.IsOpen() )
					comport.Close();
			}

			comport = new Serial(PortName);
			bool status = ((Serial)comport).Open( dwBaud,dataBits,parity,stopbit,dcbMask );
			if ( status )
			{
				if( readerThread==null )
				{
					if( reader==null )
						reader = new waiting( this );

					reader.bAbort = false;
					readerThread = new Thread(new ThreadStart( reader.WatchLink ));
					readerThread.Start();
				}
			}
			return status;
		}

        /// <summary>
        /// Opens the endpoint transport and configures the module in a fixed order: read the
        /// address (parameter 5), check the hardware family, then write parameters 0, 1, 2, 4, 9,
        /// 10, 12, 14 and 16 from xlan with an 80 ms pause before each write. Any failure closes
        /// the port and returns false, and only full success starts the reader thread. familleHard
        /// is set only by the two Init overloads, and later handling of parameters 0 and 2 depends
        /// on it.
        /// </summary>
        public bool Init(string configXml, string IP, int Port)
        {
            string cmdval = null;

            if (comport != null)
            {
                if (comport.IsOpen())
                    comport.Close();
            }

            if (doc == null)
                doc = new System.Xml.XmlDocument();

            if (configXml != null && 0 < configXml.Length)
                doc.Load(configXml);


            comport = new IP2Serial();

            WaveportEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(IP), Port);
            const int waitResponse = 80;					// Wait for response after a radio command

            if (comport.IsOpen() == false)
            {
                bool status = ((IP2Serial)comport).Open(WaveportEndPoint);
                if (!status)
                    return false;
            }
            //Connection check

            if (ReadRadioParam(5, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }

            // A successful read of parameter 5 both proves the link works and gives the hex
            // address whose characters 2-3 select the hardware family.
            xlan.address = cmdval;

            //detection WavePort
            string addressHard = cmdval.Substring(2, 2).ToUpper();

            // familleHard keeps the two uppercase hex characters at positions 2-3; a module code
            // not listed by IsWavePort closes the port and fails Init.
            if (IsWavePort(cmdval))
                familleHard = addressHard;
            else
            {
                comport.Close();
                return false;
            }
            // The three Famille codes select WakeUpInterval, and all other modules use
            // WakeUpIntervalWave. The value is written as unpadded hex, so the default 10 becomes
            // "a".
            if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232))
                cmdval = System.Convert.ToString(xlan.WakeUpInterval, 16);
            else
                cmdval = System.Convert.ToString(xlan.WakeUpIntervalWave, 16);

            // Each write is preceded by waitResponse (80 ms), which spaces it from the previous
            // exchange with the module.
            Thread.Sleep(waitResponse);

            // When the first write fails on a one-character value, it is retried once with a
            // leading zero ("a" becomes "0a"); a second failure closes the port.
            if (WriteRadioParam(0, ref cmdval) == false)
            {
                if (1 == cmdval.Length)
                {
                    cmdval = "0" + cmdval;

                    if (WriteRadioParam(0, ref cmdval) == false)
                    {
                        comport.Close();
                        return false;
                    }
                }
            }

            //program wake-up signal lenght parameters			
            cmdval = System.Convert.ToString(xlan.LongWakeUp, 16);

            Thread.Sleep(waitResponse);

            // Parameter 1 carries the long wake-up flag from xlan.LongWakeUp, 0 by default.
            if (WriteRadioParam(1, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }

            // The size of parameter 2 depends on the family. The three Famille codes send
            // LongWakeUpLength as one byte. Other modules send LongWakeUpLengthWave padded to four
            // hex digits, which WriteRadioParam requires to be exactly two bytes and then swaps.
            // With the default 1100 the text is "044c".
            if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232))
                cmdval = System.Convert.ToString(xlan.LongWakeUpLength, 16);
            else
            {
                cmdval = System.Convert.ToString(xlan.LongWakeUpLengthWave, 16);
                while (cmdval.Length < 4)
                    cmdval = "0" + cmdval;
            }
            Thread.Sleep(waitResponse);

            if (WriteRadioParam(2, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }



            //program acknowledge signal parameters
            if (xlan.RadioAck)
                cmdval = "1";
            else
                cmdval = "0";

            // RadioAck becomes the one-character flag "1" or "0" for parameter 4.
            Thread.Sleep(waitResponse);

            // Trame #1: Radio acknowledge (0x04)
            if (WriteRadioParam(4, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }



            // The group number and the polling pause are written as unpadded hex; the default
            // pause of 10 becomes "a".
            cmdval = System.Convert.ToString(xlan.RadioGroupNumber, 16);

            Thread.Sleep(waitResponse);

            if (WriteRadioParam(9, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }

            cmdval = System.Convert.ToString(xlan.PollingPauseTime, 16);

            Thread.Sleep(waitResponse);

            if (WriteRadioParam(10, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }


            if (!(familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232)))
                cmdval = System.Convert.ToString(xlan.RFTimeOut, 16);

            Thread.Sleep(waitResponse);

            if (WriteRadioParam(12, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }


            cmdval = System.Convert.ToString(xlan.ReceptErrorStatus, 16);

            Thread.Sleep(waitResponse);

            if (WriteRadioParam(14, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }


            if (xlan.SwitchModeStatus)
                cmdval = "1";
            else
                cmdval = "0";

            Thread.Sleep(waitResponse);

            if (WriteRadioParam(16, ref cmdval) == false)
            {
                comport.Close();
                return false;
            }

            // The reader thread starts only after every parameter write has succeeded.
            if (readerThread == null)
            {
                if (reader == null)
                    reader = new waiting(this);

                reader.bAbort = false;
                readerThread = new Thread(new ThreadStart(reader.WatchLink));
                readerThread.Start();
            }

            return true;
        }

		/// <summary>
		/// Serial counterpart of the endpoint Init. In service mode CService handles it. Otherwise
		/// a Serial on PortName is opened with the line settings, followed by the same address
		/// check and parameter writes in the same order, and any failure closes the port.
		/// </summary>
		public bool Init(int dwBaud,short dataBits,short parity,short stopbit,int dcbMask)
		{
            if (usingWindowsService)
                return cService.Init(dwBaud, dataBits, parity, stopbit, dcbMask);

			string cmdval = null;

			if (comport != null)
			{
				if (comport.IsOpen())
					comport.Close();
			}

			// PortName is whatever a constructor or SetCommPortNumber last set.
			comport = new Serial(PortName);

			const int waitResponse = 80;					// Wait for response after a radio command

			if (comport.IsOpen()==false)
			{
                bool status = ((Serial)comport).Open(dwBaud, dataBits, parity, stopbit, dcbMask);
                if (!status)
                    return false;
			}
			//Connection check
			if( ReadRadioParam(5,ref cmdval)==false)
			{
				comport.Close();
				return false;
			}
			
            xlan.address = cmdval;

			//detection WavePort
			string addressHard = cmdval.Substring(2,2).ToUpper();

			if (IsWavePort(cmdval))
				familleHard = addressHard;
			else
			{
				comport.Close();
				return false;
			}
			if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232)) 
					cmdval = System.Convert.ToString(xlan.WakeUpInterval, 16);	
			else
					cmdval = System.Convert.ToString(xlan.WakeUpIntervalWave, 16);	

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(0,ref cmdval) == false )
			{
				if (1 == cmdval.Length)
				{
					cmdval = "0" + cmdval;

					if (WriteRadioParam(0,ref cmdval) == false )
					{
						comport.Close();
						return false;
					}
				}
			}

			//program wake-up signal lenght parameters			
			cmdval = System.Convert.ToString(xlan.LongWakeUp,16);

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(1,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}
		
			if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232)) 
				cmdval=System.Convert.ToString(xlan.LongWakeUpLength,16);
			else
			{
				cmdval = System.Convert.ToString(xlan.LongWakeUpLengthWave,16);
				while( cmdval.Length <4 )
					cmdval = "0" + cmdval;
			}
			Thread.Sleep(waitResponse);

			if (WriteRadioParam(2,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}



			//program acknowledge signal parameters
			if(xlan.RadioAck)
				cmdval="1";
			else
				cmdval="0";

			Thread.Sleep(waitResponse);

			// Trame #1: Radio acknowledge (0x04)
			if (WriteRadioParam(4,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}



			cmdval=System.Convert.ToString(xlan.RadioGroupNumber,16);

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(9,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}

			cmdval=System.Convert.ToString(xlan.PollingPauseTime,16);

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(10,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}


			if (!(familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232))) 
				cmdval = System.Convert.ToString(xlan.RFTimeOut,16);

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(12,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}


			cmdval = System.Convert.ToString(xlan.ReceptErrorStatus,16);

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(14,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}


			if(xlan.SwitchModeStatus)
				cmdval = "1";
			else
				cmdval = "0";

			Thread.Sleep(waitResponse);

			if (WriteRadioParam(16,ref cmdval) == false )
			{
				comport.Close();
				return false;
			}

			if (readerThread == null)
			{
				if (reader == null)
					reader = new waiting(this);

				reader.bAbort = false;
				readerThread = new Thread(new ThreadStart(reader.WatchLink));
				readerThread.Start();
			}

			return true;
		}

		/// <summary>
		/// Reads a remote parameter group described in doc. It finds the get definition for id,
		/// builds or takes its request, exchanges it with RadioExchange using address and repeater,
		/// and decodes the reply into attributes of draft through GetAnalyse. Failure leaves an
		/// Error attribute and returns false; on success the working Send, Receive and Address
		/// attributes are removed so that only decoded values remain.
		/// </summary>
		public bool Get(string address, string repeater, string id, ref XmlElement draft)
		{
			if (doc == null)
				return false;

			// Getting the command value with lower cast for more simplicity
			string strLowerCaseGetCommand = id.ToLower();
			// A leading "get" in any case is stripped and "Get" is put back, so "getClock" and
			// "Clock" both look up id 'GetClock'; the rest of the name keeps its case.
			int iIndex = strLowerCaseGetCommand.IndexOf("get");
			string strGetCommand;
			if (iIndex == 0)
				strGetCommand = id.Substring(3);
			else
				strGetCommand = id;


			if (draft == null)
				return false;

			// Twelve characters is the shortest address accepted; RadioExchange converts longer
			// forms later. The check runs after draft is known to be non-null because the error is
			// written into draft.
			if (address == null || address.Length < 12)
			{
				draft.SetAttribute("Error",ErrorEnum.COM_InvalidAddress);
				return false;
			}

			// Address is stored on draft because GetSizeAttribute and GetAnalyse read it back to
			// pick sizes and byte order per module type; stale Error, Send and Receive attributes
			// from an earlier call are cleared.
			draft.SetAttribute("Address", address);
			draft.RemoveAttribute("Error");
			draft.RemoveAttribute("Send");
			draft.RemoveAttribute("Receive");

			XmlElement configXML;  
			
			try
			{
				// Looking for the node corresponding to the "get"
				configXML = (XmlElement)Serial.SelectSingleNode(doc, "//get[@id='Get" + strGetCommand + "']");

				if (configXML == null)
				{
					draft.SetAttribute("Error", ErrorEnum.XML_GetUndefined + id);
					return false;
				}
					

				// A non-empty cmd attribute is sent as it stands; otherwise the request is derived
				// from the receive element.
				string strXMLCmd = configXML.GetAttribute("cmd");
				if (strXMLCmd == null || strXMLCmd.Length == 0)
				{
					XmlElement receiveItem = (XmlElement)Serial.SelectSingleNode(configXML, "receive");
					if (receiveItem != null)
					{
						string strPrefix = receiveItem.GetAttribute("prefix");
						// The request code is the reply prefix minus 0x80, written as two hex
						// digits: prefix "81" gives 0x01 and then "01".
						int iPrefix = Convert.ToInt16(strPrefix, 16) - 0x80;
						strPrefix = Convert.ToString(iPrefix, 16);
						if (strPrefix.Length < 2)
							strPrefix = "0" + strPrefix;

						// Browsing the childs of receive
						IEnumerator ienum = receiveItem.ChildNodes.GetEnumerator();
						// Only element children count; each appends its offset and size through
						// AppendByteToSend with bSend false, so no value is added.
						int iParam = 0;
						string strParam = null;
						while (ienum.MoveNext())
						{
							XmlNode currentChild = (XmlNode)ienum.Current;
							if (currentChild != null && currentChild.NodeType == XmlNodeType.Element)
							{
								XmlElement paramChild = (XmlElement)currentChild;

								// Processing each child
								string strOffset = paramChild.GetAttribute("offset");
								if (!AppendByteToSend(strOffset, ref draft, ref strParam, false))
									return false;
								iParam++;
							}
						}

						// we got the prefix and the number of parameters
						string strCountParam = Convert.ToString(iParam, 16);
						// The count is two hex digits. With prefix 81 and parameters 05 (size 1)
						// and 06 (size 2), the request becomes "01" + "02" + "0501" + "0602".
						if (strCountParam.Length < 2)
							strCountParam = "0" + strCountParam; 

						strXMLCmd = strPrefix + strCountParam + strParam;
					}
				}

				// Send stays on draft on the failure paths, showing which frame was attempted.
				draft.SetAttribute("Send", strXMLCmd);

				// A request shorter than one byte of hex cannot carry a command code.
				if (strXMLCmd.Length < 2)
				{
					draft.SetAttribute("Error", ErrorEnum.XML_GetInvalid + id);
					return false;
				}

				string strError = null;
				
				// Returns the reply payload after the 6-byte responder address as hex text, or
				// null with strError set.
				string response = RadioExchange(address, strXMLCmd, repeater, m_timeoutFrame, ref strError);
				if (response == null)
				{
					draft.SetAttribute("Error", strError);
					return false;
				}

				draft.SetAttribute("Receive", response);

				// building the draft element with the received data
				// each one completes the parameter xml element if existing
				bool bReturn = GetAnalyse(configXML, ref draft);

				// GetAnalyse already removes these attributes when it succeeds; removing them here
				// also covers its early true for a definition without children.
				if (bReturn)
				{
					// Remove the cmd, adress, and reply as it is not useful to the upper level
					draft.RemoveAttribute("Send");
					draft.RemoveAttribute("Receive");
					draft.RemoveAttribute("Address");
				}

				return bReturn;

			}
			catch (Exception excpt)
			{
				// Any exception, such as malformed hex in the configuration or a reply too short
				// for a Substring, becomes the Error text with message, source and stack trace.
				draft.SetAttribute("Error", excpt.Message + "| " + excpt.Source + "| " + excpt.StackTrace);
			}

			return false;
		}


		/// <summary>
		/// Writes a remote parameter group described in doc. It builds a frame from the set
		/// definition's receive children and the values in draft, sends it with RadioExchange, and
		/// checks that the reply acknowledges every parameter in order. A value missing from draft,
		/// an odd frame length or a negative acknowledgement fails with an Error attribute. Unlike
		/// Get, the request is always built from receive and no cmd attribute is read.
		/// </summary>
		public bool Set(string address, string repeater, string id, ref XmlElement draft)
		{
			// Getting the command value with lower cast for more simplicity
			if (doc == null)
				return false;
			
			string strLowerCaseSetCommand = id.ToLower();
			int iIndex = strLowerCaseSetCommand.IndexOf("set");
			string strSetCommand;
			if (iIndex == 0)
				strSetCommand = id.Substring(3);
			else
				strSetCommand = id;

			if (draft == null)
				return false;

			if (address == null || address.Length < 12)
			{
				draft.SetAttribute("Error",ErrorEnum.COM_InvalidAddress);
				return false;
			}

			draft.SetAttribute("Address", address);
			draft.RemoveAttribute("Error");
			draft.RemoveAttribute("Send");
			draft.RemoveAttribute("Receive");

			string frameToBeSent = null;

			XmlElement configXML; 
			// The lookup expects id 'Set' plus the stripped name, the same convention as Get.
			configXML = (XmlElement)Serial.SelectSingleNode(doc, "//set[@id='Set" + strSetCommand + "']");
			XmlElement configElement = (XmlElement)Serial.SelectSingleNode(configXML, "receive");
			// A set definition without receive children has nothing to send and is reported as
			// undefined.
			if (configElement == null || configElement.HasChildNodes == false)
			{
				draft.SetAttribute("Error", ErrorEnum.XML_SetUndefined + strSetCommand );
				return false;
			}

			// Take the prefix from the requette, and transform it in response command value
			try
			{
				string prefix = configElement.GetAttribute("prefix");
				// As in Get, the request code is receive's prefix minus 0x80.
				int iPrefix = Convert.ToInt16(prefix, 16) - 0x80;
				prefix = Convert.ToString(iPrefix, 16);
				if (prefix.Length < 2)
					prefix = "0" + prefix;

				// get the number of children, and build the frame to be send
				int iNbreParam = configElement.ChildNodes.Count;
				// ChildNodes.Count counts every node, not only elements, and each child is cast to
				// XmlElement below, so receive is expected to hold elements only.
				string strNumberOfParam = Convert.ToString(iNbreParam, 16);
				if (strNumberOfParam.Length < 2)
					strNumberOfParam = "0" + strNumberOfParam;

				// The frame so far holds the request code and the count; each parameter then adds
				// its offset, size and encoded value.
				frameToBeSent = prefix + strNumberOfParam;
				bool bStopProcess = false;

				foreach(XmlNode currentChild in configElement.ChildNodes)
				{
					XmlElement paramChild = (XmlElement)currentChild;

					// Processing each child
					string strOffset = paramChild.GetAttribute("offset");
					// Processing continues after a failed parameter, so defaults are filled into
					// draft for every missing value before the single failure is reported.
					if (!AppendByteToSend(strOffset, ref draft, ref frameToBeSent,true))
						bStopProcess = true;

				}

				if (bStopProcess)
				{
					draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "draft element");
					return false;
				}

				// Each byte takes two hex characters, so an odd length means a value was encoded
				// to a wrong width.
				if (frameToBeSent.Length %2 !=0 )
				{
					draft.SetAttribute("Error", ErrorEnum.XML_ParamLengthInvalid + strSetCommand );
					return false;
				}

				// We've got the radio frame, let's send it
				string error = null;
				string response = RadioExchange(address, frameToBeSent, repeater, m_timeoutFrame, ref error);
				if (response == null || response.Length == 0)
				{
					draft.SetAttribute("Error", error);
					return false;
				}

				// checking answer
				int iPos = 4;
				// The reply is checked as prefix and count (4 hex characters), then one
				// 4-character entry per parameter: its offset and a 00 status. Parameters 05 and
				// 06 acknowledged give "0500" then "0600". A short reply or any other entry names
				// the failing parameter and its 1-based position.
				int iParamNbre = 0;
				
				foreach(XmlNode currentChild in configElement.ChildNodes)
				{
					XmlElement paramChild = (XmlElement)currentChild;

					// Processing each child
					string strOffset = paramChild.GetAttribute("offset");

					// The byte definition is fetched again only to name the parameter in errors
					// and to validate its size attribute; a negative size ends Set with the error
					// GetSizeAttribute wrote.
					XmlElement paramXML = (XmlElement)Serial.SelectSingleNode(doc, "//byte[@offset='" + strOffset + "']");
					string strId = paramXML.GetAttribute("id");
					int iSize = GetSizeAttribute(paramXML, ref draft); 

					if (iSize< 0)
						return false;

					iParamNbre ++;
					if (response.Length < iPos + 4)
					{
						draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + strId + "#" + iParamNbre);
						return false;
					}

					string bytePosition = response.Substring(iPos,2);
					if(!bytePosition.ToLower().Equals(strOffset.ToLower()) || "00" != response.Substring(iPos+2,2))
					{
						draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + strId + "#" + iParamNbre);
						return false;
					}

					iPos=iPos+4;
				}

				// On success only Address is removed; Set never adds Send or Receive, and the
				// values on draft stay as the caller supplied them.
				draft.RemoveAttribute("Address");
				return true;
			}
			catch (Exception excpt)
			{
				draft.SetAttribute("Error", excpt.Message + "| " + excpt.Source + "| " + excpt.StackTrace);
			}
			return false;
		}


		/// <summary>
		/// Switches doc to another configuration file. A configXml containing a slash or backslash
		/// is treated as a full path and loaded if it exists; a bare name is loaded from the
		/// directory of the current document. Asking for the file already loaded returns true
		/// without reloading, and the name comparison ignores case.
		/// </summary>
		public bool SwitchConfiguration(string configXml)
		{
			// The new XML document
			if (doc==null)
				doc = new System.Xml.XmlDocument();

			// Get the current XML configuration file path
			string strCurrentConfigPath = doc.BaseURI;

			// doc.BaseURI is a URI, so it is turned into a local path.
			if (strCurrentConfigPath.Length > 0)
				strCurrentConfigPath = new Uri(strCurrentConfigPath).LocalPath;
			int iBeginName;

			// Extract the directory path, which doesn't necesseraly end with \ or /
			int iBackSlashLastIndex = strCurrentConfigPath.LastIndexOf('\\');
			// The last separator of either kind ends the directory; with none, both indexes are
			// -1, the directory is empty and the whole path is the file name.
			int iSlashLastIndex = strCurrentConfigPath.LastIndexOf('/');
			if (iBackSlashLastIndex>iSlashLastIndex)
				iSlashLastIndex = iBackSlashLastIndex;

			string strDirectoryPath = strCurrentConfigPath.Substring(0,iSlashLastIndex+1);
			string strCurrentConfigFileName = strCurrentConfigPath.Substring(iSlashLastIndex+1);

			// Find if configXml is a path or a name
			iBeginName = configXml.IndexOf("\\");
			if (iBeginName<0)
				iBeginName = configXml.IndexOf("/");

			// we shall open a new file path
			if (iBeginName>=0)
			{
				// Already opened
				if (configXml.ToLower().Equals(strCurrentConfigPath.ToLower()))
					return true;
					
				// we should extract the filename without the directory for the filetag
				if (! System.IO.File.Exists(configXml))
					return false;

				// doc.Load throws on a file that is not well-formed XML, and the exception is not
				// caught here.
				doc.Load(configXml);
				return doc.DocumentElement!=null;;
			}

			// Already opened
			if ( configXml.ToLower().Equals(strCurrentConfigFileName.ToLower()) )
				return true;

			// we should create a path beginning with the old directory path
			if ( System.IO.File.Exists(strDirectoryPath + configXml))
				doc.Load(strDirectoryPath + configXml);
			
			// When the named file does not exist, nothing is loaded and the result only reflects
			// whether a document was already in place.
			return doc.DocumentElement!=null;
		}

		/// <summary>
		/// Sends one data frame to a remote module and returns the hex payload of its reply. A
		/// repeater list, when present, is written first as parameter 7. Under the link, the 6-byte
		/// address plus the frame goes out as REQ.SEND_FRAME, the module's local acknowledgement is
		/// checked, and the radio reply is awaited with a timeout that grows with the number of
		/// repeaters. A reply from another address is rejected. Every failure returns null with
		/// error set, and error is null on success.
		/// </summary>
		public string RadioExchange(string address, string frame, string repeater, int timeout, ref string error)
		{
            if (usingWindowsService)
                return cService.RadioExchange(address, frame, repeater, timeout, ref error);

			// Repeater lists of 17 or more characters may hold 15-digit decimal addresses;
			// ConvertRepeatersToHexa turns those into hex and leaves other lists unchanged.
			if ( repeater!=null && repeater.Length >= 17 )
				repeater = ConvertRepeatersToHexa( repeater );
			
			if (address == null || address.Length < 12)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return null;
			}

			// A 15-character address is converted to 12 hex characters; other lengths of 12 or
			// more pass through and must still yield 6 bytes below.
			if (address.Length == 15)
				address = ConvertAddressToHexa(address);

			if (frame == null || frame.Length == 0)
			{
				error = ErrorEnum.COM_InvalidParamLength + "response";
				return null;
			}

			byte[] answer = new byte[256];
			byte[] buffer = new byte[6];
			uint repeaterLen = 0;
			uint len = 0;

			if ( repeater !=null && repeater.Length > 0)
			{
				// repeaterLen is the byte length of the list (one count byte plus 6 per repeater)
				// and only feeds the timeout below.
				repeaterLen = comport.stringToBin(repeater, ref answer, 0);

				// We always expect a result when providing a valid repeater list
				// Switch in Case B
				answer.Initialize();

                Thread.Sleep(100);	// Wait for a few millisecond, no response expected

				// Parameter 7 is written before GetLink; WriteRadioParam takes and releases the
				// link itself.
				if( WriteRadioParam( 7,ref repeater ) == false)
				{
					error = ErrorEnum.COM_RS232Error;
					return null;
				}
			}

			GetLink();

			// buffer keeps the 6 address bytes for the sender check on the reply, and a copy of
			// them starts the outgoing frame.
			len = comport.stringToBin( address, ref buffer, 0);
			if (len != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}
			Array.Copy( buffer, 0, answer, 0, 6);

			// The frame bytes follow the address from offset 6, and len becomes the total.
			len += comport.stringToBin( frame, ref answer, 6);

			System.Threading.Thread.Sleep(20);
			if ( PutRequest( REQ.SEND_FRAME, ref answer, len)==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

            // The local acknowledgement is read only on a serial transport or an IP transport with
            // acknowledgements enabled; an IP link without them goes straight to waiting for the
            // radio reply.
            if ((comport is Serial) || (((IP2Serial)comport).AcksEnabled))
            {
                if (GetResponse(RES.SEND_FRAME, ref answer, ref len, 800) == false)
                {
                    error = ErrorEnum.COM_RS232Error;
                    ReleaseLink();
                    return null;
                }

                // The module answers with a single byte; 0 means the frame was accepted for
                // transmission.
                if ((len != 1) || (answer[0] != 0))
                {
                    error = ErrorEnum.COM_RadioError;
                    ReleaseLink();
                    return null;
                }
            }

			// Time out calculation
			long lTimeOutLocal = timeout;
			// Each repeater adds one more timeout. With two repeaters repeaterLen is 13 and
			// (13-1)/6 = 2, so 6100 ms becomes 6100 + 2*6100 = 18300 ms.
			if (repeaterLen > 0)
				lTimeOutLocal += ( (repeaterLen-1)/6 )*timeout;

			// REQ.RECEIVED_FRAME makes GetResponse use WaitForFrame with this timeout rather than
			// the fixed 800 ms.
			if( GetResponse( REQ.RECEIVED_FRAME, ref answer, ref len, lTimeOutLocal)==false )
			{
				error = ErrorEnum.COM_RadioError;
				ReleaseLink();
				return null;
			}
			
			/*-------------------------------------------------------------------*/
			/*  frame must contain at least the radio address & teh command		*/
			/*-------------------------------------------------------------------*/
			if( len<7 )
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}

			/*-------------------------------------------------------------------*/
			/*  the emitor address is included in the response 					*/
			/*-------------------------------------------------------------------*/
			byte[] receiveBuffer = new byte [6];
			Array.Copy( answer,0,receiveBuffer,0,6);		//retrieving the emitor address

			// The reply starts with the sender's address, so a frame from any other module is
			// rejected rather than returned.
			for (int i=0; i<6; i++)
			{
				if (receiveBuffer[i] != buffer[i])
				{
					error = ErrorEnum.COM_InvalidAddress;
					ReleaseLink();
					return null;
				}
			}

			ReleaseLink();
			error = null;
			// Returns the bytes after the 6-byte address, so the reply's command code comes first.
			return Serial.binToString(answer, len-6, 6);
		}

	/// <summary>
	/// Same exchange as RadioExchange for service frames: REQ.SEND_SERVICE is sent, and both
	/// replies are read with GetResponseService, which also skips intermediate service frames. In
	/// service mode it is refused with a fixed error text instead of being forwarded.
	/// </summary>
	public string RadioService(string address, string frame, string repeater, int timeout, ref string error)
		{
            if (usingWindowsService)
            {
                error = "RadioService is a local function";
                return null;
            }

			if ( repeater!=null && repeater.Length >= 17 )
				repeater = ConvertRepeatersToHexa( repeater );
			
			if (address == null || address.Length < 12)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return null;
			}

			if (address.Length == 15)
				address = ConvertAddressToHexa(address);

			if (frame == null || frame.Length == 0)
			{
				error = ErrorEnum.COM_InvalidParamLength + "response";
				return null;
			}

			byte[] answer = new byte[256];
			byte[] buffer = new byte[6];
			uint repeaterLen = 0;
			uint len = 0;

			if ( repeater !=null && repeater.Length > 0)
			{
				repeaterLen = comport.stringToBin(repeater, ref answer, 0);

				// We always expect a result when providing a valid repeater list
				// Switch in Case B
				answer.Initialize();

                Thread.Sleep(100);	// Wait for a few millisecond, no response expected

				if( WriteRadioParam( 7,ref repeater ) == false)
				{
					error = ErrorEnum.COM_RS232Error;
					return null;
				}
			}

			GetLink();

			len = comport.stringToBin( address, ref buffer, 0);
			if (len != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}
			Array.Copy( buffer, 0, answer, 0, 6);

			len += comport.stringToBin( frame, ref answer, 6);

			System.Threading.Thread.Sleep(20);
			if ( PutRequest( REQ.SEND_SERVICE, ref answer, len)==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

            if ((comport is Serial) || (((IP2Serial)comport).AcksEnabled))
            {
                // Unlike GetResponse, GetResponseService always sends an ACK, even on an IP link
                // without acknowledgements.
                if (GetResponseService(RES.SEND_SERVICE, ref answer, ref len, 800) == false)
                {
                    error = ErrorEnum.COM_RS232Error;
                    ReleaseLink();
                    return null;
                }

                if ((len != 1) || (answer[0] != 0))
                {
                    error = ErrorEnum.COM_RadioError;
                    ReleaseLink();
                    return null;
                }
            }

			// Time out calculation
			long lTimeOutLocal = timeout;
			if (repeaterLen > 0)
				lTimeOutLocal += ( (repeaterLen-1)/6 )*timeout;

			if( GetResponseService( REQ.RECEIVED_FRAME, ref answer, ref len, lTimeOutLocal)==false )
			{
				error = ErrorEnum.COM_RadioError;
				ReleaseLink();
				return null;
			}
			
			/*-------------------------------------------------------------------*/
			/*  frame must contain at least the radio address & teh command		*/
			/*-------------------------------------------------------------------*/
			if( len<7 )
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}

			/*-------------------------------------------------------------------*/
			/*  the emitor address is included in the response 					*/
			/*-------------------------------------------------------------------*/
			byte[] receiveBuffer = new byte [6];
			Array.Copy( answer,0,receiveBuffer,0,6);		//retrieving the emitor address

			for (int i=0; i<6; i++)
			{
				if (receiveBuffer[i] != buffer[i])
				{
					error = ErrorEnum.COM_InvalidAddress;
					ReleaseLink();
					return null;
				}
			}

			ReleaseLink();
			error = null;
			return Serial.binToString(answer, len-6, 6);
		}


		/// <summary>
		/// ConvertRepeatersToHexa method converts the old repeaters address in a hexa string.
		/// </summary>
		/// <param name="oldAddress"></param>
		/// <returns></returns>
		private string ConvertRepeatersToHexa ( string oldAddress )
		{
			// The first two characters are the repeater count in hex. If the rest splits into
			// 15-character groups, that many groups are converted with ConvertAddressToHexa;
			// otherwise the text is taken as hex already and returned unchanged. For example, "01"
			// plus one 15-digit address becomes "01" plus 12 hex characters.
			int nbAddress = 0;
			string newAddress = null;

			newAddress = oldAddress.Substring(0, 2);

			nbAddress = Convert.ToInt32( newAddress, 16 );

			// If the repeater addresses are old ones (decimal format)
			if ( (oldAddress.Length - 2) % 15 == 0 )
			{
				for (int i=0; i<nbAddress; i++)
					newAddress += ConvertAddressToHexa(oldAddress.Substring(15*i+2,15));
			}
			else
			{
				newAddress = oldAddress;
			}

			return newAddress;
		}

		/// <summary>
		/// Variant for messages where the caller chooses which replies to wait for. The frame goes
		/// out as REQ.SEND_MESSAGE; an echo can then be awaited for 7500 ms and checked with
		/// CheckAckEcho, and a result frame can be awaited for timeout ms and its payload returned.
		/// With bResultExpected false the result is null even on success, and error is only written
		/// on failure, so callers must clear it beforehand to tell the cases apart.
		/// </summary>
		public string RadioExchangeEcho(string address, string frame, string repeater, int timeout, bool bEchoExpected, bool bResultExpected, ref string error)
		{
            if (usingWindowsService)
                return cService.RadioExchangeEcho(address, frame, repeater, timeout, bEchoExpected, bResultExpected, ref error);

			if ( repeater!=null && repeater.Length >= 17 )
				repeater = ConvertRepeatersToHexa( repeater );

			if (address == null || address.Length < 12)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return null;
			}

			if (address.Length == 15)
				address = ConvertAddressToHexa(address);

			if (frame == null || frame.Length == 0)
			{
				error = ErrorEnum.COM_InvalidParamLength + "response";
				return null;
			}

			// A timeout of 0 becomes 1 ms, so with timeout 0 a result wait gives the module
			// essentially no time.
			long lTimeOutLocal = 1;
			if (timeout != 0)
				lTimeOutLocal = timeout;

			string result  = null;
			byte[] answer  = new byte[256];
			byte[] answer2 = new byte[256];
			byte[] buffer  = new byte[6];
			uint len1 = 0;

			// SWITCH IN REPEATER MODE
			if ( repeater!=null && repeater.Length > 0)
			{
				// reset remote and/or repeaters
				if( WriteRadioParam( 7,ref repeater ) == false)
				{
					error = ErrorEnum.COM_RS232Error;
					return null;
				}
			}

			GetLink();

			// Read the radio counterpart address

			len1 = comport.stringToBin( address, ref buffer, 0);
			if (len1 != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}
			// answer2 holds the address and frame; the echo check later compares the received echo
			// against it from index 1.
			Array.Copy( buffer, 0, answer2, 0, 6);

			len1 += comport.stringToBin( frame, ref answer2, 6);

			// Format the command into answer2 envoi Command

			if ( PutRequest( REQ.SEND_MESSAGE, ref answer2, len1)==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

            if ((comport is Serial) || (((IP2Serial)comport).AcksEnabled))
            {
                if (GetResponse(RES.SEND_FRAME, ref answer2, ref len1, 800) == false)
                {
                    error = ErrorEnum.COM_RS232Error;
                    ReleaseLink();
                    return null;
                }

                if ((len1 != 1) || (answer2[0] != 0))
                {
                    error = ErrorEnum.COM_RadioError;
                    ReleaseLink();
                    return null;
                }
            }

			// Wait for the ack + send a string
			if (bEchoExpected)
			{
				// peut ne pas être l'echo, hypothèse: masquage local!!
				// attente : sortie ou time-out
				if( GetResponse( REQ.RECEIVED_FRAME, ref answer, ref len1, 7500)==false )
				{
					error = ErrorEnum.COM_RadioError;
					ReleaseLink();
					return null;
				}

				if( CheckAckEcho(answer, answer2, len1)==false )
				{
					error = ErrorEnum.COM_RadioError;
					ReleaseLink();
					return null;
				}
			}

			// The result wait reuses answer2 and len1, since the outgoing frame is no longer
			// needed after the echo check.
			if (bResultExpected)
			{
				// Receive the response packet
				if( GetResponse( REQ.RECEIVED_FRAME, ref answer2, ref len1, lTimeOutLocal)==false )
				{
				error = ErrorEnum.COM_RadioError;
				ReleaseLink();
				return null;
				}
			
				/*-------------------------------------------------------------------*/
				/*  frame must contain at least the radio address & the command		*/
				/*-------------------------------------------------------------------*/
				if( len1<7 )
				{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
				}

				/*-------------------------------------------------------------------*/
				/*  the emitor address is included in the response 					*/
				/*-------------------------------------------------------------------*/
				for (int i=0; i<6; i++)
				{
				if (answer2[i] != buffer[i])
				{
					error = ErrorEnum.COM_InvalidAddress;
					ReleaseLink();
					return null;
				}
				}

				result = Serial.binToString(answer2, len1-6, 6);
			}

			ReleaseLink();
			return result;
		}


		/// <summary>
		/// Outside service mode the result is always null; success shows only in error keeping the
		/// value the caller set, which is why ResetAlarm clears error first.
		/// </summary>
		public string RadioMessage(string address, string trame, string repeater, ref string error)
		{
			return RadioExchangeEcho(address, trame, repeater,0,false, false, ref error);
		}

		/// <summary>
		/// Runs a polling cycle. It reads the number of expected answers (first byte of parameter
		/// 8) and the polling pause (parameter 10), sends the polling frame, then collects that
		/// many replies: the first with a timeout sized for the whole cycle, the rest with 800 ms
		/// each. Every reply is followed by one space, and a missing reply fails the whole call.
		/// </summary>
		public string RadioExchangePolling(string polling, ref string error )
		{
            if (usingWindowsService)
                return cService.RadioExchangePolling(polling, ref error);

			string response = null;
			byte[] answer = new byte[256];
			uint len1;
			long lTimeOut=0;
			long lCount=0;

			// The link is held across the two nested ReadRadioParam calls, which take the same
			// mutex again on this thread.
			GetLink();

			// Recupere le nombre de reponses a recevoir
			if( ReadRadioParam( 8,ref response )==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

			len1 = comport.stringToBin( response, ref answer, 0);
			// Only the first byte of the parameter 8 value is used: the number of polled modules,
			// the count byte that WriteRadioParam checks against the table size.
			lCount = answer[0];

			// Cree un temps de sors suffisant pour les sondes lentes
			System.Threading.Thread.Sleep(50);

			if( ReadRadioParam( 10,ref response )==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

			len1 = comport.stringToBin( response, ref answer, 0);
			// The pause is a single byte and scales the timeout below.
			lTimeOut = answer[0];

			// Cree un temps de sors suffisant pour les sondes lentes
			System.Threading.Thread.Sleep(50);

			len1 = comport.stringToBin( polling, ref answer, 0);

            if (PutRequest(REQ.SEND_POLLING, ref answer, len1) == false)
            {
                error = ErrorEnum.COM_RS232Error;
                ReleaseLink();
                return null;
            }

            if ((comport is Serial) || (((IP2Serial)comport).AcksEnabled))
            {
                if (GetResponse(RES.SEND_FRAME, ref answer, ref len1, 800) == false)
                {
                    error = ErrorEnum.COM_RS232Error;
                    ReleaseLink();
                    return null;
                }

                if ((len1 != 1) || (answer[0] != 0))
                {
                    error = ErrorEnum.COM_RadioError;
                    ReleaseLink();
                    return null;
                }
            }
            
            // Timeout = TimeOut.frame + (1000 + pause*100) * count ms; with the default pause 10
            // and 3 modules that is TimeOut.frame + 6000.
            long lTimeOutPolling = Convert.ToInt64(TimeOut.frame) + (1000 + (lTimeOut * 100)) * lCount;
            
            if( GetResponse( REQ.RECEIVED_FRAME_POLLING, ref answer, ref len1, lTimeOutPolling)==false )
			{
				error = ErrorEnum.COM_RadioError;
				ReleaseLink();
				return null;
			}

			// Each payload starts at index 7, after one leading byte and the 6-byte module
			// address.
			response = Serial.binToString(answer, len1-7, 7);
			response+=" ";
			System.Console.WriteLine(lCount);
			for( long i=1;i<lCount;i++)
			{
				if( GetResponse( REQ.RECEIVED_FRAME_POLLING, ref answer, ref len1, 800)== false)
				{
					error = ErrorEnum.COM_RadioError;
					ReleaseLink();
					return null;
				}
				response+=Serial.binToString(answer, len1-7, 7);
				response+=" ";
			}
			error = null;
			ReleaseLink();
			return response; 
		}

		/// <summary>
		/// Same polling cycle. With ShowAddresses each entry becomes the 12-character module
		/// address, a two-digit hex byte count and the payload, e.g. address + "02" + "0a0b".
		/// Entries are separated by single spaces with no trailing space. In service mode
		/// ShowAddresses is not passed on to CService.
		/// </summary>
		public string RadioExchangePolling(string polling, ref string error, bool ShowAddresses)
		{
            if (usingWindowsService)
                return cService.RadioExchangePolling(polling, ref error);

			string response = null;
			byte[] answer = new byte[256];
			uint len1;
			long lTimeOut=0;
			long lCount=0;

			GetLink();

			// Recupere le nombre de reponses a recevoir
			if( ReadRadioParam( 8,ref response )==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

			len1 = comport.stringToBin( response, ref answer, 0);
			lCount = answer[0];

			// Cree un temps de sors suffisant pour les sondes lentes
			System.Threading.Thread.Sleep(50);

			if( ReadRadioParam( 10,ref response )==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

			len1 = comport.stringToBin( response, ref answer, 0);
			lTimeOut = answer[0];

			// Cree un temps de sors suffisant pour les sondes lentes
			System.Threading.Thread.Sleep(50);

			len1 = comport.stringToBin( polling, ref answer, 0);

            if (PutRequest(REQ.SEND_POLLING, ref answer, len1) == false)
            {
                error = ErrorEnum.COM_RS232Error;
                ReleaseLink();
                return null;
            }

            if ((comport is Serial) || (((IP2Serial)comport).AcksEnabled))
            {
                if (GetResponse(RES.SEND_FRAME, ref answer, ref len1, 800) == false)
                {
                    error = ErrorEnum.COM_RS232Error;
                    ReleaseLink();
                    return null;
                }

                if ((len1 != 1) || (answer[0] != 0))
                {
                    error = ErrorEnum.COM_RadioError;
                    ReleaseLink();
                    return null;
                }
            }
            
            long lTimeOutPolling = Convert.ToInt64(TimeOut.frame) + (1000 + (lTimeOut * 100)) * lCount;
            
            if( GetResponse( REQ.RECEIVED_FRAME_POLLING, ref answer, ref len1, lTimeOutPolling)==false )
			{
				error = ErrorEnum.COM_RadioError;
				ReleaseLink();
				return null;
			}
			
			response = "";
			
			
			if ( ShowAddresses)
			{
			    response+=Serial.binToString(answer,6,1);
			    string strData = Serial.binToString(answer, len1-7, 7);
			    string strDataLength ="00"; 
			    if(!strData.Equals("")&& strData!=null )
			    {
			        // strData.Length/2 is the payload size in bytes, padded to two hex digits; an
			        // empty payload keeps "00".
			        strDataLength= Convert.ToString(strData.Length/2,16);
			        while(strDataLength.Length<2)
				        strDataLength = "0" + strDataLength;
			    }
                response+=strDataLength+strData;
			}
			else
			{
			    response = Serial.binToString(answer, len1-7, 7);
			}
			response+=" ";
			System.Console.WriteLine(lCount);
			for( long i=1;i<lCount;i++)
			{
                if (GetResponse(REQ.RECEIVED_FRAME_POLLING, ref answer, ref len1, 800) == false)
				{
					error = ErrorEnum.COM_RadioError;
					ReleaseLink();
					return null;
				}
				if ( ShowAddresses)
				{
				    response+=Serial.binToString(answer,6,1);
				    string strData = Serial.binToString(answer, len1-7, 7) ;
		            string strDataLength ="00"; 
			        if(!strData.Equals("") && strData!=null )
			        {
			            strDataLength= Convert.ToString(strData.Length/2,16);
			            while(strDataLength.Length<2)
				            strDataLength = "0" + strDataLength;
			        }			    
			        response+=strDataLength+strData;
                }
                else
                {
			        response+=Serial.binToString(answer, len1-7, 7);

                }
				response+=" ";
			}
            // Drops the final separator, which is always present because at least one reply was
            // appended.
            response=response.Substring(0,response.Length-1);
			error = null;
			ReleaseLink();
			return response; 
		}


		/// <summary>
		/// Sends frame to a group and gathers every member's answer until a packet carries the
		/// last-packet flag. GroupNumber must give exactly 6 bytes and takes the place of a module
		/// address. The local acknowledgement is always awaited whatever the transport setting, and
		/// service mode is not consulted. Each packet, including its leading address, is appended
		/// as hex, with commas between packets.
		/// </summary>
		public string RadioBroadcast(string frame, string GroupNumber, int timeout, ref string error)
		{
			byte source = 0xFF;
			byte[] answer = new byte[260];
			byte[] buffer = new byte[6];
			uint len1 = 0;

			GetLink();

			len1 = comport.stringToBin( GroupNumber, ref buffer, 0);
			if (len1 != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}
			Array.Copy( buffer, 0, answer, 0, 6);

			len1 += comport.stringToBin( frame, ref answer, 6);

			System.Threading.Thread.Sleep(100);
			if ( PutRequest( REQ.Send_Broadcast, ref answer, len1)==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

			if( GetResponse( RES.SEND_FRAME, ref answer, ref len1, 800)==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

			if ( len1 != 1 || answer[0] != 0)
			{
				error = ErrorEnum.COM_RadioError;
				ReleaseLink();
				return null;
			}
			// answer[259] is the last-packet flag that WaitForPacket writes into the four trailer
			// bytes past the 256 data bytes, which is why answer has 260 entries; clearing it
			// keeps the loop running until a packet sets it to 1.
			answer[259] = 0;		// initialise le dernier trame

			// boucle de reception...

			string response = null;
			long lTimeOut = timeout;
			while ( 1 != answer[259] )
			{
				if( GetPacket( REQ.Receive_Broadcast, ref answer, ref len1, lTimeOut)==false )
				{
					error = ErrorEnum.COM_RadioError;
					ReleaseLink();
					return null;
				}

				// An 8-byte packet whose byte 7 is 0xFF is treated as an error reply.
				if (len1 == 8 && answer[7] == 0xFF)
				{
					error = ErrorEnum.COM_InvalidParamValue + "faulty response";
					ReleaseLink();
					return null;
				}

				// Only the first packet waits for the caller's timeout; later ones use 500, which
				// WaitForPacket multiplies by 5 into a 2500 ms receive.
				lTimeOut = 500;

				/*-------------------------------------------------------------------*/
				/*  frame must contain at least the radio address & the command		*/
				/*-------------------------------------------------------------------*/
				if( len1<7 )
				{
					error = ErrorEnum.COM_InvalidAddress;
					ReleaseLink();
					return null;
				}

				/*---------------------------------------------------*/
				/*  comparing the message source						 */
				/*  only if it is not fragmented...					 */
				/*---------------------------------------------------*/
				if ( answer[7] != source)
				{
					source = answer[7];
				}
				// All len1 bytes from index 0 are kept, so each member's address stays in front of
				// its data.
				response +=Serial.binToString(answer, len1, 0);
				response +=",";

			}
			if (response.IndexOf(",")>-1)
				response=response.Substring(0,response.Length-1);

			ReleaseLink();
			return response;
		}


		/// <summary>
		/// Exchanges a frame whose reply may come back in several fragments. After the address
		/// checks and the local acknowledgement, packets are read with GetPacket until one carries
		/// the last-fragment flag in answer[259]. Every packet must come from the addressed module,
		/// and a fragment number equal to the previous one is skipped, so a repeated fragment is
		/// appended only once. The payload after the address of each kept fragment is concatenated
		/// as hex.
		/// </summary>
		public string RadioPacket(string address, string frame, string repeater, int timeout, ref string error)
		{
            if (usingWindowsService)
                return cService.RadioPacket(address, frame, repeater, timeout, ref error);

			if ( repeater!=null && repeater.Length >= 17 )
				repeater = ConvertRepeatersToHexa( repeater );

			if (address == null || address.Length < 12)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return null;
			}

			if (address.Length == 15)
				address = ConvertAddressToHexa(address);

			if (frame == null || frame.Length == 0)
			{
				error = ErrorEnum.COM_InvalidParamLength + "response";
				return null;
			}

			byte source = 0xFF;
			byte[] answer = new byte[260];
			byte[] buffer = new byte[6];
			uint len1 = 0;
			bool bResultAvailable = false;

			// With repeaters the link is taken before parameter 7 is written, so the nested
			// WriteRadioParam re-enters the mutex; bResultAvailable records that the link is
			// already held.
			if ( repeater !=null && repeater.Length > 0)
			{
				GetLink();
				bResultAvailable = true;

				len1 = comport.stringToBin(repeater, ref answer, 0);

				System.Threading.Thread.Sleep(100);	// Wait for a few millisecond, no response expected

				if( WriteRadioParam( 7,ref repeater ) == false)
				{
					error = ErrorEnum.COM_RS232Error;
					ReleaseLink();
					return null;
				}
			}

			if (bResultAvailable == false)
				GetLink();

			len1 = comport.stringToBin( address, ref buffer, 0);
			if (len1 != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				ReleaseLink();
				return null;
			}
			Array.Copy( buffer, 0, answer, 0, 6);

			len1 += comport.stringToBin( frame, ref answer, 6);

			System.Threading.Thread.Sleep(100);
			if ( PutRequest( REQ.SEND_FRAME, ref answer, len1)==false )
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return null;
			}

            if ((comport is Serial) || (((IP2Serial)comport).AcksEnabled))
            {
                if (GetResponse(RES.SEND_FRAME, ref answer, ref len1, 800) == false)
                {
                    error = ErrorEnum.COM_RS232Error;
                    ReleaseLink();
                    return null;
                }

                if ((len1 != 1) || (answer[0] != 0))
                {
                    error = ErrorEnum.COM_RadioError;
                    ReleaseLink();
                    return null;
                }
            }
            // Cleared so the loop runs until WaitForPacket reports the last fragment.
            answer[259]=0;		// initialise le dernier trame

			// boucle de reception...

			string response = null;
			long lTimeOut = timeout;
			while ( 1 != answer[259] )
			{
				if( GetPacket( REQ.RECEIVED_MULTIFRAME, ref answer, ref len1, lTimeOut)==false )
				{
					error = ErrorEnum.COM_RadioError;
					ReleaseLink();
					return null;
				}

				if (len1 == 8 && answer[7] == 0xFF)
				{
					error = ErrorEnum.COM_InvalidParamValue + "faulty response";
					ReleaseLink();
					return null;
				}

				// After the first packet the wait is 500 ms on serial and 1000 ms on IP, each
				// multiplied by 5 in WaitForPacket.
				if ( comport is Serial )
					lTimeOut = 500;
				else
					lTimeOut = 1000;

				/*-------------------------------------------------------------------*/
				/*  frame must contain at least the radio address & the command		*/
				/*-------------------------------------------------------------------*/
				if( len1<7 )
				{
					error = ErrorEnum.COM_InvalidAddress;
					ReleaseLink();
					return null;
				}

				/*-------------------------------------------------------------------*/
				/*  the emitor address is included in the response 					*/
				/*-------------------------------------------------------------------*/
				for (int i=0; i<6; i++)
				{
					if (answer[i] != buffer[i])
					{
						error = ErrorEnum.COM_InvalidAddress;
						ReleaseLink();
						return null;
					}
				}

				/*---------------------------------------------------*/
				/*  comparing the fragment number: a repeated		 */
				/*  fragment is taken once							 */
				/*---------------------------------------------------*/
				if ( answer[257] != source)
				{
					// source starts at 0xFF. A single-frame reply stores 0 in answer[257] and is
					// therefore always kept; fragments numbered 0, 1, 1, 2 contribute three
					// payloads.
					source = answer[257];
					response += Serial.binToString(answer, len1-6, 6);
				}
			}

			ReleaseLink();
			return response;
		}

		/// <summary>
		/// Sends REQ.MODE_TEST with the single mode byte and returns once the module has
		/// acknowledged it; no reply frame is read.
		/// </summary>
		public  bool TestMode(byte cMode)
		{
			byte[] pbuf = new byte[1];
			pbuf[0] = cMode;

			GetLink();

			bool returnValue = PutRequest(REQ.MODE_TEST, ref pbuf, 1);

			ReleaseLink();

			return returnValue;

		}

		/// <summary>
		/// Sends REQ.MODE_TEST with no data; FormatTrame skips the copy for a null buffer and
		/// produces a 6-byte frame.
		/// </summary>
		public  bool ResetTestMode()
		{
			byte[] pbuf = null;

			GetLink();

			bool returnValue = PutRequest( REQ.MODE_TEST, ref pbuf, 0);

			ReleaseLink();
			return returnValue;
		}

		/*--------------- XML -> short ---------------*/
		public bool bitsToElement(short sValue, ref XmlElement output, string byteoffset)
		{
			// Decodes the bit fields of one byte into attributes of output, using the bit children
			// of the byte definition at byteoffset. Each child sets its id to True or False from
			// the bit at its offset. When a child's offset jumps by more than one, the previous
			// child is rewritten as a number from the two bits just below the new offset, plus
			// that child's add attribute. Example: children A at bit 0, B at bit 1 and C at bit 3
			// with sValue 6 give A False and B True; C then rewrites B from bits 1 and 2 to 3, and
			// C is False.
			try
			{
				XmlElement byteElement = (XmlElement)Serial.SelectSingleNode(doc, "//byte[@offset='" + byteoffset + "']");
				if (byteElement == null)
					return false;


				string idElement = null;
				string idElementPrec = null;
				ushort bitIndexPrec = 0;
				for (XmlNode Node = byteElement.FirstChild; Node != null; Node = Node.NextSibling)
				{
					if (XmlNodeType.Element == Node.NodeType)
					{
						XmlElement enfant = (XmlElement)Node;
						idElement = enfant.GetAttribute("id");
						string bitElementtmp = enfant.GetAttribute("offset");
						ushort bitIndex = Convert.ToUInt16(bitElementtmp, 10);
						// Whatever the size of the gap, exactly two bits are read for the previous
						// field.
						if (bitIndex > bitIndexPrec + 1)
						{
							bool isLowBit = ((sValue & (1 << (bitIndex -2))) != 0);
							bool isHighBit = ((sValue & (1 << (bitIndex -1))) != 0);
							int value=0;
							if (isLowBit) { value = 1; }
							if (isHighBit) { value += 2;}
							string strisValueHighBit_LowBit = Convert.ToString(value , 10);
							XmlElement enfantPrec = (XmlElement)enfant.PreviousSibling;
							// gestion du Hight Bit-LowBit avec prise en compte du parametre "add"
							if (enfantPrec != null && enfantPrec.GetAttribute("add") != null && enfantPrec.GetAttribute("add") !="")
							{
								// add is applied after decoding, and elementToBits subtracts it
								// when encoding, so the two round-trip.
								int iAdd = Convert.ToInt32(enfantPrec.GetAttribute("add"));
								int result = Convert.ToInt32(strisValueHighBit_LowBit) + iAdd;							
								strisValueHighBit_LowBit = result.ToString();
							}
							output.SetAttribute(idElementPrec, strisValueHighBit_LowBit);																
						}
						bool isValue = ((sValue & (1 << bitIndex)) != 0);
						if (idElement != null && idElement.Length > 0)
						{
							output.SetAttribute(idElement, isValue.ToString());						
							idElementPrec = idElement;
						}
						bitIndexPrec = bitIndex;
					}
				}
				return true;
			}

			catch (Exception excpt)
			{
				output.SetAttribute("Error", excpt.Message + "| " + excpt.Source + "| " + excpt.StackTrace);
			}

			return false;
		}

		/*--------------- short -> XML ---------------*/
		// offset : part of string mode that identify the byte.ex offset=01
		public bool elementToBits(XmlElement draft, ref short sValue, string byteoffset)
		{
			// Finds the byte definition at byteoffset and encodes draft's attributes into sValue.
			// It returns false when the definition is missing or a value is absent; exceptions
			// become an Error attribute on draft.
			try
			{
				XmlElement byteElement = (XmlElement)Serial.SelectSingleNode(doc, "//byte[@offset='" + byteoffset + "']");
				if (byteElement == null)
					return false;

				return elementToBits(draft, ref sValue, byteElement);
			}

			catch (Exception excpt)
			{
				draft.SetAttribute("Error", excpt.Message + "| " + excpt.Source + "| " + excpt.StackTrace);
			}

			return false;

		}
		/// <summary>
		/// Builds the byte value from draft. Each bit child with an id takes its value from draft:
		/// "true" or "false" in any case sets a single bit, and any other text is read as a decimal
		/// number minus the child's add, shifted to the child's offset. For example, A at 0 =
		/// "true" and B at 1 = "3" with add 1 give 1 + (2 &lt;&lt; 1) = 5. A missing value sets
		/// that id to "0" and writes an Error attribute, but the loop continues, so Error ends up
		/// naming the last missing id.
		/// </summary>
		private bool elementToBits(XmlElement draft, ref short sValue, XmlElement byteElement)
		{
			// byte identifier
			string byteoffset = byteElement.GetAttribute("offset");

			string strValue = null;
			sValue = 0;
			int iValue = 0;

			bool bReturn = true;
			XmlElement paramElement = draft;

			for (XmlNode Node = byteElement.FirstChild; Node != null; Node = Node.NextSibling)
			{
				// On ne traite que les element "bits"
				if (XmlNodeType.Element == Node.NodeType)
				{
					XmlElement enfant = (XmlElement)Node;
					// The element id to get in the response frame
					string idElement = enfant.GetAttribute("id");
					if (idElement != null && 0 < idElement.Length)
					{
						strValue = paramElement.GetAttribute(idElement);
						if (strValue == null || strValue.Length == 0)
						{
							// When draft lacks the id, a child element of draft named like the
							// byte definition (ignoring case) is looked up once, and all following
							// ids are read from that child.
							if ((paramElement == draft) && (draft.HasChildNodes))
							{
								foreach (XmlNode child in draft)
								{
									if (child.NodeType == XmlNodeType.Element)
									{
										XmlElement element = (XmlElement)child;
										if (element.Name.ToLower().Equals(byteElement.Name.ToLower()))
										{
											paramElement = element;
											strValue = paramElement.GetAttribute(idElement);
											break;
										}
									}
								}
							}
						}

						// The element id is not contained in the xml draft
						if (strValue == null || strValue.Length == 0)
						{
							draft.SetAttribute (idElement, "0");
							draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + idElement);
							bReturn = false;
						}
						else
						{
							// Setting the bit to 1 if xml string value = true
							// Setting the short value for the rest of the params
							string bitElement = enfant.GetAttribute("offset");
							ushort bitOffset = Convert.ToUInt16(bitElement, 10);

							string strLowerCaseValue = strValue.ToLower();
							if (strLowerCaseValue.Equals("true")||strLowerCaseValue.Equals("false"))
							{
								bool bFlag = strLowerCaseValue.Equals("true");

								if (bFlag)
									iValue += 1 << bitOffset;
							}
							else
							{
								// Convert.ToInt16 throws on non-numeric text; the exception
								// reaches the catch in the public overload or in Set.
								short value = Convert.ToInt16(strValue, 10);
								// gestion du parametre Add
								XmlElement x = enfant;
								if (x != null && x.GetAttribute("add") != null && x.GetAttribute("add") !="")
								{
									short add =Convert.ToInt16(x.GetAttribute("add"));
									value -= add;	
								}
								
								iValue += value << bitOffset;
							}
						}
					}
				}
			}

			// The sum is cast to 16 bits, so anything above bit 15 is lost.
			sValue = (short)iValue;
			return bReturn;

		}

		/*--------------- WavePort -> bits #0.2 ---------------*/
		public bool IsFlowMeter(string address)
		{
			// When the address starts with "00", the three characters at positions 2-4 are
			// compared; otherwise the two at positions 2-3. Addresses too short for the Substring
			// calls throw.
			if("00"==address.Substring(0,2))
			{
				if("261"==address.Substring(2,3))
					return true;

				return false;
			}
			else
				if("05"==address.Substring(2,2))
					return true;

			return false;
		}
		/*--------------- WavePort -> bits #0.2 ---------------*/
		public bool IsWaveLog(string address)
		{
			// Same test as IsFlowMeter with other codes; here the two-character code is compared
			// ignoring case.
			if("00"==address.Substring(0,2))
			{
				if("286"==address.Substring(2,3))
					return true;

				return false;
			}
			else
				if("1e"==address.Substring(2,2).ToLower())
					return true;

			return false;
		}
		/*--------------- WavePort -> bits #0.2 ---------------*/
		public bool IsWavePort(string address)
		{
			// Compares the two characters at positions 2-3, lowercased, with a fixed list of type
			// codes; Init uses the result to accept the connected module, and ResetAlarm uses it
			// to skip sending.
			bool bReturn = false;
			address = address.ToLower();
			string addressHard = address.ToLower().Substring(2,2);

			bReturn = addressHard.Equals("0a") || addressHard.Equals("0c") || addressHard.Equals("0d") || addressHard.Equals("10") || addressHard.Equals("11") ||
			addressHard.Equals("12") || addressHard.Equals("14") || addressHard.Equals("18") ||
			addressHard.Equals("1a") || addressHard.Equals("1b") || 
			addressHard.Equals("1d") || addressHard.Equals("25") || addressHard.Equals("26")
			|| addressHard.Equals("2a") || addressHard.Equals("2b")
			|| addressHard.Equals("2c") || addressHard.Equals("2e")
			|| addressHard.Equals("2f") || addressHard.Equals("31")
			|| addressHard.Equals("32") || addressHard.Equals("40")
			|| addressHard.Equals("52") || addressHard.Equals("53") || addressHard.Equals("54")
			|| addressHard.Equals("62") || addressHard.Equals("63") || addressHard.Equals("64");
						

			return bReturn;
		}

		/*--------------- MANAGE ERROR ---------------*/
		public bool Error( ref XmlElement draft, string reason, short argNumber)
		{
			// Records reason and the argument number on draft and always returns false, so callers
			// can return its result directly.
			draft.SetAttribute( "Error", reason);
			draft.SetAttribute( "number", argNumber.ToString());
			return false;
		}
		public bool Error( ref XmlElement draft, string reason)
		{
			draft.SetAttribute( "Error", reason);
			return false;
		}
		/// <summary>
		/// In service mode only the service is closed. Locally the reader thread is signalled
		/// through reader.bAbort and its reference dropped without waiting for it to end, and then
		/// the transport is closed; comport is kept, so IsOpen reports the closed state.
		/// </summary>
		public void Close()
		{
            if (usingWindowsService)
            {
                cService.Close();
                return;
            }
            
            if (readerThread != null)
                readerThread = null;

            if(reader!=null)
                reader.bAbort = true;

			if ( comport != null )
				comport.Close();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Close runs whatever disposing is, and base.Dispose always receives true.
			Close();

			if( components != null )
				components.Dispose();
			base.Dispose( true );
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion

		/// <summary>
		/// Sets the defaults that Init writes to the module. Fields ending in Wave are used for
		/// modules outside the three Famille codes that Init tests, and their counterparts for
		/// those three.
		/// </summary>
		private void InitXLan()
		{
			// RS232 TimeOut = 0, means no timer management
			xlan.RS232TimeOut = 0x01;
			xlan.CrcActivation = true;

			// Pause du polling
			xlan.PollingPauseTime = 10;

			// Identifiant du groupe
			xlan.RadioGroupNumber = 0;

			// Acknowledge Radio Control byte
			xlan.RadioAck = true;

			// Radio Wake-Up length
			xlan.LongWakeUpLength = 1;
			xlan.LongWakeUp = 0;

			// use only with Wavport
			xlan.WakeUpInterval = 0x01;
			xlan.WakeUpIntervalWave = 10;
			xlan.LongWakeUpLengthWave = 1100;

			xlan.RFTimeOut = 20;
			xlan.ReceptErrorStatus = 0x01;
			xlan.SwitchModeStatus = true;

			xlan.address = null;

		} // InitXLan
		
		public bool WriteRadioParam(short command,ref string cmdVal)
		{
            if (usingWindowsService)
                return cService.WriteRadioParam(command, ref cmdVal);

			GetLink();
			byte[] WriteRadioparam = new byte[256];
			// Data starts at index 1 because index 0 receives the parameter number after
			// validation; iLen counts only the data bytes.
			uint iLen = comport.stringToBin(cmdVal, ref WriteRadioparam, 1);

			switch(command)
			{
				// Parameter 2 is one byte for the three Famille codes and two bytes for other
				// modules. The two-byte form is sent with its bytes swapped, so "044c" goes out as
				// 4c 04, low byte first. familleHard is read here, so Init must have succeeded
				// before this parameter is written.
				case 2:								// Wake up signal length
					if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232)) 
					{
						if (iLen != 1)
						{
							ReleaseLink();
							return false;
						}
					}
					else
					{
						if (iLen != 2)
						{
							ReleaseLink();
							return false;
						}
					
						byte tmp = WriteRadioparam[1];
						WriteRadioparam[1] = WriteRadioparam[2];
						WriteRadioparam[2] = tmp;
					}
					break;
				// Single-byte parameters: any other data length is refused before anything is
				// sent.
				case 0:								// Wake up interval (byte 1)
				case 1:								// Wake up signal (byte 1)
				case 4:								// Radio Acknowledge = 0 : Pas d'acquittement (byte 1)
				case 9:								// Radio group number (byte 1)
				case 10:							// Pause between each polling request
				case 12:							// RF Timeout (only valid for new firmware version)
				case 14:							// Reception error (byte 1)
				case 16:							// Format d'echanges
				case 21:							// Secondary physical configuration
					if (iLen != 1)
					{
						ReleaseLink();
						return false;
					}
					break;
				// The address is never written through this method; SetRadioAddress sends
				// parameter 5 itself after its password check.
				case 5:								// Radio module address
					ReleaseLink();
					return false;
				// Repeater list: a count byte followed by 6 bytes per repeater, at most 19 bytes,
				// so up to three repeaters, and the count must equal (iLen-1)/6. For example, "01"
				// plus one 12-character address gives 7 bytes and passes.
				case 7:								// If your component management is able to control repeaters
					if ( iLen == 0 || iLen > 19 )
					{
						ReleaseLink();
						return false;
					}

					if ( ((iLen-1) % 6 ) != 0 )
					{
						ReleaseLink();
						return false;
					}
				
					if ( WriteRadioparam[1] != (iLen-1)/6 )
					{
						ReleaseLink();
						return false;
					}
					break;
				// Polling table with the same layout as the repeater list; at most 241 bytes, so
				// up to 40 modules.
				case 8:								// If your component management is able to control polling
					if ( iLen == 0 || iLen > 241 )
					{
						ReleaseLink();
						return false;
					}

					if ( ((iLen-1) % 6 ) != 0 )
					{
						ReleaseLink();
						return false;
					}
				
					if ( WriteRadioparam[1] != (iLen-1)/6 )
					{
						ReleaseLink();
						return false;
					}
					break;
				// Any other parameter number is refused.
				default:
					ReleaseLink();
					return false;
			}

			// Every accepted write is framed as the parameter number followed by its data, iLen +
			// 1 bytes in all.
			WriteRadioparam[0]=Convert.ToByte(command);

			if( PutRequest( REQ.WRITE_RADIO_PARAM, ref WriteRadioparam, iLen + 1) == true )
			{
				bool status = GetResponse( RES.WRITE_RADIO_PARAM, ref WriteRadioparam, ref iLen, 800);
				if (status == true )
				{
					// On success cmdVal is replaced by the hex of the whole reply, starting with
					// its zero status byte, so a caller reusing the variable sees the reply, not
					// what it sent.
					cmdVal = Serial.binToString(WriteRadioparam, iLen, 0);
					ReleaseLink();
					return true;
				}
			}
			ReleaseLink();
			return false;
		}

		/// <summary>
		/// True when bytes 1 to len-1 of echo and frame match; byte 0 is not compared.
		/// </summary>
		private bool CheckEcho(byte[] echo,byte[] frame,int len)
		{
			for (int i=1; i<len; i++)
			{
				if (echo[i] != frame[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads one module parameter. The number is checked against the readable list, sent as the
		/// single data byte of REQ.READ_RADIO_PARAM, and the reply awaited for 800 ms. The output,
		/// named address, receives the value of whichever parameter was read, or stays null on
		/// failure.
		/// </summary>
		public bool ReadRadioParam ( short param, ref string address )
		{
            if (usingWindowsService)
                return cService.ReadRadioParam(param, ref address);

            GetLink();

			address = null;

			byte[] array = new byte[256];
			uint len = 0;

			switch(param)
			{
				case 0:			// Wake up interval
				case 1:			// Wake up signal
				case 2:			// Wake up signal length
				case 4:			// Acknowledge on/off
				case 5:			// Radio address
				case 7:			// List of repeaters to address
				case 8:			// Number of responses to get
				case 9:			// Identify the wavport
				case 10:		// Polling Time-out
				case 12:		// RF Link Timeout
				case 14:		// Link control status
				case 16:		// Switch mode
				case 21:		// Secondary physical configuration
					break;
				default:
					ReleaseLink();
					return false;
			}

			array[0] = Convert.ToByte(param);

			if( PutRequest( REQ.READ_RADIO_PARAM, ref array, 1) == false )
			{
				ReleaseLink();
				return false;
			}

			if( GetResponse( RES.READ_RADIO_PARAM, ref array, ref len, 800)==false )
			{
				ReleaseLink();
				return false;
			}

			// The first reply byte is the status that WaitForResponse already required to be 0, so
			// the value starts at index 1.
			address = Serial.binToString ( array, len-1, 1 );

			ReleaseLink();
			return true;
		}

		/// <summary>
		/// Checks that a received frame echoes the sent one; len is the received length.
		/// </summary>
		private bool CheckAckEcho(byte[] echo,byte[] frame,uint len)
		{
			/*-------------------------------------------------------------------*/
			/*  the response ack for data command is the command code + 0x80		*/
			/*-------------------------------------------------------------------*/
			if (echo[6] != (frame[6]+0x80))
				return false;

			// Apart from index 6, handled above, bytes 1 to len-1 must match; byte 0 is not
			// compared.
			for (uint i=1; i<len; i++)
			{
				if (echo[i] != frame[i])
				{
					if (i==6)
						continue;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sends a raw command: the first two hex characters of Packet are the command code and the
		/// rest is its data. Response is ExpectedAnswerPrefix as unpadded lowercase hex followed by
		/// the reply data minus its status byte, so prefix 0x43 and reply 00 12 give "4312".
		/// Timeout only applies when the prefix is REQ.RECEIVED_FRAME or RECEIVED_FRAME_POLLING;
		/// other codes use the fixed 800 ms of WaitForResponse. Exceptions such as bad hex are
		/// swallowed and give false, possibly with Error still null; the link is released in
		/// finally.
		/// </summary>
		public bool Write(string Packet, byte ExpectedAnswerPrefix, long Timeout, out string Response, out string Error)
		{
			GetLink();

			bool returnValue = false;
			Error = null;
			Response = null;

			try
			{
				byte command = Convert.ToByte(Packet.Substring(0, 2), 16);
				byte[] array = new byte[256];
				uint len = comport.stringToBin(Packet.Substring(2), ref array, 0);

				if (PutRequest(command, ref array, len) == false)
				{
					Error = "Failed to write to Serial";
					returnValue = false;
				}
				else
				{
					if (GetResponse(ExpectedAnswerPrefix, ref array, ref len, Timeout) == false)
					{
						Error = "Failed to obtain response";
						returnValue = false;
					}
					else
					{
						string strValue = Serial.binToString(array, len, 0);
						Response = ExpectedAnswerPrefix.ToString("x") + strValue.Substring(2);
						returnValue = true;
					}
				}

			}
			catch 	
			{		
			}
			finally
			{
				ReleaseLink();
			}

			return returnValue;
		}

		/*-------------------------------------------------------------------*/
		/*  Format a STX ETX frame											*/
		/*  iLen no include the ETX STX CRC	and the prefix command			*/
		/*-------------------------------------------------------------------*/
		private uint FormatTrame(ref byte[] baBuf, byte cCmd, byte[] baData, uint iLen)
		{
			// Builds the frame STX, length, command, data, CRC low byte, CRC high byte, ETX and
			// returns its size, iLen + 6. The length byte, iLen + 4, counts everything between STX
			// and ETX including itself, so one data byte gives [STX][05][cmd][d][crcL][crcH][ETX].
			// The CRC covers the length byte, the command and the data. baBuf must hold iLen + 6
			// bytes, and iLen above 251 does not fit the length byte.
			ushort wCRC = 0;
			baBuf[0]=BSC.STX;
			baBuf[1]=(byte)(iLen+2+2);
			baBuf[2]=cCmd;
			if (baData!=null)
				Array.Copy(baData, 0, baBuf, 3, (int)iLen);

			wCRC = ComputeCRC(ref baBuf,1,iLen+2);

			baBuf[iLen+3]=(byte)(wCRC & 0x00FF); 
			baBuf[iLen+3+1]=(byte) (wCRC>>8);
    
			baBuf[iLen+3+2]=BSC.ETX;
			return iLen+6;
		}

		/*-------------------------------------------------------------------*/
		/*  Process a Cyclic Redundancy Count								*/
		/*-------------------------------------------------------------------*/
		private ushort ComputeCRC(ref byte[] baBuffer, uint offset, uint Length)
		{
			// Reflected CRC-16 over Length bytes starting at offset: polynomial 0x8408 (0x1021
			// bit-reversed), initial value 0, least significant bit first, no final XOR.
			ushort cleCRC = 0;
			int i,j,ValDecalee;
			ushort coodCRC = (ushort)0x8408;
			for(i=0;i<Length;i++)
			{
				cleCRC ^= baBuffer[i+offset];

				for(j=0; j<8; j++)
				{
					ValDecalee = cleCRC & 1;
					cleCRC = (ushort)(cleCRC / 2);

					if (ValDecalee!=0)
						cleCRC ^= coodCRC;
				}
			}
			return cleCRC; 
    
		} // ComputeCRC

		/*-------------------------------------------------------------------*/
		/*  Wait for response from connected device, return validated datas	*/
		/*-------------------------------------------------------------------*/
		private bool WaitForResponse(ref byte[] baBuf, byte cCmd, ref byte[] baData, ref uint len)
		{
			// Waits for a reply with command cCmd, up to BSC.RETRY attempts of 800 ms each,
			// sending a NACK after every invalid or unexpected frame. The data between command and
			// CRC is copied into baData and len is set to its size. A reply whose first data byte
			// is non-zero fails at once, except the firmware version reply. A timeout or an empty
			// read ends the wait without another attempt.
			int i;
			for (i=0; i<BSC.RETRY; i++)
			{							
				len = 256;
				baBuf.Initialize();

				if (comport.Receive (ref baBuf, ref len, 800) == false)
					return false;
			
				if ( len == 0 )
					return false;

				/*--------------------------------------------*/
				/*  check validity of trame					 */
				/*--------------------------------------------*/
				if ((CheckTrame(ref baBuf, len) == true ) && ( baBuf[2] == cCmd ))
				{
					if ( (RES.FIRMWARE_VERSION != cCmd) && (baBuf[3] !=0) )
					{
						return false;
					}

					// Data size is the length byte minus 4 (the length byte, the command and two
					// CRC bytes): length 6 gives 2 data bytes from index 3.
					uint dataLen = (uint)baBuf[1] - 4;
					Array.Copy( baBuf, 3, baData,0,(int)dataLen);
					len = dataLen;
					return true;
				}
				else
				{
					if (BSC.RETRY > 0)						// asking for retransmission
					{
						len = FormatTrame(ref baBuf, BSC.NACK, null, 0);
						if (comport.Send(ref baBuf, len) == 0)
							return false;
					}
				}
			}
			return false;
		}

		/*-------------------------------------------------------------------*/
		/*  Send a frame to the connected device and wait for the NACK		*/
		/*-------------------------------------------------------------------*/
		private bool PutRequest(byte cCmd, ref byte[] baData, uint iLen)
		{
			// Sends a framed request and waits for the module's ACK, with up to three sends. An
			// ACK returns true and a NACK resends at once. No acknowledgement within WaitForACK's
			// 500 ms waits 20 ms and resends, and after the third send any failure returns false.
			// On an IP link without acknowledgements the result is true right after the send.
			byte[] baBuf = new byte[256];

			for (int i=0; i<3; i++)
			{
				uint len = FormatTrame(ref baBuf, cCmd, baData, iLen);
			
				if ( comport.Send(ref baBuf, len)==0 ) 
					return false;

                if ((comport is IP2Serial) && !(((IP2Serial)comport).AcksEnabled))
                    return true;

				byte[] baRead = new byte[256];//MAX_BUFF

				if ( WaitForACK(ref baRead) == false )
				{
					if (i == 2) return false;

					// For command 0 a missing acknowledgement counts as success and no second send
					// is made.
					if ( cCmd == 0 ) return true;

					Thread.Sleep(20);
				}
				else
				{
					if (baRead.Length > 2 && BSC.ACK == baRead[2])
						return true;
				}
			}
			return false;
		}

		/*-------------------------------------------------------------------*/
		/*  Wait for response from connected device, return validated datas	*/
		/*-------------------------------------------------------------------*/
		private bool GetResponse(byte cCmd, ref byte[] baData, ref uint len, long lTimeOutFrame)
		{
			// Waits for a reply and acknowledges it. Radio frames (REQ.RECEIVED_FRAME,
			// RECEIVED_FRAME_POLLING) go through WaitForFrame with lTimeOutFrame; any other code
			// goes through WaitForResponse, which uses its own 800 ms instead. Unless the IP link
			// has acknowledgements off, an ACK frame is sent, and that send must succeed for true.
			byte[] baBuf = new byte[256];
			uint responseLen=0;

			if( cCmd == REQ.RECEIVED_FRAME || cCmd == REQ.RECEIVED_FRAME_POLLING)
			{
				if ( WaitForFrame( ref baBuf, ref baData, ref len, lTimeOutFrame)==true)
				{

					if ((comport is IP2Serial) && !(((IP2Serial)comport).AcksEnabled))
                        return true;

                    responseLen = FormatTrame(ref baBuf, BSC.ACK, null, 0);
					if ( 0 < comport.Send( ref baBuf, responseLen ) )
						return true;
				}
			}
			else if (WaitForResponse(ref baBuf, cCmd, ref baData, ref len))
			{
				if ((comport is IP2Serial) && !(((IP2Serial)comport).AcksEnabled))
					return true;

                responseLen = FormatTrame(ref baBuf, BSC.ACK, null, 0);
                if (0 < comport.Send(ref baBuf, responseLen))
                    return true;
            }
			return false;
        }

		/// <summary>
		/// Like GetResponse, but radio frames, including RES.SERVICE_RESPONSE, go through
		/// WaitForFrameService, and the ACK is sent on every transport.
		/// </summary>
		private bool GetResponseService(byte cCmd, ref byte[] baData, ref uint len, long lTimeOutFrame)
		{
			byte[] baBuf = new byte[256];
			uint responseLen=0;

			if( cCmd == REQ.RECEIVED_FRAME || cCmd==RES.SERVICE_RESPONSE || cCmd==REQ.RECEIVED_FRAME_POLLING )
			{
				if ( WaitForFrameService( ref baBuf, ref baData, ref len, lTimeOutFrame)==true)
				{
                    responseLen = FormatTrame(ref baBuf, BSC.ACK, null, 0);
					if ( 0 < comport.Send( ref baBuf, responseLen ) )
						return true;
				}
			}
			else if (WaitForResponse(ref baBuf, cCmd, ref baData, ref len))
			{
                responseLen = FormatTrame(ref baBuf, BSC.ACK, null, 0);
                if (0 < comport.Send(ref baBuf, responseLen))
                    return true;
            }
            return false;
        }

		/*-------------------------------------------------------------------*/
		/*  Wait for acknowledgment or fail									*/
		/*-------------------------------------------------------------------*/
		private bool WaitForACK(ref byte[] baBuf)
		{
            // Reads up to 6 bytes for 500 ms and accepts only a valid 6-byte frame whose command
            // is ACK or NACK; the caller tells the two apart by baBuf[2].
            uint iSize = 6;

            if (comport.Receive(ref baBuf, ref iSize, 500) == false)
                return false;

            if ((iSize > 0) && CheckTrame(ref baBuf, iSize))
            {
                if (iSize != 6)
                    return false;

                if ((baBuf[2] != BSC.ACK) && (baBuf[2] != BSC.NACK))
                    return false;

                return true;
            }
            
            return false;
		}

		/*-------------------------------------------------------------------*/
		/*  Verify a frame													*/
		/*-------------------------------------------------------------------*/
		private bool CheckTrame(ref byte[] baBuf, uint iSize )
		{
			/*-------------------------------------------------------------------*/
			/*  short frame, that have no data field modifiation is impossible	*/
			/*-------------------------------------------------------------------*/
			if (( iSize< 6) || (iSize > 256))
				return false;

			/*-------------------------------------------------------------------*/
			/*  invalid frame length												*/
			/*-------------------------------------------------------------------*/
			ushort length = (ushort)baBuf[1];
			// Validates a received frame against FormatTrame's layout. It needs 6 to 256 bytes and
			// a length byte of at least 4 and no more than the bytes read minus STX and ETX. It
			// also needs STX first, ETX right after the part the length covers, and a matching CRC
			// over the length byte, command and data. Extra bytes after ETX are accepted.
			if ( length > iSize-2)
				return false;

			/*-------------------------------------------------------------------*/
			/*  length must at least cover the command byte and the CRC			*/
			/*-------------------------------------------------------------------*/
			if ( length < 4 )
				return false;

			/*-------------------------------------------------------------------*/
			/*  no ETX or STX													*/
			/*-------------------------------------------------------------------*/
			if ((baBuf[0]!=BSC.STX) || ( baBuf[length+1]!= BSC.ETX))
				return false;

			/*-------------------------------------------------------------------*/
			/*  wrong CRC														*/
			/*-------------------------------------------------------------------*/
			ushort CRC = ComputeCRC(ref baBuf, 1, (uint)length-2);
			// The CRC low byte sits at index length-1 and the high byte at index length, just
			// before ETX.
			if ((baBuf[1+length-2] != (CRC&0x00FF))||(baBuf[length-2+2] != (CRC>>8)))
				return false;

			return true;
		
		} // CheckTrame
		
		/// <summary>
		/// Waits up to lTimeOutFrame per attempt for a radio frame. Frames with command 0x30, 0x32
		/// or 0x82 have their data copied to baData and succeed. A 0x31 frame is acknowledged and
		/// ends the wait with false. Invalid frames and other commands are NACKed and waited for
		/// again, up to BSC.RETRY times. The caller sends the ACK for a successful frame.
		/// </summary>
		internal bool WaitForFrame(ref byte[] baBuf, ref byte[] baData, ref uint iLen, long lTimeOutFrame) 
		{
			uint len=0;

			for (int i=0; i<BSC.RETRY; i++)
			{
				/*-------------------------------------------------------------------*/
				/*  no response																*/
				/*-------------------------------------------------------------------*/
				iLen = 256;
				if (comport.Receive (ref baBuf, ref iLen, lTimeOutFrame) == false)
					return false;

				if ( iLen == 0 )
					return false;

				/*-------------------------------------------------------------------*/
				/*  check trame's validity									*/
				/*-------------------------------------------------------------------*/
				if (CheckTrame(ref baBuf,iLen) == true)
				{
					if ((baBuf[2] == 0x30) || (baBuf[2] == 0x32))
					{
						ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
						Array.Copy( baBuf, 3, baData, 0, iNewLen );
						iLen = iNewLen;
						return true;
					}
					else if (baBuf[2] == 0x31)
					{
						// The 0x31 frame is acknowledged here because the false result keeps the
						// caller from sending its own ACK.
						len = FormatTrame(ref baBuf, BSC.ACK, null,0);
						comport.Send(ref baBuf, len);
                        return false;
					}
					else if( baBuf[2] == 0x82)
					{
						ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
						Array.Copy( baBuf, 3, baData, 0, iNewLen );
						iLen = iNewLen;
						return true;
					}
				}
				
				/*-------------------------------------------------------------------*/
				/*  frame error, asked for retransmission							*/
				/*-------------------------------------------------------------------*/
				if (BSC.RETRY > 0)
				{
					// The buffer is replaced by a full-size array: it takes the 6-byte NACK, then
					// the next frame. baBuf is passed by reference, so the caller's array is replaced too.
					baBuf = new byte [256];
					len = FormatTrame(ref baBuf, BSC.NACK, null,0);
					if (comport.Send(ref baBuf, len) == 0)
						return false;
				}
            }
            return false;
		}

		/// <summary>
		/// Like WaitForFrame, except that 0x38 frames, and 0x31 frames whose first two data bytes
		/// are 01 02, are acknowledged and skipped while the wait goes on. Any other 0x31 frame
		/// ends with false after its ACK. Invalid frames are NACKed, and any frame that is neither
		/// accepted nor skipped ends the wait with false unless a skipped frame came earlier in the
		/// same round. When a round uses up its attempts after a skip, a new round starts.
		/// </summary>
		internal bool WaitForFrameService(ref byte[] baBuf, ref byte[] baData, ref uint iLen, long lTimeOutFrame)
		{
			uint len=0;
			bool bServiceResponse=true;
			while(bServiceResponse)
			{
				bServiceResponse = false;
				for (int i=0; i<BSC.RETRY; i++)
				{
					/*-------------------------------------------------------------------*/
					/*  no response																*/
					/*-------------------------------------------------------------------*/
					iLen = 256;
					if (comport.Receive (ref baBuf, ref iLen, lTimeOutFrame) == false)
						return false;

					if ( iLen == 0 )
						return false;

					/*-------------------------------------------------------------------*/
					/*  check trame's validity									*/
					/*-------------------------------------------------------------------*/
					if (CheckTrame(ref baBuf,iLen) == true)
					{
						if ((baBuf[2] == 0x30) || (baBuf[2] == 0x32))
						{
							ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
							Array.Copy( baBuf, 3, baData, 0, iNewLen );
							iLen = iNewLen;
							return true;
						}
						else if(baBuf[2]==0x38)
						{
							bServiceResponse = true;
							len = FormatTrame(ref baBuf, BSC.ACK, null,0);
							comport.Send(ref baBuf, len);
						}
						else if (baBuf[2] == 0x31)
						{
							bServiceResponse=(baBuf[3]==0x01 && baBuf[4]==0x02);
							len = FormatTrame(ref baBuf, BSC.ACK, null,0);
							comport.Send(ref baBuf, len);
							if(!bServiceResponse)
								return false;
						}
						else if( baBuf[2] == 0x82)
						{
							ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
							Array.Copy( baBuf, 3, baData, 0, iNewLen );
							iLen = iNewLen;
							return true;
						}
					}
					else
					{
						len = FormatTrame(ref baBuf, BSC.NACK, null,0);
						comport.Send(ref baBuf, len);
					}
					/*-------------------------------------------------------------------*/
					/*  frame error, asked for retransmission							*/
					/*-------------------------------------------------------------------*/
					if (BSC.RETRY > 0 && !bServiceResponse)
						return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Dispatches by expected code: radio frames through WaitForFrame, fragmented replies
		/// (REQ.RECEIVED_MULTIFRAME, Receive_Broadcast) through WaitForPacket, and anything else
		/// through WaitForResponse. Each success is acknowledged with an ACK on every transport,
		/// and a failed send makes the result false.
		/// </summary>
		private bool GetPacket(byte cCmd, ref byte[] baData, ref uint iLen, long lTimeOutFrame)
		{
			uint length = 0;
			byte[] buffer = new byte[256];

			if (cCmd == REQ.RECEIVED_FRAME || cCmd == REQ.RECEIVED_FRAME_POLLING)
			{
				if ( WaitForFrame(ref buffer, ref baData, ref iLen, lTimeOutFrame)==false)
					return false;
		
				length = FormatTrame(ref buffer, BSC.ACK, null,0);
				if ( comport.Send(ref buffer, length)==0 )
					return false;
			}
			else if (cCmd == REQ.RECEIVED_MULTIFRAME || cCmd==REQ.Receive_Broadcast)
			{
				if ( WaitForPacket(ref buffer, ref baData, ref iLen, lTimeOutFrame)==false)
					return false;

				byte[] data = new byte[256];
				length = FormatTrame(ref data, BSC.ACK, null,0);
				if ( comport.Send(ref data, length)==0 )
					return false;
			}
			else if (WaitForResponse(ref buffer, cCmd, ref baData, ref iLen)==true)
			{
				length = FormatTrame(ref buffer, BSC.ACK, null,0);
				if ( comport.Send(ref buffer, length)==0 )
					return false;
			}
			else return false;

			return true;
        }

		/// <summary>
		/// Receives one packet of a possibly fragmented reply, waiting five times lTimeOutFrame.
		/// baData must have at least 260 entries: the payload goes at the start, and four trailer
		/// bytes at 256-259 describe it. Entry 259 is the last-packet flag that RadioPacket and
		/// RadioBroadcast loop on.
		/// </summary>
		private bool WaitForPacket(ref byte[] baBuf, ref byte[] baData, ref uint iLen, long lTimeOutFrame)
		{
			uint len=0;

			for (int i=0; i<BSC.RETRY; i++)
			{
				/*-------------------------------------------------------------------*/
				/*  no response																*/
				/*-------------------------------------------------------------------*/
				iLen = 256;
				if (comport.Receive (ref baBuf, ref iLen, lTimeOutFrame*5) == false)
					return false;

				if ( iLen == 0 )
					return false;

				/*-------------------------------------------------------------------*/
				/*  check trame's validity									*/
				/*-------------------------------------------------------------------*/
				if (CheckTrame(ref baBuf,iLen) == true)
				{
					if ((baBuf[2] == 0x30)||(baBuf[2] == 0x32))
					{
						ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
						Array.Copy( baBuf, 3, baData, 0, iNewLen );
						iLen = iNewLen;

						// A plain 0x30 or 0x32 frame is a complete reply; the trailer marks it as
						// fragment 0 with the last-packet flag set, so the caller's loop ends
						// after it.
						baData[256] = 0x30;
						baData[257] = 0x00;
						baData[258] = 0x01;
						baData[259] = 0x01;

						return true;
					}
					else if ((baBuf[2] == 0x36)||(baBuf[2] == 0x34))
					{
						// Fragment frames carry three header bytes after the command, so the
						// payload starts at frame index 6 and is the data length minus 3; length
						// byte 10 gives 6 data bytes, of which 3 are payload.
						ushort iHeader = 3;							// fragmentation byte + fragmentation # 
						ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
						if (iNewLen < iHeader)
							return false;
						ushort iLenPacket= (ushort)(iNewLen - iHeader);

						Array.Copy( baBuf, 6, baData, 0, iLenPacket );
						iLen = iLenPacket;

						// The trailer keeps the command and the three header bytes, so baData[259]
						// is the third header byte, which the callers treat as the last-fragment
						// flag.
						baData[256] = baBuf[2];
						baData[257] = baBuf[3];
						baData[258] = baBuf[4];
						baData[259] = baBuf[5];
						return true;
					}
					else if (baBuf[2] == 0x31)
					{
						len = FormatTrame(ref baBuf, BSC.ACK, null,0);
						comport.Send(ref baBuf, len);
						return false;
					}
					else return false;
				}
				
				/*-------------------------------------------------------------------*/
				/*  frame error, asked for retransmission							*/
				/*-------------------------------------------------------------------*/
				if (BSC.RETRY > 0)
				{
					len = FormatTrame(ref baBuf, BSC.NACK, null,0);
					if (comport.Send(ref baBuf, len) == 0)
						return false;
				}
            }

			return false;
		}

		/// <summary>
		/// Static, so subscribers receive events from every WavePort instance; WaitForAlarm raises
		/// it for 0x40 and 0x91 frames, and WatchLink for device types 50 and 51.
		/// </summary>
		static public event RenvetraEventHandler RadioEvent;

		/// <summary>
		/// Reads one unrequested frame, waiting lTimeOutFrame, and turns it into a result for
		/// WatchLink. A radio data frame (0x30 or 0x32) is split into address and data. It yields
		/// an SDP object when the data starts with f3, and otherwise true, so that WatchLink
		/// dispatches by device type. 0x31, 0x82, 0x3A and 0x79 frames can give SDPEvent objects,
		/// 0x40 and 0x91 raise RadioEvent and return null, and timeouts, invalid frames or other
		/// commands return null. Frames that produce a result are acknowledged before returning.
		/// </summary>
		internal object WaitForAlarm(ref string address, ref string dataAlarm, long lTimeOutFrame)
		{
			// radio
            if (usingWindowsService)
            {
                // In service mode no frames arrive here; the one-second sleep keeps a polling
                // caller from looping without pause.
                lock (cService)
                {
                    // there is no alarm callback
                    Thread.Sleep(1000);
                    return null;
                }
            }

			if ( comport.IsOpen() == false)
				return null;

			byte[] baBuf = new byte[256];
			byte[] alarmBuf = new byte[256];

			uint lLen=0;
			uint lAnswerLen = 0; 

			// radio
			lLen = 256;
			if (comport.Receive (ref baBuf, ref lLen, lTimeOutFrame) == false)
				return null;

			if ( lLen == 0 )
				return null;

			/*-------------------------------------------------------------------*/
			/*  test le protocole avec la WavePort								*/
			/*-------------------------------------------------------------------*/
			if (CheckTrame(ref baBuf,lLen) == true)
			{
				if ((baBuf[2] == 0x30)||(baBuf[2] == 0x32))
				{
					// compute the received length = frame length - prefix - checksum
					ushort iNewLen = (ushort)((ushort)baBuf[1] - 4);
					Array.Copy( baBuf, 3, alarmBuf, 0, iNewLen );
					lLen = iNewLen;
					
					//retrieve alarm status: length, data
					string strValue = Serial.binToString(alarmBuf, lLen, 0);
					
					// Confirm to radio sender
					lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null,0);
					comport.Send(ref baBuf, lAnswerLen);

					//parce qu'il existe d'autres données Alarme que la trame avec l'entete ci-dessous
					if (lLen > 6)
					{
						// The first 12 hex characters are the sender address and the rest is the
						// alarm data.
						address =strValue.Substring(0,12);
						dataAlarm = strValue.Substring(12);
						// Data starting f3 00 is an SDP event, and f3 00 04 05 in particular a
						// search result; f3 followed by any other byte is an SDP error.
						if (dataAlarm.Substring(0, 2).ToLower().Equals("f3"))
						{
							if (dataAlarm.Substring(2, 2).Equals("00"))
							{
								if (dataAlarm.Substring(4, 2).Equals("04") && dataAlarm.Substring(6, 2).Equals("05"))
									return new SDPSearch(address, dataAlarm);
								return new SDPEvent(address + "=" + dataAlarm);
							}
							return new SDPError(address, dataAlarm);
						}
					}
					else
					{
						address = null;
						dataAlarm = null;
					}
				
					// A boxed true tells WatchLink to route address and dataAlarm by device type.
					return true;

				}
				else if (baBuf[2] == 0x31)
				{
					SDPEvent evt = new SDPEvent(baBuf, (ushort)lLen);

					bool bWellKnown = false;
					// Only a byte 4 of 01 turns a 0x31 frame into an event; other 0x31 frames are
					// acknowledged and give null.
					if (baBuf[4] == 0x01)
					{
						evt = new SDPEvent("radio communication error");
						bWellKnown = true;
					}

					lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null,0);
					comport.Send(ref baBuf, lAnswerLen);
				
					if (bWellKnown)
						return evt;
				}
				else if (0x82 == baBuf[2])
				{
					// Only 0x82 frames with f3 at index 9 are handled; any other 0x82 frame is
					// left unacknowledged and gives null.
					if (0xF3 == baBuf[9])
					{
						Array.Copy( baBuf,0,alarmBuf,0,(int)lLen);

						// Confirm to radio sender
						lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null,0);
						comport.Send(ref baBuf, lAnswerLen);
						return SDPEvent.CreateRemoteEvent(alarmBuf, (ushort)lLen);
					}
				}
				else if (0x3A == baBuf[2])
				{
					Array.Copy(baBuf, 0, alarmBuf, 0, (int)lLen);

					// Confirm to radio sender
					lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null, 0);
					comport.Send(ref baBuf, lAnswerLen);
					return SDPEvent.CreateRoutingEvent(alarmBuf, (ushort)lLen);
				}
				else if (0x79 == baBuf[2])
				{
					Array.Copy(baBuf, 0, alarmBuf, 0, (int)lLen);

					// Confirm to radio sender
					lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null, 0);
					comport.Send(ref baBuf, lAnswerLen);
					return SDPEvent.CreateLocalEvent(alarmBuf, (ushort)lLen);
				}
				else if (0x40 == baBuf[2])
				{
					Array.Copy( baBuf,0,alarmBuf,0,(int)lLen);

					// Confirm to radio sender
					lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null,0);
					comport.Send(ref baBuf, lAnswerLen);

					byte []copyBuf = new byte[lLen];
					Array.Copy(alarmBuf, 0, copyBuf, 0, (int)lLen);
					// copyBuf is sized to the bytes received, the raw frame with its header and
					// CRC included.
					if ( RadioEvent != null )
					{
						RenvetraEvent wEvt = new RenvetraEvent(0x40, copyBuf);
						// Invokes the delegates.
						RadioEvent(this, wEvt);
					}


					return null;
				}
				else if (0x91 == baBuf[2])
				{
					Array.Copy( baBuf,0,alarmBuf,0,(int)lLen);

					// Confirm to radio sender
					lAnswerLen = FormatTrame(ref baBuf, BSC.ACK, null,0);
					comport.Send(ref baBuf, lAnswerLen);

					byte []copyBuf = new byte[lLen];
					Array.Copy(alarmBuf, 0, copyBuf, 0, (int) lLen);

					if ( RadioEvent != null )
					{
						RenvetraEvent wEvt = new RenvetraEvent(0x91, copyBuf);
						// Invokes the delegates.
						RadioEvent(this, wEvt);
					}

					return null;
				}				
			}

			return null;
		}

		/// <summary>
		/// Blocks until this thread owns the process-wide link mutex; each call needs a matching
		/// ReleaseLink on the same thread, on error paths too.
		/// </summary>
		internal void GetLink()
		{
			comMutex.WaitOne();
			m_nTokens ++;
		}

		/// <summary>
		/// Releasing a mutex the current thread does not own throws ApplicationException, so
		/// ReleaseLink must follow a GetLink on the same thread.
		/// </summary>
		internal void ReleaseLink()
		{
			comMutex.ReleaseMutex();
			m_nTokens --;
		}

		/// <summary>
		/// Gets the size of the attribute. May be specified as size="xx,radioCode=yy"
		/// </summary>
		/// <param name="configByte"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		private int GetSizeAttribute ( System.Xml.XmlElement configByte, ref System.Xml.XmlElement draft )
		{
			// Returns the byte size of a parameter. A plain size is a decimal number. A size
			// containing a comma holds entries keyed by the module type code (characters 2-3 of
			// draft's Address) followed by "=": "2,1B=4" gives 4 for an address whose characters
			// 2-3 are "1B". A missing Address or key writes Error and returns -1, and the part
			// before the first comma is not used as a fallback. The key match is case-sensitive,
			// and the value is read from three characters after the key's start, so keys are two
			// characters long.
			string sizeAttribute = configByte.GetAttribute("size");
			if ( sizeAttribute.IndexOf(",") > 0)
			{
				string offsetAttr = configByte.GetAttribute("offset");
				string errorValue = ErrorEnum.XML_ParamUndefined + "module address - offset"+ offsetAttr;

				string radioAddress = draft.GetAttribute("Address");
				if ( radioAddress == null || radioAddress.Length == 0 )
				{
					draft.SetAttribute("Error", errorValue );
					return -1;
				}

				radioAddress = radioAddress.Substring(2, 2) + "=";
				int iEndIndex = sizeAttribute.IndexOf(radioAddress);
				if ( iEndIndex < 0 )
				{
					draft.SetAttribute("Error", errorValue );
					return -1;
				}
					
				// Computing the end index of the argument
				int iEndArg = sizeAttribute.IndexOf(",", iEndIndex + 3 );
				// The value runs to the next comma or to the end of the attribute.
				if ( iEndArg == -1 )
					iEndArg = sizeAttribute.Length;

				if ( iEndArg > iEndIndex )
				{
					// get all remaining chars except ","
					return Convert.ToInt16(sizeAttribute.Substring(iEndIndex + 3, iEndArg - iEndIndex - 3 ), 10);
				}
				else
				{
					draft.SetAttribute("Error",errorValue );
					return -1;
				}
			}		

			return Convert.ToInt16(configByte.GetAttribute("size"),10); 
		}

		/// <summary>
		/// Decodes draft's Receive attribute using the byte children of the first element child of
		/// configElement. The reply holds a prefix and count (4 hex characters), then for each
		/// parameter its offset, size and 2*size value characters, and every header must match the
		/// configured offset and size. Values become attributes named by the byte ids: Bits through
		/// bitsToElement, 6-byte values as a date or an address, and the rest through decodeHexa. A
		/// definition without children succeeds at once.
		/// </summary>
		private bool GetAnalyse(System.Xml.XmlElement configElement, ref System.Xml.XmlElement draft)
		{
			if (configElement.ChildNodes.Count == 0)
			 	return true;

			try
			{

				string strResponse = draft.GetAttribute("Receive");
				string strPrefix = strResponse.Substring(0,2);
				string strNbreParam = strResponse.Substring(2,2);

				int iPos = 4;					// skip the prefix and the number of parameters in the frame
				short iParamNbre = 0;
				bool bSuccess = true;

				foreach(XmlNode Node in configElement.ChildNodes) 
				{
					iParamNbre ++;
					if (XmlNodeType.Element == Node.NodeType)
					{
						XmlElement e = (XmlElement)Node;

						foreach(XmlNode child in e.ChildNodes) 
						{
							XmlElement enfant = (XmlElement)child;
							string parameterOffset = enfant.GetAttribute("offset");

							XmlElement paramXML = (XmlElement)Serial.SelectSingleNode(doc, "//byte[@offset='" + parameterOffset + "']");
							if (paramXML == null)
							{
								draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + parameterOffset );
								return false;
							}

							// get the byte length from the xml conf file
							int iSize = GetSizeAttribute(paramXML, ref draft); 
							if (iSize< 0)
								return false;

							string strType = paramXML.GetAttribute("type");
							string strValue = null;
							string strError = null;

							// On extrait la valeur HEXA pour la traiter
							if (strResponse.Length < iPos + 4 + 2 * iSize)
							{
								draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "response");
								return false;
							}

							string bytePosition = "";
							bytePosition = strResponse.Substring(iPos,4);

							// The expected header is the offset followed by the size in two hex
							// digits: offset 05 with size 2 expects "0502", compared ignoring
							// case.
							string strComparedValue = Convert.ToString(iSize, 16);
							if (strComparedValue.Length < 2 )
							strComparedValue = parameterOffset + "0" + strComparedValue;
							else
								strComparedValue = parameterOffset + strComparedValue;

							if(!strComparedValue.ToLower().Equals(bytePosition.ToLower()))
							{
								draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + paramXML.GetAttribute("id") + " offset=" + parameterOffset);
								return false;
							}

							// With Receive "0102" "0501" "0a" "0602" "0190", offset 05 yields "0a"
							// = 10 and offset 06 yields "0190" = 400, iPos moving from 4 to 10 to
							// 18.
							strValue = strResponse.Substring(iPos+4,iSize*2);
							if (strType != null && strType.Equals("Bits"))
							{
								short sValue = Convert.ToInt16(strValue, 16);
								if (!bitsToElement(sValue, ref draft, parameterOffset))
								{
									draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + paramXML.GetAttribute("id") + " offset=" + parameterOffset );
									return false;
								}
							}
							else
							{
								// we get the lsb > msb bool value to decode the response to send
								bool bLSBFirst = false;		// LSB last
								// Multi-byte values are taken low byte first when the byte's Lsb
								// attribute is "all" or contains the module type code of the
								// address.
								if (iSize > 1)
								{
									string strAddress = draft.GetAttribute("Address");
									string strLsb = paramXML.GetAttribute("Lsb");
									if (strLsb.Equals("all") ||(strLsb.IndexOf(strAddress.Substring(2,2)) > -1))
										bLSBFirst = true;
								}

	
								if (!decodeHexa ( ref strValue, iSize, strType, ref strError, bLSBFirst ))
								{
									string id = paramXML.GetAttribute("id");

									// decodeHexa has no 6-byte case, so 6-byte values always
									// arrive here. An empty or "Date" type is decoded with
									// decodeDate into "dd/MM/yyyy HH:mm" plus weekday attributes,
									// and "Address" is kept as hex text.
									if( 6 == iSize )
									{
										if ((strType == null) || (strType.Length == 0) || (strType.Equals("Date")) )
										{		
											DateTime dateRecieved = DateTime.Now;
											short dayOfWeek = 0;
											if(decodeDate(strValue,ref dateRecieved, ref dayOfWeek))
											{
												draft.SetAttribute(id, dateRecieved.ToString("dd/MM/yyyy HH:mm"));
												draft.SetAttribute(id + "_DayOfWeek", dateRecieved.DayOfWeek.ToString());
												draft.SetAttribute(id + "_DayNumber", Convert.ToString(dayOfWeek,10) );		
											}
											else
											{
												draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
												draft.SetAttribute(id, strValue);
												draft.SetAttribute(id + "_DayNumber", "");
												draft.SetAttribute(id + "_DayOfWeek", "");
												bSuccess = false;
											}
										}
										else if( strType.Equals("Address"))
										{
											draft.SetAttribute(id, strValue);
										}
									}
									else
									{
										// For other sizes, decodeHexa's error text is recorded and
										// decoding carries on with the next parameter.
										draft.SetAttribute("Error", strError);
										bSuccess = false;
									}
								}
								else
									draft.SetAttribute(paramXML.GetAttribute("id"), strValue);
							}

							// Moves past the 4-character header and the value.
							iPos += 4 + iSize * 2;

						} // foreach(XmlNode child in e.ChildNodes) 
						
					
						if (bSuccess)
						{
							// Remove the cmd, and send as it is not useful to the upper level
							draft.RemoveAttribute("Send");
							draft.RemoveAttribute("Receive");
							// On à plus besoin de l'attribut adress, il sera remis par le upper level
							draft.RemoveAttribute("Address");
						}
						// The method returns after the first element child, so any later children
						// of configElement are not decoded.
						return bSuccess;
					}

				} // foreach(XmlNode Node in configElement.ChildNodes) 
			}
			catch (Exception excpt)
			{
				draft.SetAttribute("Error", excpt.Message + "| " + excpt.Source + "| " + excpt.StackTrace);
				return false;
			}

			// Reached when configElement has child nodes but none of them is an element.
			draft.SetAttribute("Error", ErrorEnum.XML_GetInvalid + configElement.Name);

			return false;
		}

		/// <summary>
		/// Processes the addition to be included in the frame to be sent.
		/// </summary>
		/// <param name="offset">Offset of the processed parameter</param>
		/// <param name="draft">XMLElement draft doccument that will contain the reception status</param>
		/// <param name="trame">The byte array containing the frame to be sent</param>
		/// <param name="bSend">on "set" operation it will be used to analyze the frame to send</param>
		/// <returns></returns>
		private bool AppendByteToSend(string offset, ref XmlElement draft, ref string trame, bool bSend)
		{
			// get the setting offset
			XmlElement paramXML = (XmlElement)Serial.SelectSingleNode(doc, "//byte[@offset='" + offset + "']");
			// Appends one parameter to a Get or Set frame. For Get (bSend false) only the offset
			// and size are added. For Set the value from draft is encoded as well: Bits fields
			// through elementToBits, and others through encodeHexa with the byte order taken from
			// the Lsb attribute. A value missing from draft always fails, after the configured
			// current or default value has been decoded into draft.
			if (paramXML == null)
				return Error(ref draft, ErrorEnum.XML_ParamInvalid + offset );

			string idParam = paramXML.GetAttribute("id");
			if ( idParam == null )
				return Error(ref draft, ErrorEnum.XML_GetInvalid + offset );

			// Evaluate the number of bytes that will be send
			int iParamSize = GetSizeAttribute(paramXML, ref draft);
			if (iParamSize< 0)
				return false;
			
			// we convert the numerical length into a HEXA text representation			
			string hexaDataLenght = Convert.ToString(iParamSize, 16);
			// The size becomes two hex digits (1 gives "01", 32 gives "20") and is parsed back
			// into iParamSizeHexa, which equals iParamSize.
			if ( 2 != hexaDataLenght.Length )
				hexaDataLenght = "0" + hexaDataLenght;

			int iParamSizeHexa = Convert.ToInt16(hexaDataLenght,16);

			// Searching for a param of type bit
			string strType = paramXML.GetAttribute("type");

			string strValue = null;	

			if (!bSend)
			{
				trame += offset + hexaDataLenght;
				return true;
			}

			// A bit type field : we compute the short value accordingly
			if (strType != null && strType.Length>0 && strType.Equals("Bits"))
			{
				short value=0;

				if (elementToBits(draft, ref value, paramXML))
				{
					// The bits value is written as hex with at least two digits.
					strValue = Convert.ToString(value, 16);
					if (strValue.Length < 2 )
						strValue = "0" + strValue;

					trame += offset + hexaDataLenght + strValue;
					return true;
				}

				draft.SetAttribute("Error", ErrorEnum.XML_GetInvalid + idParam + "#" + offset); 
				return false;
			}

			// Retrieving the param in the XML draft
			string arValue = null;

			// Values are looked up on draft by the byte definition's id attribute.
			strValue = draft.GetAttribute(idParam);
			if (strValue == null || strValue.Length == 0)
			{
				// Param not specified or empty, we take the default value from the .xml
				string setDefaultValue;

				// Retreive the .pvx current value 
				// if "current" is set, we use it instead of the 
				// default value of the .cfg file
				setDefaultValue = paramXML.GetAttribute("current");

				// if the parameter has no "current" set
				// Retreive the .cfg value
				if (setDefaultValue == null || setDefaultValue.Length == 0)
					setDefaultValue = paramXML.GetAttribute("default");

				// current, set by SetCurrentValue, takes precedence over default. The decoded
				// value is put on draft so the caller can see what would have been used, but the
				// parameter still counts as failed.
				if (decodeHexa(ref setDefaultValue, iParamSizeHexa, strType, ref arValue, false ))
					draft.SetAttribute(idParam, setDefaultValue);

				return Error(ref draft, ErrorEnum.XML_GetInvalid + idParam + "#" + offset); 
			}

			// How many bytes have to be ordered from msb to lsb ?
			// It could be all of them or only one
			bool bLSBFirst = false;								

			// Byte order only matters for multi-byte values. Lsb is either "all" or a
			// comma-separated list of module type codes compared, ignoring case, with characters
			// 2-3 of draft's Address; Lsb "0a,1B" matches an address whose characters 2-3 are
			// "1b".
			if (iParamSizeHexa > 1)
			{
				string strAddress = null;				// filled in the case of a Lsb (bytes stored 16bits in LSB first )
				string strLsb = paramXML.GetAttribute("Lsb");

				if (strLsb != null && strLsb.Length>0)
				{
					if (strLsb.ToLower().Equals("all"))
					{
						bLSBFirst = true;
					}
					else
					{
						// get the radio address for the test
						strAddress = draft.GetAttribute("Address");

						string strValueAddress = null;
						int startAddress=0;				
						// The loop checks every entry that ends with a comma; the entry after the
						// last comma is checked below.
						int endAddress=strLsb.IndexOf(",",startAddress);
						while (endAddress>0)
						{
							strValueAddress = strLsb.Substring(startAddress,endAddress-startAddress);
							if (strAddress.Substring(2,2).ToLower().Equals(strValueAddress.ToLower()))
							{
								// alert Lsb
								bLSBFirst = true;
								break;
							};
							startAddress = endAddress + 1;
							endAddress = strLsb.IndexOf(",",startAddress);
						}
						strValueAddress = strLsb.Substring(startAddress);
						if (strAddress.Substring(2,2).ToLower().Equals(strValueAddress.ToLower()))
						{
							// alert Lsb
							bLSBFirst = true;
						}
					}
				}
			}

			// encode the field from the real value (5.2 => "0190")
			if (!encodeHexa ( ref strValue, iParamSizeHexa, strType, ref arValue, bLSBFirst ))
			{
				draft.SetAttribute("Error", arValue); 
				return false;
			}

			trame += offset + hexaDataLenght + strValue;

			return true;
		}

		/// <summary>
		/// Decodes Hexa value into decimal value based on legnth and type
		/// </summary>
		/// <param name="strValue"></param>
		/// <param name="length"></param>
		/// <param name="type"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool decodeHexa ( ref string strValue, int length, string type, ref string error, bool bLSBFirst  )
		{
			// Converts a hex field to decimal text in place according to its size and type. 1 byte
			// handles type empty or Short. 2 bytes handle empty or Integer, and Custom is kept as
			// hex. 4 bytes handle empty or Long and IEEEFloat, and any other type is kept as hex.
			// 32 bytes stay unchanged. Other sizes, 6 included, return false without setting
			// error, and GetAnalyse relies on that for dates and addresses. Size 2 "0190" gives
			// "400".
			if (1 == length)
			{
				if ((type == null) || (type.Length == 0) || (type.Equals("Short")) )
				{
					short iValue = Convert.ToInt16(strValue, 16);
					strValue = Convert.ToString(iValue, 10);
					return true;
				}
				else
					error = ErrorEnum.XML_GetInvalid;
			}
			else if (2 == length)
			{
				if ((type == null) || (type.Length == 0) || (type.Equals("Integer")) )
				{
					// bLSBFirst swaps the two bytes before parsing, so "9001" becomes "0190", that
					// is 400.
					if ( bLSBFirst )
					{
						string strLsb = strValue.Substring ( 0, 2);
						string strMsb = strValue.Substring ( 2, 2 );
						strValue = strMsb + strLsb;
					}

					int iValue = Convert.ToInt32(strValue, 16);
					strValue = Convert.ToString(iValue, 10);
					return true;
				}
                else if (type.Equals("Custom"))
					return true;
				else
					error = ErrorEnum.XML_ParamInvalid + "Hexa type";
			}
			else if (4 == length)
			{
				if ((type == null) || (type.Length == 0) || (type.Equals("Long")) )
				{
					// For 4 bytes the two 16-bit halves are swapped, not the four bytes:
					// "01900000" becomes "00000190".
					if ( bLSBFirst )
					{
						string strLsb = strValue.Substring ( 0, 4);
						string strMsb = strValue.Substring ( 4, 4 );
						strValue = strMsb + strLsb;
					}

					long iValue = Convert.ToInt64(strValue, 16);
					strValue = Convert.ToString(iValue, 10);
					return true;
				}
				else if (type.Equals("IEEEFloat"))
				{
					if ( bLSBFirst)
					{
						// The bytes are reversed and the 32-bit pattern is read back as a float:
						// "0000803f" becomes "3f800000", which is 1.
						strValue = strValue.Substring(6,2) + strValue.Substring(4,2) +
							strValue.Substring (2,2) + strValue.Substring(0,2) ;

						// Without LSB first, the hex text is returned unchanged.
						Int32 int32Value =  Convert.ToInt32(strValue,16);
						Single floatValue = BitConverter.ToSingle(BitConverter.GetBytes(int32Value), 0);

						strValue = floatValue.ToString();
					}
					return true;
				}
				else if ((type.Length != 0) || (type.Equals("Custom"))  )
				{
					// Non-empty types other than Long and IEEEFloat end up here and stay hex, with
					// their halves swapped like Long.
					if ( bLSBFirst )
					{
						string strLsb = strValue.Substring ( 0, 4);
						string strMsb = strValue.Substring ( 4, 4 );
						strValue = strMsb + strLsb;
					}
					return true;
				}
				else
					error = ErrorEnum.XML_ParamInvalid + "Hexa type";
			}
			else if (32 == length)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Converts a sensor reading in steps of 1/16 °C, where codes from 0xF000 up are negative,
		/// counted down from 0x10000. "0190" = 400 gives 25, and "ff38" = 65336 gives -(65536 -
		/// 65336) * 0.0625 = -12.5. "ffff" and "ffffffff" mean no sensor.
		/// </summary>
		public string decodeTemperature ( string Temperature )
		{
			// No sensor Reply (0xFF) : The sensor is missing or badly connected or badly configured
			if ( Temperature.ToLower().Equals("ffff") || Temperature.ToLower().Equals("ffffffff") )
				return "No Sensor";


			double result = 0;

			/// Transform the Hexa value to an integer one
			long tempRecieved = Convert.ToInt64(Temperature, 16);
			if (  tempRecieved >= 0xF000 )
			{
				result = (0x10000L  - tempRecieved) * 0.0625 * -1;
			}
			else
			{
				//temperature >=0 °C
				result = tempRecieved * 0.0625;
			}

			return result.ToString();		
		}

		/// <summary>
		/// Inverse of decodeTemperature: the value times 16, cut toward zero, kept to 16 bits and
		/// written as four hex digits; -12.5 gives -200, which masks to 0xff38.
		/// </summary>
		public string encodeTemperature( string temperature )
		{
			double result = Convert.ToDouble( temperature );
			int tempRecieved = (int)(result * 16);
			tempRecieved &= 0xFFFF;

			string strResult = Convert.ToString( tempRecieved, 16 );

			while ( strResult.Length < 4 )
				strResult = "0" + strResult;

			return strResult;
		}

		/// <summary>
		/// Decode une chaine en Hexa pour produire un double / Single
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public double decodeDouble ( string str )
		{
			// Parses the first 8 hex characters as four bytes in text order and reads them as a
			// little-endian float, so "0000803F" gives 1. Digits and A-F map to their nibbles, any
			// other character is treated as a lowercase letter, and text longer than 12 characters
			// overruns bytResult and throws.
			byte [] bytResult = new byte[12];
			// décomposition d'une paire en hexa (FF) byte en (0F) et (0F) bytes.
			for ( int i = 0; i < str.Length; i++)
			{
				bytResult[i] = (byte) str[i];
				if ((bytResult[i]>=0x30)&&(bytResult[i]<=0x39))
					bytResult[i] = (byte) (bytResult[i] - 0x30);
				else if ((bytResult[i]>=0x41)&&(bytResult[i]<=0x46))
					bytResult[i] = (byte) (bytResult[i] - 0x37);
				else
					bytResult[i] = (byte) (bytResult[i] - 0x57);
			}

			// On construit 4 bytes à partir du tableau de 12 bytes
			byte [] arrTrame = new byte[4];
			MemoryStream trame = new MemoryStream(arrTrame);

			trame.WriteByte((byte)(bytResult[0]*16 + bytResult[1]));
			trame.WriteByte((byte)(bytResult[2]*16 + bytResult[3]));
			trame.WriteByte((byte)(bytResult[4]*16 + bytResult[5]));
			trame.WriteByte((byte)(bytResult[6]*16 + bytResult[7]));

			trame.Position = 0; //start read at the beginning
			BinaryReader binReader = new BinaryReader(trame);

			return binReader.ReadSingle();

		}
		/// <summary>
		/// encode une valeur en Hexa IEEE 32 bits
		/// </summary>
		/// <param name="dblValue"></param>
		/// <returns></returns>
		public string encodeDouble ( string dblValue )
		{
			// Writes the value as a 32-bit float with BinaryWriter, which is little-endian, and
			// returns the four bytes as lowercase hex in memory order: "1" gives "0000803f", the
			// form decodeDouble reads back.
			byte [] bytResult = new byte[4];

			// On indique la valeure à coder en IEEE 32F (float...)
			MemoryStream trame = new MemoryStream(bytResult);
			BinaryWriter binWrite = new BinaryWriter(trame);
			binWrite.Write(Convert.ToSingle(dblValue));

			// Construction de la représentation hexa de la donnée
			int iTrame = 0;
			string strHexa = "";

			for ( ; iTrame <4; iTrame++)
			{
				int iByte = Convert.ToInt32( bytResult[iTrame].ToString(), 10 );
				string strByte = Convert.ToString( iByte, 16);
					
				while ( strByte.Length < 2 ) 
					strByte = "0" + strByte;

				strHexa += strByte;
			}

			return strHexa;
		}
		/// <summary>
		/// Transform hexa value in voltage or mA
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public string hexaToMeasure( bool bIs5Volts, string strValue )
		{
			// Scales a 12-bit converter count: the 5 V range as 5 * count / 4096, the current
			// range as 4 + 16 * count / 4096 mA. "0800" = 2048 gives 2.5 V or 12 mA. FFFF and EEEE
			// are returned as fixed texts instead of numbers.
			string result=null;

			if ( bIs5Volts )
			{
				if (strValue.ToUpper().Equals("FFFF"))
				{
					result = "+ 5.0 Volts";
				}
				else 
				{					
					long iValue = Convert.ToInt64(strValue, 16);
					//calcul de la valeur de la mesure réelle en fonction de ce que renvoi la carte (hexa)
					double dblCurrentMeasure = 5.0 * iValue/4096.0;
					//On retourne la valeur en décimale.
					result = Convert.ToString(dblCurrentMeasure);
				}
			}
			else 
			{
				if (strValue.ToUpper().Equals("FFFF"))
				{
					result = "+ 20.2 mA";
				}
				else if (strValue.ToUpper().Equals("EEEE"))
				{
					result = "- 3.8 mA";
				}else    
				{
					//on retourne une valeur hexa
					long iValue = Convert.ToInt64(strValue, 16);
					//calcul de la valeur de la mesure réelle en fonction de ce que renvoi la carte (hexa)
					double dblCurrentMeasure = 4.0 + 16.0 * iValue/4096.0;
					//On retourne la valeur en décimale.
					result = Convert.ToString(dblCurrentMeasure);
				}

			}
			return result;
		}

		/// <summary>
		/// Inverse of hexaToMeasure, cut toward zero and without leading zeros: 12 mA gives 4096 *
		/// 8 / 16 = 2048, that is "800", and 5 V gives "1000". Values outside 0-5 V or 4-20 mA
		/// return null.
		/// </summary>
		public string measureToHexa( bool bIs5Volts, string decimalValue )
		{
			// format decimal et rendu 4b
			short valeurhexa = 0;
			double decimalvalue = Convert.ToDouble ( decimalValue );
			if ( bIs5Volts )
			{
				if ( decimalvalue < 0 || decimalvalue > 5)
					return null;
				valeurhexa = (short) (4096 * decimalvalue / 5);
			}
			else
			{
				if ( decimalvalue < 4 || decimalvalue > 20)
					return null;
				valeurhexa = (short) (4096 * ( decimalvalue - 4 ) / 16);
			}

			return Convert.ToString( valeurhexa, 16 );
		}
		/// <summary>
		/// Transform hexa value in percent
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public string hexaToPercent( string strValue )
		{
			// 0x1000 stands for 100%, so "0800" gives 50; "FFFF" is returned as fixed text.
			string result=null;

			if ( strValue.ToUpper().Equals("FFFF") )
			{
				result = "+ 100%";
			}
			else 
			{					
				long iValue = Convert.ToInt64(strValue, 16);
				//calcul de la valeur de la mesure réelle en fonction de ce que renvoi la carte (hexa)
				double dblCurrentMeasure =  iValue / 4096.0 * 100.0;	//100% = 0x1000
				//On retourne la valeur en décimale.
				result = Convert.ToString(dblCurrentMeasure);
			}

			return result;
		}

		/// <summary>
		/// Inverse of hexaToPercent, cut toward zero and without padding: 50 gives "800", and
		/// values outside 0-100 return null.
		/// </summary>
		public string percentToHexa( string decimalValue )
		{
			// format decimal et rendu 4b
			short valeurhexa = 0;
			double decimalvalue = Convert.ToDouble ( decimalValue );

			if ( decimalvalue < 0 || decimalvalue > 100)
				return null;
			valeurhexa = (short) (4096 * decimalvalue / 100);

			return Convert.ToString( valeurhexa, 16 );
		}



		/*-------------------------------------------------------------------*/
		/*  Encodage en fonction de la long trame et du type 				*/
		/*  Ce string representant la valeur numerique de la trame 			*/
		/*  hexa en fonction du type demandé								*/
		/*-------------------------------------------------------------------*/
		public bool encodeHexa ( ref string strValue, int length, string type, ref string error, bool bLSBFirst )
		{
			// Inverse of decodeHexa for values to send: decimal text becomes lowercase hex of the
			// field's width. A 1-byte field (type empty or "int") must fit two digits. A 2-byte
			// field is padded to four digits and optionally byte-swapped. A 4-byte IEEEFloat has
			// its given hex bytes reversed, and other non-empty 4-byte types are padded to eight
			// digits with an optional half swap. 6 bytes handle "Address" or a date, and 32 bytes
			// pass unchanged.
			if (1 == length)
			{
				if ((type == null) || (type.Length == 0) || (type.Equals("int")) )
				{
					// "200" gives "c8"; "300" gives "12c", which is too wide and fails with an
					// error.
					int iValue = Convert.ToInt16(strValue, 10);
					strValue = Convert.ToString(iValue, 16);
					if ( strValue.Length < 2) 
						strValue = "0" + strValue ;
					else if ( strValue.Length > 2)
					{
						error = ErrorEnum.COM_InvalidParamLength + strValue;
						return false;
					}
					return true;
				}
				else return false;
			}
			else if (2 == length)
			{
				if ((type == null) || (type.Length == 0) || (type.Equals("int")) )
				{
					// "400" gives "190", padded to "0190", or "9001" with bLSBFirst.
					int iValue = Convert.ToInt32 ( strValue, 10 );
					strValue =  Convert.ToString( iValue, 16 );

					while ( strValue.Length < 4 )
						strValue = "0" + strValue;

					if ( bLSBFirst )
					{
						string strMsb = strValue.Substring(0, 2);
						string strLsb = strValue.Substring(2, 2);
						strValue = strLsb + strMsb;
					}

					return true;
				}
				if (type.Equals("Custom"))
					return true;
				else
					return false;
			}
			else if (4 == length)
			{
				// An empty or "float" type is not encoded: the text is only parsed as a number,
				// which throws on bad text, and the call then fails with an error.
				if ((type == null) || (type.Length == 0) || (type.Equals("float")) )
				{
					Convert.ToDouble ( strValue );
					error = ErrorEnum.COM_InvalidParamValue;
					return false;
				}
				// IEEEFloat expects strValue to be eight hex characters already and only reverses
				// their byte order.
				if (type.Equals("IEEEFloat"))
				{
					strValue = 
						strValue.Substring(6,2) +
						strValue.Substring(4,2) +
						strValue.Substring(2,2) +
						strValue.Substring(0,2) ;

					return true;
				}
				else
				{
					while (strValue.Length < 8 )
						strValue = "0" + strValue ;
					if ( bLSBFirst )
					{
						string strMsb = strValue.Substring(0, 4);
						string strLsb = strValue.Substring(4, 4);
						strValue = strLsb + strMsb;
					}
					return true;
				}
					
			}
			else if (6 ==length)
			{
				// An Address may be 15 decimal digits, converted by ConvertAddressToHexa, or 12
				// hex characters taken as they are; any other length reaches the failure at the
				// end.
				if("Address" == type)
				{
					if(15 == strValue.Length)
					{
						strValue = ConvertAddressToHexa(strValue);
						if(null !=(strValue) && ""!=(strValue))
							return true;
						return false;
					}
					else if (12 == strValue.Length)
					{
						return true;
					}
				}
				else
				{
					// A 6-byte field that is not an Address is taken as a date to encode; the form
					// Get gives ("dd/MM/yyyy HH:mm") is read as such, any other with the current culture.
					DateTime dateLocal;
					if (!DateTime.TryParseExact(strValue, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dateLocal))
						dateLocal = DateTime.Parse(strValue);
					strValue = encodeDate ( dateLocal );
					return true;
				}
			}

			else if (32 == length)
			{
				return true;
			}

			error = ErrorEnum.XML_GetUndefined;
			return false;
		}

		public string encodeDate ( DateTime dateNet )
		{
			// Each field becomes two lowercase hex digits in the order day, month, year minus
			// 2000, weekday (Sunday is 0), hour, minute; day 31 gives "1f" and hour 9 gives "09".
			// Years outside 2000 to 2000+255 give more than two digits.
			string strDay = Convert.ToString( (short) dateNet.Day, 16 );
			if ( strDay.Length < 2 )
				strDay = "0" + strDay ;

			string strMonth = Convert.ToString( (short) dateNet.Month, 16 );
			if ( strMonth.Length < 2 )
				strMonth = "0" + strMonth ;

			string strYear = Convert.ToString( (short) (dateNet.Year - 2000), 16 );
			if ( strYear.Length < 2 )
				strYear = "0" + strYear ;

			string strHour = Convert.ToString( (short) dateNet.Hour, 16 );
			if ( strHour.Length < 2 )
				strHour = "0" + strHour ;

			string strMin = Convert.ToString( (short) dateNet.Minute, 16 );
			if ( strMin.Length < 2 )
				strMin = "0" + strMin ;

			string strDow = Convert.ToString( (short) dateNet.DayOfWeek, 16 );
			if ( strDow.Length < 2 )
				strDow = "0" + strDow ;

			return strDay + strMonth + strYear + strDow + strHour + strMin;
		}

		public bool decodeDate ( string hexDate, ref DateTime date, ref short dayOfWeek )
		{
			// Reverse of encodeDate; a 7th byte, when given, holds the seconds.
			try
			{
				// Reads 6 or 7 bytes in encodeDate's order, with seconds 0 when there are only 6.
				// Values that form no valid date, such as month 13, make the DateTime constructor
				// throw and the result false.
				if ( hexDate == null || (hexDate.Length != 12 && hexDate.Length != 14) )
					return false;
				int[] b = new int[7];
				for ( int i = 0; i < hexDate.Length / 2; i++ )
					b[i] = Convert.ToInt32( hexDate.Substring( 2 * i, 2 ), 16 );
				DateTime decoded = new DateTime( 2000 + b[2], b[1], b[0], b[4], b[5], b[6] );
				dayOfWeek = (short) b[3];
				date = decoded;
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Sets one True/False attribute per weekday from the low 7 bits, bit 0 for Monday up to
		/// bit 6 for Sunday; "05" sets Monday and Wednesday.
		/// </summary>
		public void decodeWeek ( string week, ref System.Xml.XmlElement draft )
		{
			int active = Convert.ToInt16(week, 16);
			int mask = 0x01;
			string[] arrDays = new string[7];
			
			arrDays[0] = "Monday";
			arrDays[1] = "Tuesday";
			arrDays[2] = "Wednesday";
			arrDays[3] = "Thursday";
			arrDays[4] = "Friday";
			arrDays[5] = "Saturday";
			arrDays[6] = "Sunday";

			for (int i =0; i<7;i++)
			{
				bool isActive = (mask & active) != 0;
				draft.SetAttribute( arrDays[i],  isActive.ToString());
				mask = mask << 1;
			}
		}

		/// <summary>
		/// Builds the event, raises Alarm synchronously through OnAlarm, and returns the same
		/// event, so the caller gets it even with no subscribers.
		/// </summary>
		internal RenvetraEvent SendAlarm( string address, string status, DateTime time, short dayofweek, string strValue, string strType, string sensor)
		{
			RenvetraEvent evt =
				new RenvetraEvent(address,status,time, dayofweek, strValue, strType, sensor);
			
			OnAlarm(evt);

			return evt;
		}

		/// <summary>
		/// Virtual, so a subclass can override how alarms are raised; handlers run on the calling
		/// thread.
		/// </summary>
		protected virtual void OnAlarm(RenvetraEvent e)
		{
			if(Alarm!=null)
				Alarm(this, e);
		}

		/// <summary>
		/// Sends an alarm reset and returns "1" when the send raised no error, or "0" on error or
		/// when nothing is sent. WaveLog modules get a bare "C0", WavePort and flow meter modules
		/// get nothing, and all others get "C0" followed by the status as two hex digits: status
		/// "5" gives "C005". The status must be at most three characters and at most 0xFF.
		/// </summary>
		public string ResetAlarm( string address, string repeater, string status, ref string error )
		{
            if (usingWindowsService)
                return cService.ResetAlarm(address, repeater, status, ref error);

			error = null;

			if ( address == null )
				return "0";

			// If it's a WaveLog, there is no status to send and no
			// callback response
			if ( IsWaveLog(address) )
			{
				string strCommand = "C0";

				RadioMessage(address, strCommand, repeater, ref error);

				// No result is expected: the send succeeded when no error was set.
				if ( error != null )
					return "0";
				return "1";
			}
			// No reset alarm
			else if ( IsWavePort(address) )
			{
				return "0";
			}
			// No reset alarm
			else if ( IsFlowMeter(address) )
			{
				return "0";
			}

			if ( status == null )
				return "0";

			if ( status.Length > 3 )
				return "0";

			// Convert.ToInt64 throws on non-hex text, and the exception is not caught here.
			long lStatus = Convert.ToInt64(status, 16);
			if ( lStatus > 0xFF)
				return "0";

			short sStatus =(short) lStatus;
			string strNewStatus = Convert.ToString( sStatus, 16 );

			if ( strNewStatus.Length < 2 )
				strNewStatus = "0" + strNewStatus;
			else if ( strNewStatus.Length > 2 )
				return "0";
			
			// status to reset
			string strResetCommand = "C0" + strNewStatus;

			RadioMessage(address, strResetCommand, repeater, ref error);

			if ( error != null )
				return "0";
			return "1";
		}

		/// <summary>
		/// Takes the number after "COM" in the transport's name, dropping anything from a colon on,
		/// so "COM7" gives 7; with no transport, no name or no "COM" the result is -1.
		/// </summary>
		public short GetCommPortNumber ()
		{
            if (usingWindowsService)
                return cService.GetCommPortNumber();

			if ( comport == null)
				return -1;

			string strVar = comport.name;
			if ( strVar == null )
				return -1;

			// On supprime le "COM" di string "COM7"
			int iIndex = strVar.IndexOf("COM");
			if (iIndex >= 0)
			{
				strVar = strVar.Substring( iIndex + 3);
				iIndex = strVar.IndexOf(":");

				// Dans le cas ou l'on a une socket TCP, on supprime le ":*"
				if (iIndex > 0)
					strVar = strVar.Substring(0, iIndex);

                return Convert.ToInt16(strVar, 10);
			}

			return -1;
		}
		/// <summary>
		/// Stores "COM" plus the number for the next Serial that Open or Init creates, and also
		/// renames a current Serial transport; an IP transport is left alone.
		/// </summary>
		public void SetCommPortNumber ( short portNumber )
		{
            if (usingWindowsService)
            {
                cService.SetCommPortNumber(portNumber);
                return;
            }
		
			PortName = "COM" + portNumber;
			if ( comport != null && (comport is Serial) )
				comport.name = PortName;
		}

		/// <summary>
		/// Renames the current transport directly, so comport must already exist.
		/// </summary>
		public void SetPortNumber(string PortName)
		{
            if (usingWindowsService)
                return;

			comport.name=PortName;
		}

		/// <summary>
		/// Reads parameter 5 and caches the address in xlan; it fails at once when the port is
		/// closed.
		/// </summary>
		public bool GetRadioAddress ( ref string RadioAddress )
		{
            if (usingWindowsService)
                return cService.GetRadioAddress(ref RadioAddress);

			RadioAddress = null;
			if ( comport.IsOpen() == false )
				return false;

			bool bRead = ReadRadioParam( 5,ref RadioAddress );
			if ( bRead )
			{
				xlan.address = RadioAddress;
				return true;
			}
			return false;
		}

		public bool SetRadioAddress ( string NewAddress, string password, out string error)
		{
			error = null;

			// Vérification du password 
			object err = System.Windows.Forms.Application.UserAppDataRegistry.GetValue("@WPort");
			if ( err == null ) 
			{
				error = "Access denied";
				return false;
			}
			string acc = (string)err;
			if ( !acc.Equals(password) )
			{
				error="Access denied";
				return false;
			}

			// renouvellement du password par mesure de sécurité
			System.Windows.Forms.Application.UserAppDataRegistry.SetValue("@WPort",password);
			if ( comport.IsOpen() == false )
			{
				error = "WavePort closed";
				return false;
			}
			GetLink();

			// Formatage du nouvelle adresse
			byte[] WriteRadioparam = new byte[256];
			// As every parameter write: index 0 holds parameter 5, the address bytes follow.
			uint iLen = comport.stringToBin(NewAddress, ref WriteRadioparam, 1);
			WriteRadioparam[0] = Convert.ToByte(5);

			// The data is parameter 5 followed by the address bytes, framed like WriteRadioParam's
			// writes but without its length checks.
			if( PutRequest( REQ.WRITE_RADIO_PARAM, ref WriteRadioparam, iLen + 1) == true )
			{
				bool status = GetResponse( RES.WRITE_RADIO_PARAM, ref WriteRadioparam, ref iLen, 800);
				if (status == true )
				{
					string strValueHexa = Serial.binToString(WriteRadioparam, iLen, 0);
					ReleaseLink();
					xlan.address = NewAddress;
					return true;
				}
			}
			ReleaseLink();
			return false;
		}

		/// <summary>
		/// Reads parameter 0 as hex and caches it in the wake-up field for the module's family, the
		/// same split Init uses, so familleHard must already have been set by Init.
		/// </summary>
		public bool GetWakeUp ( ref int WakeUp )
		{
            if (usingWindowsService)
                return cService.GetWakeUp(ref WakeUp);

			WakeUp = -1;	
			if ( comport.IsOpen() == false )
				return false;

			int WakeUpHexa=-1;
			string tmpString = null;
			bool bRead = ReadRadioParam( 0,ref tmpString );
			if ( bRead )
			{	
				WakeUpHexa = Convert.ToInt32(tmpString, 16);
				if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232)) 
					xlan.WakeUpInterval = (ushort)WakeUpHexa;
				else
					xlan.WakeUpIntervalWave = (ushort)WakeUpHexa;
				WakeUp = WakeUpHexa;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads parameter 1; "01" or "1" means long wake-up on, and the cache follows the result.
		/// </summary>
		public bool GetWakeUpLong ( ref bool WakeUpLong )
		{
            if (usingWindowsService)
                return cService.GetWakeUpLong(ref WakeUpLong);

			WakeUpLong = false;	
			if ( comport.IsOpen() == false )
				return false;

			string tmpString = null;
			bool bRead = ReadRadioParam( 1,ref tmpString );
			if ( bRead )
			{	
				// Parameter 1 holds the long wake-up flag, as Init writes it.
				if (tmpString.Equals("01")||tmpString.Equals("1"))
				{
					xlan.LongWakeUp=1;
					WakeUpLong = true;
				}
				else
				{
					xlan.LongWakeUp=0;
					WakeUpLong = false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes parameter 1 as "01" or "00"; xlan.LongWakeUp is updated before the write and
		/// keeps the new value even if the write fails.
		/// </summary>
		public bool SetWakeUpLong ( bool wakeUpLong )
		{
            if (usingWindowsService)
                return cService.SetWakeUpLong(wakeUpLong);

			if ( comport.IsOpen() == false )
				return false;

			string strValue= "00";
			if ( wakeUpLong )
			{
				xlan.LongWakeUp=1;
				strValue = "01";
			}
			else
			{
				xlan.LongWakeUp=0;
			}

			return WriteRadioParam ( 1, ref strValue);
		}

		/// <summary>
		/// Reads parameter 2 and swaps its two bytes back, so "4c04" becomes "044c", that is 1100;
		/// the swap expects the four-character, two-byte form.
		/// </summary>
		public bool GetWakeUpLength ( ref short WakeUpLength )
		{
            if (usingWindowsService)
                return cService.GetWakeUpLength(ref WakeUpLength);

			WakeUpLength = -1;	
			if ( comport.IsOpen() == false )
				return false;

			string tmpString = null;
			bool bRead = ReadRadioParam( 2,ref tmpString );
			if ( bRead )
			{	
				tmpString = tmpString.Substring(2, 2) + tmpString.Substring(0, 2);
				xlan.LongWakeUpLength = Convert.ToUInt16(tmpString, 16);
				WakeUpLength = (short)xlan.LongWakeUpLength;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clamps to 20-10000, writes four hex digits and lets WriteRadioParam swap them, so 1100
		/// is written as "044c"; the cached value changes before the write.
		/// </summary>
		public bool SetWakeUpLength ( short wakeUpLength )
		{
            if (usingWindowsService)
                return cService.SetWakeUpLength(wakeUpLength);

			if ( comport.IsOpen() == false )
				return false;

			if ( wakeUpLength > 10000 )
				xlan.LongWakeUpLength = 10000;
			else if (wakeUpLength < 20 )
				xlan.LongWakeUpLength = 20;
			else
				xlan.LongWakeUpLength =(ushort) wakeUpLength;

			//on evite de faire circuler la facon de formater l'argument dans le programme.

			string strValue = Convert.ToString ( (int)xlan.LongWakeUpLength, 16 );
			while ( strValue.Length < 4 )
				strValue = "0" + strValue;

			return WriteRadioParam ( 2, ref strValue);
		}

		/// <summary>
		/// Only "1" or "01" mean radio acknowledgement is on.
		/// </summary>
		public bool GetRadioAck ( ref bool RadioAck)
		{
            if (usingWindowsService)
                return cService.GetRadioAck(ref RadioAck);

			RadioAck=false;	
			if ( comport.IsOpen() == false )
				return false;

			string tmpString = null;
			bool bRead = ReadRadioParam( 4,ref tmpString );
			if ( bRead )
			{	
				if (  (1 == tmpString.Length && tmpString.Equals("1")) ||
					(2 == tmpString.Length && tmpString.Equals("01")) )
					xlan.RadioAck = true;
				else
					xlan.RadioAck = false;

				RadioAck = xlan.RadioAck;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The cache follows the module only after a successful write.
		/// </summary>
		public bool SetRadioAck ( bool bRadioAck )
		{
            if (usingWindowsService)
                return cService.SetRadioAck(bRadioAck);

			if ( comport.IsOpen() == false )
				return false;

			string param = "00";
			if (bRadioAck)
				param = "01";
			bool bRet = WriteRadioParam ( 4, ref param);
			if ( bRet )
				xlan.RadioAck = bRadioAck;
			return bRet;
		}

		/// <summary>
		/// Parameter 9 is read as hex, so "0a" gives 10.
		/// </summary>
		public bool GetGroupNumber ( ref short groupNumber)
		{
            if (usingWindowsService)
                return cService.GetGroupNumber(ref groupNumber);

			groupNumber = -1;	
			if ( comport.IsOpen() == false )
				return false;

			string strGroupNumber = null;
			bool bRead = ReadRadioParam( 9,ref strGroupNumber );
			if ( bRead )
			{	
				xlan.RadioGroupNumber = Convert.ToUInt16(strGroupNumber, 16);
				groupNumber = (short)xlan.RadioGroupNumber;
				return true;
			}
			return false;

		}

		/// <summary>
		/// Clamped to 0-255 and cached before the write.
		/// </summary>
		public bool SetGroupNumber ( short groupNumber )
		{
            if (usingWindowsService)
                return cService.SetGroupNumber(groupNumber);

			if ( comport.IsOpen() == false )
				return false;

			if (groupNumber > 255)
				xlan.RadioGroupNumber = 255;
			else if (groupNumber <0)
				xlan.RadioGroupNumber = 0;
			else
				xlan.RadioGroupNumber = (ushort)groupNumber;

			//on evite de faire circuler la facon de formater l'argument dans le programme.
			string strGroup = Convert.ToString((int)xlan.RadioGroupNumber,16);

			return WriteRadioParam ( 9, ref strGroup);

		}

		/// <summary>
		/// Reads parameter 10 as hex and caches it as the polling pause.
		/// </summary>
		public bool GetPollingTime ( ref short PollingTime)
		{
            if (usingWindowsService)
                return cService.GetPollingTime(ref PollingTime);

			PollingTime = -1;	
			if ( comport.IsOpen() == false )
				return false;

			string strPollingTime = null;
			bool bRead = ReadRadioParam( 10,ref strPollingTime );
			if ( bRead )
			{	
				xlan.PollingPauseTime = Convert.ToInt16(strPollingTime, 16);
				PollingTime = xlan.PollingPauseTime;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clamped to 0-255 and cached before the write.
		/// </summary>
		public bool SetPollingTime ( short pollingTime )
		{
            if (usingWindowsService)
                return cService.SetPollingTime(pollingTime);

			if ( comport.IsOpen() == false )
				return false;

			if ( pollingTime > 0xFF)
				xlan.PollingPauseTime = 0xFF;
			else if ( pollingTime < 0 )
				xlan.PollingPauseTime = 0;
			else
				xlan.PollingPauseTime = pollingTime;

			//on evite de faire circuler la facon de formater l'argument dans le programme.
			string strValue = Convert.ToString( xlan.PollingPauseTime, 16 );

			return WriteRadioParam ( 10, ref strValue );
		}

		/// <summary>
		/// Clamps to 0-255 and writes parameter 0 through the family-specific cache field, as Init
		/// does.
		/// </summary>
		public bool SetWakeUp ( short WakeUpInterval )
		{
            if (usingWindowsService)
                return cService.SetWakeUp(WakeUpInterval);

			if ( comport.IsOpen() == false )
				return false;

			short sWake = WakeUpInterval;

			if ( WakeUpInterval > 0xFF )
				sWake = 0xFF;
			else if ( WakeUpInterval < 0)
				sWake = 0;
			else
				sWake = WakeUpInterval;


			// Ecriture des parametres en memoire vive

			string strvalue = null;
			if (familleHard.Equals(Famille.IsXPortUSB) || familleHard.Equals(Famille.IsXPort500RS232) || familleHard.Equals(Famille.IsXPortRS232)) 
			{
				xlan.WakeUpInterval = (ushort)sWake;
				strvalue = Convert.ToString((int)xlan.WakeUpInterval,16);	
			}
			else 
			{
				xlan.WakeUpIntervalWave = (ushort)sWake;
				strvalue = Convert.ToString((int)xlan.WakeUpIntervalWave,16);	
			}

			//on evite de faire circuler la facon de formater l'argument dans le programme.
			return WriteRadioParam (0, ref strvalue  );
		}

		/// <summary>
		/// REQ.FIRMWARE_VERSION is sent with no data; WaitForResponse accepts its reply even when
		/// the first byte is non-zero, and the whole reply is returned as hex.
		/// </summary>
		public bool GetFirmware ( ref string firmware )
		{
            if (usingWindowsService)
                return cService.GetFirmware(ref firmware);

			firmware = null;	
			if ( comport.IsOpen() == false )
				return false;

			GetLink();

			byte[] array = new byte[256];
			uint len = 0;

			byte [] arrBuf = new byte[0];

			if( PutRequest( REQ.FIRMWARE_VERSION, ref arrBuf, 0) == true )
			{
				// Wait for a positive response
				bool status = GetResponse( RES.FIRMWARE_VERSION, ref array, ref len, 800);
				if ( status == true )
				{
					firmware = Serial.binToString(array, len, 0);
					ReleaseLink();
					return true;
				}
			}
			ReleaseLink();
			return false;
		}

		
		/// <summary>
		/// Clamps to 0-255 and writes parameter 12, the index Init writes from xlan.RFTimeOut;
		/// xlan.RS232TimeOut is cached before the write.
		/// </summary>
		public bool SetTimeOutRS232 ( short timeout )
		{
            if (usingWindowsService)
                return cService.SetTimeOutRS232(timeout);

			if ( comport.IsOpen() == false )
				return false;

			if ( timeout < 0)
				xlan.RS232TimeOut = 0;
			else if (timeout > 255)
				xlan.RS232TimeOut = 255;
			else
				xlan.RS232TimeOut = timeout;

			//on evite de faire circuler la facon de formater l'argument dans le programme.
			string strValue = Convert.ToString(xlan.RS232TimeOut,16);

			return WriteRadioParam ( 12, ref strValue  );
		}

		/// <summary>
		/// -1 marks both a closed port and a failed read.
		/// </summary>
		public bool GetTimeoutRS232 ( ref short sTimeoutRS232 )
		{
            if (usingWindowsService)
                return cService.GetTimeOutRS232(ref sTimeoutRS232);

			sTimeoutRS232 = 0;
			if ( comport.IsOpen() == false )
			{
				sTimeoutRS232 = -1;
				return false;
			}

			string strVal = null;
			bool bRead = ReadRadioParam( 12, ref strVal );
			if ( bRead )
			{	
				xlan.RS232TimeOut = Convert.ToInt16(strVal, 16);
				sTimeoutRS232 = xlan.RS232TimeOut;
				return true;
			}

			sTimeoutRS232 = -1;
			return false;

		}
		

		/// <summary>
		/// Returns parameter 8 as hex: a count byte followed by 6 bytes per polled module.
		/// </summary>
		public bool GetPollingTable ( ref string PollingTable )
		{
            if (usingWindowsService)
                return cService.GetPollingTable(ref PollingTable);

			PollingTable = null;	
			if ( comport.IsOpen() == false )
				return false;

			bool bRead = ReadRadioParam( 8, ref PollingTable );
			if ( bRead )
			{	
				return true;
			}
			return false;
		}
		/// <summary>
		/// Converts a table of decimal addresses to hex when needed and writes it as parameter 8,
		/// which WriteRadioParam limits to 40 entries; the count is normalised to two hex digits.
		/// "02" followed by two 15-digit addresses, the first starting with "00", becomes "02" plus
		/// 24 hex characters.
		/// </summary>
		public bool SetPollingTable ( string PollingTable )
		{
            if (usingWindowsService)
                return cService.SetPollingTable(PollingTable);

			string tmpString = null;
			int newPollingTable = 0;
			string tmpString1 = null;
			string comPollingTable = null;

			if (PollingTable.Length >= 2)
			{
			 // The first two characters hold the entry count in hex. When the next two characters
			 // are "00", the entries are 15-character decimal addresses converted to hex.
			 newPollingTable = Convert.ToInt32(PollingTable.Substring(0,2), 16);
			 tmpString1 = PollingTable.Substring(2,2);
			 tmpString = newPollingTable.ToString("x");
			 if(tmpString.Length == 1)
			 {
				 tmpString = "0" + tmpString;
			 }
			 comPollingTable = tmpString;
			 
			if( tmpString1 == "00")
			{
				if (PollingTable.Length > 2 && ((PollingTable.Length - 2) % 15) == 0)
				{
					for (int i=0; i< newPollingTable ; i++)
					{
						comPollingTable += ConvertAddressToHexa(PollingTable.Substring(15*i+2,15));
					}
				}
				PollingTable = comPollingTable;
			}
			}

			if ( comport.IsOpen() == false )
				return false;

			return WriteRadioParam ( 8, ref PollingTable  );
		}

		/// <summary>
		/// Anything other than "0" or "00" counts as switch mode on.
		/// </summary>
		public bool GetSwitchMode ( ref bool switchModeStatus )
		{
            if (usingWindowsService)
                return cService.GetSwitchMode(ref switchModeStatus);

			switchModeStatus = false;
			if ( comport.IsOpen() == false )
				return false;

			string strSwitchMode = null;
			bool bRead = ReadRadioParam( 16,ref strSwitchMode );
			if ( bRead )
			{	
				if ( ( 1 == strSwitchMode.Length && strSwitchMode.Equals("0") ) ||
					( 2 == strSwitchMode.Length && strSwitchMode.Equals("00")) )

					xlan.SwitchModeStatus = false;
				else
					xlan.SwitchModeStatus = true;

				switchModeStatus = xlan.SwitchModeStatus;
				return true;
			}
			return false;
		}

		public bool SetSwitchMode ( bool bSwitchMode )
		{
            if (usingWindowsService)
                return cService.SetSwitchMode(bSwitchMode);

			if ( comport.IsOpen() == false )
				return false;

			string param = "00";
			if (bSwitchMode)
				param = "01";

			bool bRet = WriteRadioParam ( 16, ref param);
			if ( bRet )
				xlan.SwitchModeStatus = bSwitchMode;
			return bRet;
		}

		/// <summary>
		/// Reads parameter 14 as hex into the cache.
		/// </summary>
		public bool GetExchangeStatus ( ref short ExchangeStatus )
		{
            if (usingWindowsService)
                return cService.GetExchangeStatus(ref ExchangeStatus);

			string strStatus = null;
			ExchangeStatus = -1;	
			bool bRead = ReadRadioParam( 14, ref strStatus );
			if ( bRead )
			{	
				xlan.ReceptErrorStatus = Convert.ToUInt16(strStatus, 16);
				ExchangeStatus = (short)( xlan.ReceptErrorStatus );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clamped to 0-255; the cache is updated only after a successful write.
		/// </summary>
		public bool SetExchangeStatus ( short sExchangeStatus )
		{
            if (usingWindowsService)
                return cService.SetExchangeStatus(sExchangeStatus);

			if ( comport.IsOpen() == false )
				return false;

			ushort status = 0;
			if (sExchangeStatus > 255)
				status = 0xFF;
			else if ( sExchangeStatus < 0)
				status = 0;
			else
				status = (ushort)sExchangeStatus;

			string param = Convert.ToString( (int)status, 16 );
			bool bRet = WriteRadioParam( 14, ref param);
			if ( bRet )
				xlan.ReceptErrorStatus = status;
			return bRet;
		}

		/// <summary>
		/// Sets the "current" attribute of the byte definition with this id in the loaded document;
		/// AppendByteToSend then prefers it over "default" for values missing from draft. Only the
		/// in-memory document changes.
		/// </summary>
		public bool SetCurrentValue ( string id, string dataValue )
		{
			XmlElement paramXML = (XmlElement)Serial.SelectSingleNode(doc, "//byte[@id='" + id + "']");
			if (paramXML == null)
				return false;
			
			paramXML.SetAttribute("current", dataValue);
			return true;
		}

		/// <summary>
		/// ConvertAddressToHexa method converts a decimal address into a hexa address.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		internal string ConvertAddressToHexa(string address)
		{
			// Converts a decimal address to 12 uppercase hex characters; 12-character input is
			// returned unchanged, and other lengths give null.
			if(address==null || address.Length==0) return null;
			if(12 == address.Length) return address;
// If address is an old address (decimal format).
			if(15 == address.Length)
			{
                // Memo :
                // 0xAABBCCDDEE
                // AA    = Famille
                // BB    = sous-famille
                // CCDDEE= 0->FFFFFF
                ushort Famille = Convert.ToUInt16(address.Substring(0, 5));
                // 15 digits split as 5 + 2 + 8: "123450600001000" gives 12345 = 0x3039, 06, and
                // 1000 = 0x0003E8, hence "3039060003E8". Only the low 24 bits of the last part are
                // kept, and a first part above 65535 throws.
                byte SsFamille = Convert.ToByte(address.Substring(5, 2));
                int Serial = Convert.ToInt32(address.Substring(7, 8));
                byte[] buffer = { (byte)(Famille >> 8), (byte)(Famille & 0xFF), SsFamille, (byte)((Serial >> 16) & 0xFF), (byte)((Serial >> 8) & 0xFF), (byte)(Serial & 0xFF) };
                return BitConverter.ToString(buffer, 0, buffer.Length).Replace("-", "");
            }

 // If address is WPort, we must add a 0 at position 5
			if(16 == address.Length)
			{
				// 16 digits split as 5 + 3 + 8, and the middle part must fit a byte (0-255).
				ushort Famille = Convert.ToUInt16(address.Substring(0,5));
				byte SsFamille = Convert.ToByte(address.Substring(5,3));
				int Serial = Convert.ToInt32(address.Substring(8,8));
				byte [] buffer = {	(byte)(Famille>>8),
									(byte)(Famille & 0x00FF), 
									SsFamille,
									(byte)((Serial>>16)&0xFF),
									(byte)((Serial>>8)&0xFF),
									(byte)(Serial &0x00FF)
								 };

				return BitConverter.ToString(buffer, 0, buffer.Length).Replace("-", "");
			}
			return null;
		}
		#region for Local Com
		/// <summary>
		/// Synchronous alternative to the reader thread. It first signals the thread to stop and
		/// drops its reference, then waits up to 100 ms under the link for one unrequested frame.
		/// SDP objects go to SDPEvents subscribers, when there are any, and give false. A radio
		/// alarm is routed by the device type in characters 2-3 of the address to the matching
		/// reader Fire method, whose result is stored in alarmEvent, and gives true. No frame, or
		/// an exception, gives false.
		/// </summary>
		public bool WatchLink (ref object alarmEvent) 
		{
		
			if(readerThread != null)
			{
				reader.bAbort = true;					// signal the thread
				readerThread = null;
			}

			if(reader==null)
				reader = new waiting(this);

			string address = null;
			string dataAlarm = null;

			// can we lock both ports from GetLink ?
			GetLink();
			object eventResult = WaitForAlarm(ref address, ref dataAlarm, 100);
			ReleaseLink();
			
			// call the synchronous event
			if( eventResult==null )
				return false;

			// only SDP packets returns values
			if (eventResult.GetType() != typeof(bool))
			{
				if (sdpEvents != null)
				{
					sdpEvents(this, (SDPEvent) eventResult);
					return false;
				}
			}


			// can return a serial string "address" : null
 			try
			{
				string deviceType = address.Substring(2,2).ToLower();
				if(deviceType.Equals("16") || deviceType.Equals("34") ||
					deviceType.Equals("05") || deviceType.Equals("30") || deviceType.Equals("60"))
					alarmEvent = reader.FireWaveFlow(address, dataAlarm,deviceType);
				else if(deviceType.Equals("19") ||  deviceType.Equals("29") 
					|| deviceType.Equals("28") || deviceType.Equals("33")
					|| deviceType.Equals("06"))
					alarmEvent = reader.FireWaveTherm(address, dataAlarm,deviceType);				
				else if(deviceType.Equals("23") || deviceType.Equals("22") || deviceType.Equals("36"))
					alarmEvent = reader.FireWaveSens(address, dataAlarm,deviceType);								
				else if(deviceType.Equals("3a"))
					alarmEvent = reader.FireWaveTank(address, dataAlarm,deviceType);
				else if(deviceType.Equals("1e"))
					alarmEvent = reader.FireWaveLog(address, dataAlarm,deviceType);
				else if(deviceType.Equals("15") ||  deviceType.Equals("56") || deviceType.Equals("61"))
					alarmEvent = reader.FireWaveTalk(address, dataAlarm,deviceType);
				else if(deviceType.Equals("24") || deviceType.Equals("0e")  || deviceType.Equals("32"))
					alarmEvent = reader.FireWaveCell(address, dataAlarm,deviceType);
					else if(deviceType.Equals("1c") || deviceType.Equals("55"))
					alarmEvent = reader.FireWaveHub(address, dataAlarm,deviceType);
				else if(deviceType.Equals("50") || deviceType.Equals("51")) 
				{
					// Types 50 and 51 are not passed to reader: the data is converted back to
					// bytes and raised as a RadioEvent tagged 0x30, and alarmEvent is left
					// unchanged.
					byte []copyBuf = new byte[dataAlarm.Length/2];
					comport.stringToBin(dataAlarm,ref copyBuf,0);
					RenvetraEvent wEvt = new RenvetraEvent(0x30, copyBuf);
					if ( RadioEvent != null )
						RadioEvent(this, wEvt);
				}
				else
				{
					alarmEvent = reader.FireWavePort(address, dataAlarm,deviceType);
				}
				return true;
			}
				
			catch(Exception e)
			{
				System.Console.Write("Watchlink exception="+e.Message);
			}

			return false;
		}


		/// <summary>
		/// Forwards to CService in service mode, otherwise to the transport with the same tempo.
		/// </summary>
		public bool ResetWavePort ( int tempo )
		{
            if (usingWindowsService)
                return cService.ResetWavePort(tempo);

			return comport.ResetWavePort(tempo);
		}

		/// <summary>
		/// Backing delegate for SDPEvents, invoked by FireSDPEvent, WatchLink and
		/// SetSDPInitialization.
		/// </summary>
		private EventHandler sdpEvents;

		/// <summary>
		/// Explicit accessors serialise subscription changes by locking this instance.
		/// </summary>
		public event EventHandler SDPEvents
		{
			add
			{
				lock(this)
				{
					sdpEvents += value;
				}
			}

			remove
			{
				lock(this)
				{
					sdpEvents -= value;
				}
			} 
		}

		/// <summary>
		/// Shared counter for SDP transaction ids, taken once per SDP request across all instances.
		/// </summary>
		internal static short m_transactionID = 0;
		/// <summary>
		/// Returns the current id and then increments it, so successive requests get 0, 1, 2 and so
		/// on; callers pad it to four hex digits.
		/// </summary>
		private static int TransactionID
		{
			get
			{
				short res = m_transactionID;
				m_transactionID ++;
				return (int)res;
			}
		}

		/// <summary>
		/// Waits for the SDP reply and acknowledges it. Unlike GetResponse, it returns the whole
		/// raw frame: baData starts with STX, length and command, and len is the full frame size,
		/// so callers read the command at index 2 and the status at index 3.
		/// </summary>
		private bool GetSDPResponse(byte cCmd, ref byte[] baData, ref uint len, long lTimeOutFrame)
		{
			byte[] baBuf = new byte[256];
			byte[] baResponse = new byte[256];
			uint responseLen=0;

			if (WaitSDPResponse(ref baBuf, cCmd, ref baData, ref len))
			{
				responseLen = FormatTrame(ref baResponse, BSC.ACK, null, 0);
				if (0 < comport.Send(ref baResponse, responseLen))
					return true;
				}

            return false;
        }

		/// <summary>
		/// Same retry and NACK rules as WaitForResponse, with 800 ms per attempt, but a matching
		/// frame is copied whole from STX to ETX.
		/// </summary>
		private bool WaitSDPResponse(ref byte[] baBuf, byte cCmd, ref byte[] baData, ref uint len)
		{
			for (int i = 0; i < BSC.RETRY; i++)
			{
				len = 256;
				baBuf.Initialize();

				if (comport.Receive(ref baBuf, ref len, 800) == false)
					return false;

				if (len == 0)
					return false;

				if((CheckTrame(ref baBuf, len) == true) && (baBuf[2] == cCmd) )
				{
					if( baBuf[3] !=0 )
					{
						return false;
					}

					Array.Copy(baBuf, 0, baData, 0, (int)len);
					return true;
				}
				else
				{
					if (BSC.RETRY > 0)						// asking for retransmission
					{
						len = FormatTrame(ref baBuf, BSC.NACK, null, 0);
						if (comport.Send(ref baBuf, len) == 0)
							return false;
					}
				}
			}

			return false;

		}

		/// <summary>
		/// Builds the SDP initialisation request. A 21-byte parameter block follows "0102", a
		/// transaction id and its length byte "15": start level, QoS and retry limits, clamped RSSI
		/// steps, hop limit, routed-device limit, check-alive period and a 9-byte class of device.
		/// Locally it is sent as command 0x78 with reply 0x79; for a remote module the address and
		/// "7300" are put in front and 0x80/0x81 are used. The link is held from sending until the
		/// reply.
		/// </summary>
		public bool SetSDPInitialization(bool remote, string address, short StartLevel, short FMinQoS, short FMaxTry, short FRssiStep, short UMinQoS, short UMaxTry, short URssiStep, short MaxHop, short MaxRoutedDevices, short CheckAlivePeriod, string ClassOfDevice, out string comError)
		{
			comError = null;

			string Level = Convert.ToString(StartLevel,16);
			if( Level.Length < 2 )
				Level = "0" + Level;

			string FMinQosHexa = Convert.ToString(FMinQoS,16);
			if( FMinQosHexa.Length < 2 )
				FMinQosHexa = "0" + FMinQosHexa;

			string FMaxTryHexa = Convert.ToString(FMaxTry,16);
			if( FMaxTryHexa.Length < 2 )
				FMaxTryHexa = "0" + FMaxTryHexa;

			// RSSI steps are clamped to 0-9, a single hex digit, so the "0" prefix always gives
			// two digits.
			short FRssi = FRssiStep;
			if (FRssiStep < 0)
				FRssi = 0;
			else if (FRssiStep > 9)
				FRssi = 9;

			string FrssiStep = "0" + Convert.ToString(FRssi,16);

			string UMinQosHexa = Convert.ToString(UMinQoS,16);
			if( UMinQosHexa.Length < 2 )
				UMinQosHexa = "0" + UMinQosHexa;

			string UMaxTryHexa = Convert.ToString(UMaxTry,16);
			if( UMaxTryHexa.Length < 2 )
				UMaxTryHexa = "0" + UMaxTryHexa;

			short URssi = URssiStep;
			if (URssiStep < 0)
				URssi = 0;
			else if (URssiStep > 9)
				URssi = 9;
			string UrssiStep = Convert.ToString(URssi,16);
			if( UrssiStep.Length < 2 )
				UrssiStep = "0" + UrssiStep;

			// Values above 3 become 3 and negative values become 1; 0 to 3 pass unchanged.
			short Hops = 3;
			if (MaxHop < 0)
				Hops = 1;
			else if (MaxHop > 3)
				Hops = 3;
			else
				Hops = MaxHop;

			string Hop = Convert.ToString(Hops,16);
			if( Hop.Length < 2 )
				Hop = "0" + Hop;

			string MaxDv = Convert.ToString(MaxRoutedDevices,16);
			while (MaxDv.Length < 4)
				MaxDv = "0" + MaxDv;
 
			string CHAD = Convert.ToString(CheckAlivePeriod,16);
			while (CHAD.Length < 4)
				CHAD = "0" + CHAD;

			// The class of device is exactly 18 characters: longer text is cut and shorter text is
			// padded with '0' on the right.
			string CD = ClassOfDevice;
			if (ClassOfDevice.Length > 18)
				CD = ClassOfDevice.Substring(0,18);
			else
			{
				while (CD.Length < 18)
					CD += '0';
			}

			string buffer = Level +
				FMinQosHexa + FMaxTryHexa + FrssiStep +
				UMinQosHexa + UMaxTryHexa + UrssiStep +
				Hop + MaxDv + CHAD + CD;

			string strLength = Convert.ToString(buffer.Length / 2, 16);
			if( strLength.Length < 2 )
				strLength = "0" + strLength;

			string trame = null;
			byte commandEmitted = 0x78;
			byte commandReceived = 0x79;
			long timeout = 6000;

			int iTransactionID = TransactionID;
			string strTransactionID = Convert.ToString(iTransactionID, 16);
			while (strTransactionID.Length < 4)
				strTransactionID = "0" + strTransactionID;

			if (remote)
			{
				trame = address + "7300" +
					"0102" +
					strTransactionID +
					strLength +
					buffer;
				commandEmitted = 0x80;
				commandReceived = 0x81;
			}
			else
			{
				trame = "0102" +
						strTransactionID +
						strLength +
						buffer;
				commandEmitted = 0x78;
				commandReceived = 0x79;
			}

			byte[] bufferSend = new byte[256];
			PrintWrite(trame);
			uint iLen = comport.stringToBin(trame, ref bufferSend, 0);

			GetLink();

			if (PutRequest(commandEmitted, ref bufferSend, iLen))
			{
				if (GetSDPResponse(commandReceived, ref bufferSend, ref iLen, timeout))
				{
					ReleaseLink();

					string data = Serial.binToString(bufferSend, iLen, 0);
					PrintRead(data);

					// For a remote request, success needs a 0x81 reply with status 0; any other
					// reply is reported in comError with its hex text.
					if (remote)
					{
						if (0x81 == bufferSend[2])
						{
							if (bufferSend[3] == 0)
							{
								comError = null;
								return true;
							}
							else
							{
								comError = "remote initialisation NOK " + data;
								return false;
							}
						}
						else
						{
							comError = data + " ???? local";
							return false;
						}
					}

					// Locally, a 0x79 reply with status 0 followed by bytes 04 03 is an
					// initialisation result and is raised as an SDPInit event. Any other reply is
					// returned in comError while the method still returns true.
					if ((0x79 == bufferSend[2]) && (bufferSend[3] == 0) && (4 == bufferSend[4]) && (3 == bufferSend[5]) )
					{
						SDPInit result = new SDPInit(address, data);
						if (sdpEvents != null)
							sdpEvents(this, result);
						comError = null;
					}
					else
					{
						comError = data;
					}

					return true;
				}

				comError = "SDP initialisation : no response";
			}
			else
				comError = "SDP initialisation : communication error";

			ReleaseLink();

			return false;
		}

		/// <summary>
		/// Sends an SDP search request ("0104", the transaction id and a zero length), locally as
		/// 0x78/0x79, or for a remote module with its address and "7300" in front as 0x80/0x81.
		/// </summary>
		public bool SetSDPSearch(bool remote, string address, out string comError)
		{
			comError = null;
			int iTransactionID = TransactionID;
			string strTransactionID = Convert.ToString(iTransactionID, 16);
			while (strTransactionID.Length < 4)
				strTransactionID = "0" + strTransactionID;

			string buffer = "0104" + strTransactionID + "00";



			byte commandEmitted = 0x78;
			byte commandReceived = 0x79;
			long timeout = 6000;

			if (remote)
			{
				buffer = address + "7300" + buffer;
				commandEmitted = 0x80;
				commandReceived = 0x81;
			}

			byte[] bufferSend = new byte[256];
			PrintWrite(buffer);
			uint iLen = comport.stringToBin(buffer, ref bufferSend, 0);

			GetLink();

			if (PutRequest(commandEmitted, ref bufferSend, iLen))
			{
				if (GetSDPResponse(commandReceived, ref bufferSend, ref iLen, timeout))
				{
					ReleaseLink();

					string data = Serial.binToString(bufferSend, iLen, 0);
					PrintRead(data);

					// data is the hex of the raw frame, so characters 4-5 are the command and 6-7
					// the status; a local reply, or a remote one that is not 0x81, is returned as
					// comError with true.
					if(remote && data.Substring(4,2).Equals("81"))
					{
						if(data.Substring(6,2).Equals("00"))
						{
							comError = null;
							return true;
						}
						comError = data + " NOK";
						return false;
					}

					comError = data;
					return true;
				}

				comError = "SDP Search : no response";
			}

			ReleaseLink();

			comError = "SDP Search : communication error";

			return false;
		}

		/// <summary>
		/// Announces a device to the SDP network through SetSDPChange with IsNew true.
		/// </summary>
		public bool SetSDPNewDevice(bool remote, string terminalDevice, short LinkQoSRssi, short LinkQoSBi, short LinkQoSCount, string[] route, out string comError)
		{
			return SetSDPChange(true, remote, terminalDevice, LinkQoSRssi, LinkQoSBi, LinkQoSCount, route, out comError);
		}

		/// <summary>
		/// Removes a device through SetSDPChange with IsNew false; route holds the hop addresses.
		/// </summary>
		public bool SetSDPDeleteDevice(bool remote, string terminalDevice, short LinkQoSRssi, short LinkQoSBi, short LinkQoSCount, string[] route, out string comError)
		{
			return SetSDPChange(false, remote, terminalDevice, LinkQoSRssi, LinkQoSBi, LinkQoSCount, route, out comError);
		}

		/// <summary>
		/// Comma-separated route variant; String.Split on an empty string yields one empty entry,
		/// which counts as one hop.
		/// </summary>
		public bool SetSDPDeleteDevice(bool remote, string terminalDevice, short LinkQoSRssi, short LinkQoSBi, short LinkQoSCount, string route, out string comError)
		{
			return SetSDPChange(false, remote, terminalDevice, LinkQoSRssi, LinkQoSBi, LinkQoSCount, route.Split(','), out comError);
		}

		/// <summary>
		/// Entry point taking a comma-separated route; null or empty gives zero hops.
		/// </summary>
		public bool SetSDPChangeComInterop(bool IsNew, bool remote, string terminalDevice, short LinkQoSRssi, short LinkQoSBi, short LinkQoSCount, string csvRoute, out string comError)
		{
			comError = null;

			string[] route = new string[0];
			if (csvRoute != null && 0 < csvRoute.Length)
				route = csvRoute.Split(new char[] { ',' });

			return SetSDPChange(IsNew, remote, terminalDevice, LinkQoSRssi, LinkQoSBi, LinkQoSCount, route, out comError);
		}

		/// <summary>
		/// Builds the SDP add or remove request: "010A", the transaction id, a length byte, 01 to
		/// add or 00 to remove, the 6-byte terminal address, the hop count with the hop addresses,
		/// and 4 QoS bytes (RSSI, Bi and a two-byte count). Remote requests put the terminal
		/// address itself and "7300" in front and use commands 0x80/0x81.
		/// </summary>
		private bool SetSDPChange(bool IsNew, bool remote, string terminalDevice, short LinkQoSRssi, short LinkQoSBi, short LinkQoSCount, string[] route, out string comError)
		{
			comError = null;

			// Length in bytes: 7 for the add/remove flag and the address, 1 plus 6 per hop, and 4
			// for QoS, so two hops give 7 + 13 + 4 = 24, written "18". Every address is assumed to
			// be 12 hex characters.
			int n = 7 + (  1 + route.Length * 6 ) + 4;
			string strLength = Convert.ToString(n, 16 );
			if (strLength.Length < 2)
				strLength = "0" + strLength;

			string strLinkRssi = Convert.ToString(LinkQoSRssi,16);
			while (strLinkRssi.Length < 2)
				strLinkRssi = "0" + strLinkRssi;

			string strLinkBi = Convert.ToString(LinkQoSBi,16);
			while (strLinkBi.Length < 2)
				strLinkBi = "0" + strLinkBi;

			string strLinkCount = Convert.ToString(LinkQoSCount,16);
			while (strLinkCount.Length < 4)
				strLinkCount = "0" + strLinkCount;

			string qos = strLinkRssi +
				strLinkBi +
				strLinkCount;

			string nbrHops = Convert.ToString(route.Length, 16);
			while (nbrHops.Length < 2)
				nbrHops = "0" + nbrHops;

			foreach (string address in route)
			{
				nbrHops += address;
			}

			string cmdNew = "00";
			if (IsNew)
				cmdNew = "01";

			string strTransactionID = Convert.ToString(TransactionID, 16);
			while (strTransactionID.Length < 4)
				strTransactionID = "0" + strTransactionID;

			string trame =	"010A" +
				strTransactionID +
				strLength +
				cmdNew +
				terminalDevice +
				nbrHops +
				qos;

			byte commandEmitted = 0x78;
			byte commandReceived = 0x79;

			long timeout = 6000;

			if (remote) 
			{
				trame = terminalDevice + "7300" +
					trame;
				commandEmitted = 0x80;
				commandReceived = 0x81;
			}

			PrintWrite(trame);
			byte[] bufferSend = new byte[256];
			uint iLen = comport.stringToBin(trame, ref bufferSend, 0);

			GetLink();

			if (PutRequest(commandEmitted, ref bufferSend, iLen))
			{
				if (GetSDPResponse(commandReceived, ref bufferSend, ref iLen, timeout))
				{
					ReleaseLink();

					string data = Serial.binToString(bufferSend, iLen, 0);
					PrintRead(data);

					// The reply is handled as in SetSDPSearch.
					if(remote && data.Substring(4,2).Equals("81"))
					{
						if(data.Substring(6,2).Equals("00"))
						{
							comError = null;
							return true;
						}
						comError = data + " NOK";
						return false;
					}

					comError = data;
					return true;
				}

				comError = " SDP Change : no response";
			}
			else
				comError = "SDP Change : communication error";

			ReleaseLink();

			return false;

		}

		/// <summary>
		/// Raises SDPEvents for callers inside the assembly, on the caller's thread.
		/// </summary>
		internal void FireSDPEvent(SDPEvent evt)
		{
			if (sdpEvents != null)
				sdpEvents(this, evt);
		}
		
		/// <summary>
		/// Console traces of the SDP frames sent and received.
		/// </summary>
		private void PrintWrite(string data)
		{
			System.Console.WriteLine("write:" + data);
		}
		private void PrintRead(string data)
		{
			System.Console.WriteLine("read:" + data);
		}
		/// <summary>
		/// Only parameter 0x54 is supported. It is sent with no data and the reply code is the
		/// parameter plus one; a two-byte reply with status 0 carries the value in its second byte.
		/// </summary>
		public bool GetParam(short param, ref short sValue)
		{
			sValue = 0;
			if( 0x54 != param )
				return false;

            if (usingWindowsService)
                return cService.GetParam(param, ref sValue);

			GetLink();

			byte[] buffer = null;

			if( PutRequest( (byte)param, ref buffer , 0) == true )
			{
				uint iLen = 0x01;
				buffer = new byte[256];

				bool status = GetResponse( (byte)(param + 1), ref buffer, ref iLen, 800);
				if (status == true)
				{
					ReleaseLink();
					if ((2 == iLen) && (buffer[0]==0))
					{
						sValue = Convert.ToInt16( buffer[1] );
                        return true;
					}
                    return false;
				}
            }

			ReleaseLink();
			return false;
		}

		/// <summary>
		/// Only parameter 0x44 with a value from 0 to 10 is accepted. It is sent as a one-byte
		/// request, and the first byte of reply 0x45 (parameter plus one) must be 0.
		/// </summary>
		public bool SetParam(short param, short sValue)
		{
            // Global Configuration : COM CONSO
            if (0x44 == param)
            {
                if (sValue < 0 || sValue > 10)
                    return false;
            }
            else if (0x44 != param)
                return false;

            if (usingWindowsService)
                return cService.SetParam(param, sValue);

			GetLink();

            // Global Configuration : COM CONSO
            byte[] buffer = new byte[256];
            buffer[0] = (byte)sValue;
            uint iLen = 1;

            if (PutRequest((byte)param, ref buffer, iLen) == true)
            {
                bool status = GetResponse((byte)(param + 1), ref buffer, ref iLen, 800);
                if (status == true)
                {
                    ReleaseLink();

                    if (iLen > 0 && 0 == buffer[0])
                        return true;

                    return false;
                }
            }

			ReleaseLink();
			return false;
		}

		/// <summary>
		/// Asks a remote module for its type with service command 0x20. After the local send
		/// acknowledgement, where a first byte of 01 means the signal was too weak, up to three raw
		/// reads of 6 s each look for the service reply. That reply is acknowledged and kept, a
		/// 0x31 frame means the remote does not support the feature, and an invalid frame is
		/// NACKed. The kept frame must have a length byte of 15, repeat the module address at 3-8,
		/// and carry 0xA0 (the command plus 0x80) at index 9; the four values follow at 10-13.
		/// </summary>
		public bool GetRemoteType(string address, out short equipmentType, out short rssi, out short wakeupPeriod, out short hostType, out string error)
		{
			equipmentType = 0;
			rssi = 0;
			wakeupPeriod = 0;
			hostType = 0;
			error = null;

            if (usingWindowsService)
                return cService.GetRemoteType(address, out equipmentType, out rssi, out wakeupPeriod, out hostType, out error);

			if (address == null || address.Length < 12)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return false;
			}

			if (address.Length == 15)
				address = ConvertAddressToHexa(address);

			byte[] buffer = new byte[6];
			uint len = comport.stringToBin(address, ref buffer, 0);
			if (len != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return false;
			}

			byte[] answer = new byte[256];
			Array.Copy(buffer, 0, answer, 0, 6);
			answer[6] = 0x20; // false (API Level, COmPatibility)
			len = len + 1;

			GetLink();

			if (PutRequest(REQ.SEND_SERVICE, ref answer, len) == false)
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return false;
			}

			// Response services service command : be carefull not the xQUIT dan cfg xml files ... 
			if (GetResponse(RES.SEND_SERVICE, ref answer, ref len, 800) == false)
			{
				error = "Service command not Send";
				ReleaseLink();
				return false;
			}
			if (answer[0] == 0x01)
			{
				error = "radio signal power too weak";
				ReleaseLink();
				return false;
			}

			// From here answer holds raw frames, so indexes count STX, length and command.
			for (int i = 0; i < 3; i++)
			{
				len = 256;
				answer.Initialize();

				if (comport.Receive(ref answer, ref len, 6000) == false)
				{
					if (i > 2)
					{
						error = "Service command not Send";
						ReleaseLink();
						return false;
					}
				}
				else if ((CheckTrame(ref answer, len) == true))
				{
					// Real response from service command
					if (answer[2] == RES.SEND_SERVICE)
					{
						byte[] baResponse = new byte[256];
						len = FormatTrame(ref baResponse, BSC.ACK, null, 0);
						if (0 < comport.Send(ref baResponse, len))
							break;
					}
					// Response from request command
					else if (answer[2] == 0x31)
					{
						byte[] baResponse = new byte[256];
						len = FormatTrame(ref baResponse, BSC.ACK, null, 0);
						comport.Send(ref baResponse, len);
						error = "Feature not supported by the remote module";
						ReleaseLink();
						return false;
					}
				}
				else
				{
					byte[] baResponse = new byte[256];
					len = FormatTrame(ref baResponse, BSC.NACK, null, 0);
					comport.Send(ref baResponse, len);
				}
			}

			// Processing analyse start
			if (answer[1] != 15)
			{
				error = "unexpected response length";
				ReleaseLink();
				return false;
			}

			// The address in the reply starts at index 3, right after STX, length and command.
			int index = 0;
			for (index = 0; index < 6; index++)
			{
				if (answer[index + 3] != buffer[index])
				{
					index = -1;
					break;
				}
			}

			if (index < 0 || answer[9] != 0xA0)
			{
				if (index < 0)
				{
					error = "unexpected radio module address in response";
				}
				else
				{
					error = "unexpected response code";
				}
				ReleaseLink();
				return false;
			}

			equipmentType = Convert.ToInt16(answer[10]);
			rssi = Convert.ToInt16(answer[11]);
			wakeupPeriod = Convert.ToInt16(answer[12]);
			hostType = Convert.ToInt16(answer[13]);

			ReleaseLink();
			return true;
		}

		/// <summary>
		/// Same flow as GetRemoteType with service command 0x28. The reply must be at least 18
		/// bytes, come from the module, and carry 0xA8 at index 9 and 0x56 at index 10; protocol
		/// and version are the two bytes at 11-12 and 13-14, as hex.
		/// </summary>
		public bool GetRemoteFirmwareVersion(string address, out string protocol, out string version, out string error)
		{
			protocol = null;
			version = null;
			error = null;

            if (usingWindowsService)
                return cService.GetRemoteFirmwareVersion(address, out protocol, out version, out error);

			if (address == null || address.Length < 12)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return false;
			}

			if (address.Length == 15)
				address = ConvertAddressToHexa(address);

			byte[] buffer = new byte[6];
			uint len = comport.stringToBin(address, ref buffer, 0);
			if (len != 6)
			{
				error = ErrorEnum.COM_InvalidAddress;
				return false;
			}

			byte[] answer = new byte[256];
			Array.Copy(buffer, 0, answer, 0, 6);
			answer[6] = 0x28; // false (API Level, COmPatibility)
			len = len + 1;

			GetLink();

			if (PutRequest(REQ.SEND_SERVICE, ref answer, len) == false)
			{
				error = ErrorEnum.COM_RS232Error;
				ReleaseLink();
				return false;
			}

			// Reponses services SEND_SERVICE : seulement les command sses de service... 
			if (GetResponse(RES.SEND_SERVICE, ref answer, ref len, 800) == false)
			{
				error = "Service command not Send";
				ReleaseLink();
				return false;
			}

			if (answer[1] == 0x01)
			{
				error = "radio signal power too weak";
				ReleaseLink();
				return false;
			}

			for (int i = 0; i< 3; i++)
			{
				len = 256;
				answer.Initialize();

				if (comport.Receive(ref answer, ref len, 6000) == false)
				{
					if (i > 2)
					{
						error = "Service command not Send";
						ReleaseLink();
						return false;
					}
				}

				else if ((CheckTrame(ref answer, len) == true))
				{
					if (answer[2] == RES.SEND_SERVICE)
					{
						byte[] baResponse = new byte[256];
						if (0 < comport.Send(ref baResponse, FormatTrame(ref baResponse, BSC.ACK, null, 0)))
							break;
					}
					else if (answer[2] == 0x31)
					{
						byte[] baResponse = new byte[256];
						len = FormatTrame(ref baResponse, BSC.ACK, null, 0);
						comport.Send(ref baResponse, len);
						error = "Feature not supported by the remote module";
						ReleaseLink();
						return false;
					}
				}
				else
				{
					byte[] baResponse = new byte[256];
					len = FormatTrame(ref baResponse, BSC.NACK, null, 0);
					comport.Send(ref baResponse, len);
				}
			}

			// Fin du receive
			if (len < 18)
			{
				error = "unexpected response length";
				ReleaseLink();
				return false;
			}

			// The address check uses the same raw-frame indexes as GetRemoteType.
			int index = 0;
			for (index = 0; index < 6; index++)
			{
				if (answer[index + 3] != buffer[index])
				{
					index = -1;
					break;
				}
			}

			if (index < 0 || answer[9] != 0xA8 || answer[10] != 0x56)
			{
				if (index < 0)
				{
					error = "unexpected radio module address in response";
				}
				else if (answer[9] != 0xA8)
				{
					error = "unexpected response code";
				}
				else
				{
					error = "unexpected version format";
				}
				ReleaseLink();
				return false;
			}

			protocol = Serial.binToString(answer, 2, 11);
			version = Serial.binToString(answer, 2, 13);
			ReleaseLink();
			return true;

		}

        /// <summary>
        /// Sets how many seconds events stay in SDPFifo and subscribes the queueing handler, for
        /// callers that pull events with GetSDPEvent rather than handling SDPEvents.
        /// </summary>
        public void InitComInteropSDPEvents(int seconds)
        {
            SDPDepth = seconds;
            this.SDPEvents += new EventHandler(WavePort_SDPEvents);
        }

        /// <summary>
        /// Pops the oldest event younger than SDPDepth seconds and drops older ones at the same
        /// time. With depth 10 and events aged 12, 3 and 1 s, the 12 s one is dropped, the 3 s one
        /// returned, and next is true. eventType is the event's runtime type name.
        /// </summary>
        public ISDPEvent GetSDPEvent(out string eventType, out bool next)
        {
            eventType = null;
            next = false;

            if (SDPFifo == null || SDPFifo.Length == 0)
                return null;

            SDPEvent evt = null;
            lock (SDPFifoLock)
            {
                ArrayList alNew = new ArrayList();
                foreach (SDPEvent event1 in SDPFifo)
                {
                    if ((DateTime.Now - event1.time) < TimeSpan.FromSeconds(SDPDepth))
                    {
                        if (evt == null)
                            evt = event1;
                        else
                            alNew.Add(event1);
                    }
                }
                SDPFifo = new SDPEvent[alNew.Count];
                alNew.CopyTo(SDPFifo, 0);
            }

            if (evt != null)
                eventType = evt.GetType().ToString();

            next = 0 < SDPFifo.Length;

            return evt;
        }

        /// <summary>
        /// Appends e after pruning null and expired entries, and replaces the array under the lock;
        /// the copy into SDPEvent[] requires every event raised on SDPEvents to be an SDPEvent.
        /// </summary>
        private void WavePort_SDPEvents(object sender, EventArgs e)
        {
            lock (SDPFifoLock)
            {
                ArrayList alNew = new ArrayList();
                foreach (SDPEvent evt in SDPFifo)
                {
                    if (evt != null)
                    {
                        if ((DateTime.Now - evt.time) < TimeSpan.FromSeconds(SDPDepth))
                            alNew.Add(evt);
                    }
                }
                if (e != null)
                    alNew.Add(e);
                SDPFifo = new SDPEvent[alNew.Count];
                alNew.CopyTo(SDPFifo, 0);
            }
        }

        /// <summary>
        /// Replaced whole on each change, so a reader holding the old array never sees it modified.
        /// </summary>
        internal SDPEvent[] SDPFifo = new SDPEvent[0];
        /// <summary>
        /// Guards the replacement of SDPFifo in both the handler and GetSDPEvent.
        /// </summary>
        private readonly object SDPFifoLock = new object();
        /// <summary>
        /// Lifetime in seconds of queued SDP events: 10 until InitComInteropSDPEvents sets it.
        /// </summary>
        private int SDPDepth = 10;

    #endregion

		/// <summary>
		/// Signature of RadioEvent handlers, which receive the raising instance.
		/// </summary>
		public delegate void RenvetraEventHandler(WavePort sender, RenvetraEvent evt);

		/// <summary>
		/// Error texts written into draft attributes or error outputs; those ending in ": " are
		/// followed by a detail such as a parameter id, offset or command name.
		/// </summary>
		public class ErrorEnum                       
		{
			#region public variable
			// Generic errors definition
			public static string COM_RadioError						= "radio communication error";
			public static string COM_RS232Error						= "rs232 communication error";

			public static string COM_InvalidParamLength				= "invalid parameter length : ";
			public static string COM_InvalidParamValue				= "invalid parameter value : ";
			public static string COM_InvalidAddress					= "invalid address : ";
			public static string COM_InvalidBufferSize				= "invalid buffer size : ";

			public static string XML_InvalidForModule				= "invalid method for current module";
			public static string XML_GetInvalid						= "invalid Get method in the XML configuration file : ";
			public static string XML_SetInvalid						= "invalid Set method in the XML configuration file : ";
			public static string XML_ParamInvalid					= "invalid parameter in the XML configuration file : ";
			public static string XML_ParamLengthInvalid				= "invalid parameter length in the XML configuration file : ";

			public static string XML_GetUndefined					= "Get method not defined in the XML configuration file : ";
			public static string XML_SetUndefined					= "Set method not defined in the XML configuration file : ";
			public static string XML_ParamUndefined					= "parameter not defined in the XML configuration file : ";
			public static string XML_ParamLengthUndefined			= "parameter length not defined in the XML configuration file : ";

			#endregion
		}

		#region enum reason
		/// <summary>
		/// Numeric error reasons. Some members share a value (radioTimeout and communicationError,
		/// radioparam and invalidParameterValue), so converting such a value back to a name gives
		/// only one of them.
		/// </summary>
		public enum reason
		{
			// mauvais type d'argument ou environnement
			invalidArg = 0x01,
			// où peut on trouver une function non implementée ?
			notImplemented = 0x02,
 			// erreur d'exploitation de la couche série
			radioTimeout = 0x600,
			// erreur inopinée sur un port série
			radioparam = 0x800,
			// Module radio/comosante non connecté
			radioExist = 0xB00,
			// Time out d'écriture ou de lecture
			comRS232 = 0xC00,	
			missingdate = 0xD00,
			/// Argument null où non ajouté 
			nullparameter = 0x100,	// index 1 du char[] d'erreur
			/// Longueur non conforme (2 octets) => AA ou BB 
			invalidParameterLength = 0x200,
			/// Donnée non conforme à la valeur attendue
			invalidDecimalParameterValue = 0x300,
			/// Dimension de tableau non conforme (X,X,X)
			invalidArrayDimension = 0x400, // dimension du tableau
			/// Dimension de tableau non conforme (XXX)
			invalidArraySize = 0x500, // dimension du tableau
			/// Error of transmission COM<=>radio
			communicationError = 0x600,
			internalError = 0x700,
			///	Error on parameter set
			invalidParameterValue = 0x800,
			bufferTooSmall = 0x900, 
			invalidDecimalParameter = 0xA00,
		};
		#endregion
    }
}
