/*
 * Drives remote radio modules through a WavePort. Each Get or Set method turns its inputs into a
 * hex command string, sends it with Lan.RadioExchange or Lan.RadioPacket, and parses the hex reply
 * into attributes or child elements of an XmlElement called the draft. A Connect overload must run
 * first so that Lan is set; Init only stores serial settings, which the file-based Connect later
 * passes to Lan.Init. The draft carries both input and output: callers put parameters on it as
 * attributes or children, and most failures are reported by an Error attribute on it together with
 * a false return. Get and Set dispatch by name to the specific methods and hand unknown names to
 * Lan.Get or Lan.Set. Most specific methods also have a string overload that builds the draft from
 * XML text and returns OuterXml or an error string, and every draft is created from one
 * XmlDocument shared by the instance.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace Renvetra
{
	/// <summary>
	/// GuidAttribute fixes the identity that COM clients use for this class; changing the value
	/// gives the class a new COM identity.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("E0230823-7AA7-4324-AB3E-C9DB58E53819")]
	public class WaveHub : IWaveHub
    {
        #region ErrorEnum
        /// <summary>
        /// Message texts written into the draft's Error attribute. Most uses append a name to the
        /// texts that end in ": ", as in COM_InvalidParamValue + "response". The fields are static
        /// but not readonly, so a change to one message affects every instance.
        /// </summary>
        public class ErrorEnum
        {
            public static string XML_InvalidForModule = "invalid method for current module";
            public static string XML_GetInvalid = "invalid Get method in the XML configuration file : ";
            public static string XML_SetInvalid = "invalid Set method in the XML configuration file : ";
            public static string XML_ParamInvalid = "invalid parameter in the XML configuration file : ";
            public static string XML_ParamLengthInvalid = "invalid parameter length in the XML configuration file : ";
            public static string XML_GetUndefined = "Get method not defined in the XML configuration file : ";
            public static string XML_SetUndefined = "Set method not defined in the XML configuration file : ";
            public static string XML_ParamUndefined = "parameter not defined in the XML configuration file : ";
            public static string XML_ParamLengthUndefined = "parameter length not defined in the XML configuration file : ";
            public static string COM_RadioError = "radio communication error";
            public static string COM_RS232Error = "rs232 communication error";
            public static string COM_InvalidParamLength = "invalid parameter length : ";
            public static string COM_InvalidParamValue = "invalid parameter value : ";
            public static string COM_InvalidAddress = "invalid address : ";
            public static string COM_InvalidBufferSize = "invalid buffer size : ";
        }
        #endregion

        /// <summary>
        /// Port that carries every radio exchange; the Connect overloads set it and Close clears
        /// it. Every radio method dereferences it, so calling one before Connect ends in a
        /// NullReferenceException.
        /// </summary>
        protected WavePort Lan = null;

		#region SERIAL
        /// <summary>
        /// configuration de la liaison série
        /// </summary>
        int m_baudrate = 9600;
        /// <summary>
        /// The serial settings here are stored, not applied: Init overwrites them, and only
        /// Connect(string, string) passes them to Lan.Init, with m_dcbMask going unchanged as the
        /// last argument.
        /// </summary>
        short m_databits = 8;
        short m_parity = 0;
        short m_stopbit = 1;
        int m_dcbMask = 0x008504;
        #endregion

        #region LIAISON RADIO
        /// <summary>
        /// Passed as the timeout to every RadioExchange and RadioPacket call in this class. Because
        /// the field is protected, a subclass can change it for all commands at once.
        /// </summary>
        protected int m_timeoutFrame = 6100; // to 2 local seconds + 2 remote radio seconds 
        #endregion

        /// <summary>
        /// Creates every draft element this class makes. It is also the scratch document that
        /// GetDraftFromString rewrites on each call, so its content is state shared across calls on
        /// the instance.
        /// </summary>
        private System.Xml.XmlDocument draftdocument = null;

        /// <summary>
        /// Elements made with draftdocument.CreateElement are not attached to the document, so
        /// their OuterXml holds only the element itself. The WaveHub root built here serves only as
        /// the parent that GetDraftFromString fills, until that method replaces it.
        /// </summary>
        public WaveHub()
		{
            // create the Xml documen that will be used temporarly as parameters
            // for all methods with a document child as argument
            draftdocument = new System.Xml.XmlDocument();
            // The document starts as a declaration plus an empty root. GetDraftFromString replaces
            // this whole content when it is given empty or unparseable text.
            XmlProcessingInstruction instruct = draftdocument.CreateProcessingInstruction("xml", "version='1.0'");
            draftdocument.AppendChild(instruct);
            XmlElement racine = draftdocument.CreateElement("WaveHub");
            draftdocument.AppendChild(racine);
        }
        
        #region Connection
        /// <summary>
        /// Attaches an existing port and makes it load a configuration file. A null or empty
        /// configXml selects "wavehub.xml", relative to the process's current directory. The result
        /// is whatever Lan.SwitchConfiguration reports.
        /// </summary>
        public bool Connect(IWavePort thisLan, string configXml)
        {
            if (thisLan == null)
            {
                return false;
            }

            // The cast throws InvalidCastException for an IWavePort that is not a WavePort. Lan is
            // set before the configuration switch, so the port stays attached even when the method
            // returns false.
            Lan = (WavePort)thisLan;

            string filepath = "wavehub.xml";
            if (configXml != null && 0 < configXml.Length)
            {
                filepath = configXml;
            }

            return Lan.SwitchConfiguration(filepath);
        }

        /// <summary>
        /// Attaches a port without touching its configuration. The only failure is a null port,
        /// which leaves Lan as it was.
        /// </summary>
        public bool Connect(IWavePort thisLan)
        {
            if (thisLan == null)
            {
                return false;
            }

            Lan = (WavePort)thisLan;

            return true;
        }

		/// <summary>
		/// Connect to a specifid port according to XML configuration file
		/// </summary>
		/// <param name="curDirectory">configuration file in XML format, or the directory holding it, used for radio LAN info (IP, Port, PAN ID...)</param>
		/// <param name="comName">RS232 port according to the PC available port</param>
		/// <returns>null in case of error</returns>
        public IWavePort Connect(string curDirectory, string comName)
        {
            // Resolves curDirectory to a file. Null or empty uses "wavehub.xml" in the current
            // directory; otherwise the branches below decide between a file path and a directory.
            string filepath = null;

            if (curDirectory == null || curDirectory.Length == 0)
            {
                filepath = "wavehub.xml";
            }
            else if (curDirectory.ToLower().IndexOf("xml") > 0)
            {
                // Any path containing "xml" after its first character, in any case, is taken as
                // the file itself, e.g. "C:\cfg\hub.XML". A string that starts with "xml" fails
                // this test and falls through to the directory branches.
                filepath = curDirectory;
            }
            else if (curDirectory[curDirectory.Length - 1].Equals('\\') || curDirectory[curDirectory.Length - 1].Equals('/'))
            {
                // With a trailing slash or backslash the name is appended directly: "C:\cfg\"
                // becomes "C:\cfg\wavehub.xml".
                filepath = curDirectory + "wavehub.xml";
            }
            else
            {
                // Otherwise a backslash is inserted: "C:\cfg" becomes "C:\cfg\wavehub.xml".
                filepath = curDirectory + "\\wavehub.xml";
            }

            // A missing file returns null before any port is made, and Lan is left untouched.
            if (File.Exists(filepath) == false)
            {
                return null;
            }

            // Lan is replaced before Init runs, so when Init fails the method returns null while
            // Lan still holds the new, uninitialised port. The settings used are the ones last
            // given to this class's Init, or else the field defaults 9600, 8, 0, 1 and the stored
            // mask.
            Lan = new WavePort(filepath, comName);

            // sub item from the XML could be forgotten here
            if (Lan.Init(
                m_baudrate,
                m_databits,
                m_parity,
                m_stopbit,
                m_dcbMask
                ))
            {
                return Lan;
            }

            return null;
        }
		#endregion

		/// <summary>
		/// Init serial port
		/// This method could be used before method "Connect" in order to choose serial communication parameters
		/// if not called, default parameters are used
		/// </summary>
		/// <param name="baudrate">baud rate from 4800 to 115200 Bps (9600 default)</param>
		/// <param name="dataBits">data bits from 5 to 8 (8 default)</param>
		/// <param name="parity">0=none, 1=odd, 2=even, 3=mark, 4=space (0 default)</param>
		/// <param name="stopbit">0=1, 1=1.5, 2=2 (1 default)</param>
		/// <param name="dcbMask">DCBMask acording to CE help DCBMask</param>
		/// <returns>false if setting fail</returns>
		public bool Init(int baudrate, short dataBits, short parity, short stopbit, int dcbMask)
		{
            // Only stores the values; nothing is checked or sent. The result is therefore always
            // true, and a bad value surfaces later, when Connect(string, string) hands it to
            // Lan.Init.
            m_baudrate = baudrate;
            m_databits = dataBits;
            m_parity = parity;
            m_stopbit = stopbit;
            m_dcbMask = dcbMask;
            return true;
        }
        
        /// <summary>
		/// Close the serial port
		/// This method must be call before closing the application
		/// </summary>
		public void Close()
		{
            // Requires Lan to be set. A Close before any Connect, or a second Close, dereferences
            // null and throws NullReferenceException.
            Lan.Close();
            Lan = null;
        }

        /// <summary>
        /// Appends an OpMode child to the draft and lets Lan.bitsToElement expand the mode into it.
        /// opMode is read as hex into a 16-bit signed value, so "ffff" becomes -1, and more than
        /// four hex digits overflow and throw.
        /// </summary>
        private void ExtractOpMode(string address, string opMode, ref XmlElement draft)
        {
            XmlElement opElement = draft.OwnerDocument.CreateElement("OpMode");
            opElement = (XmlElement)draft.AppendChild(opElement);
            Lan.bitsToElement(Convert.ToInt16(opMode, 16), ref opElement, "01");
        }

        /// <summary>
        /// Initialise draft element in case of null instance
        /// and check error message in case of element instance
        /// </summary>
        /// <param name="address"></param>
        /// <param name="draft"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        bool CheckParameters(string address, ref XmlElement draft, string id)
        {
            // Calls in this class pass address by ref, so they bind to the private overload
            // further down. This one creates the draft the same way, but writes the
            // invalid-address Error itself and returns false.
            if (draft == null)
            {
                draft = draftdocument.CreateElement(id);
            }
            else if (draft.NodeType != XmlNodeType.Element)
            {
                return false;
            }

            if (address == null || address.Length == 0)
            {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidAddress);
                return false;
            }

            return true;
        }

        #region UNIVERSAL SET or GET
        /// <summary>
        /// Renvetra System Management Exchange
        /// to control and manage a regular or a wavehub
        /// 
        /// result as XML draft of command under draft element attribute DraftCommand
        /// in case of error, "Error" is added in the draft element attribute
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="id"></param>
        /// <param name="draft"></param>
        /// <returns></returns>
        public bool Get(string address, string repeater, string id, ref XmlElement draft)
        {
            // Universal reader: it normalises the name, dispatches to a specific Get method or to
            // Lan.Get, and on success strips exchange bookkeeping from the draft. It returns true
            // only when the chosen method returned true.
            bool ret = true;
            string getid = id.ToLower();
            int search = getid.IndexOf("get");
            // A leading "get" in any case is cut off, and the rest of id is kept as typed:
            // "GetDate" and "getDate" both become "Date", while "Date" is used as is. The
            // comparisons below are case-sensitive, so "getdate" becomes "date" and goes to
            // Lan.Get.
            if (search == 0)
            {
                getid = id.Substring(3);
            }
            else
            {
                getid = id;
            }

            if (draft == null)
            {
                // A null draft is created here with the normalised name. The specific method's
                // CheckParameters then finds an element and keeps it.
                draft = draftdocument.CreateElement(getid);
            }

            if (getid.Equals("Date"))
            {
                ret = GetDate(address, repeater, ref draft);
            }
            else if (getid.Equals("RSSI"))
            {
                ret = GetRSSI(address, repeater, ref draft);
            }
            else if (getid.Equals("Firmware"))
            {
                ret = GetFirmware(address, repeater, ref draft);
            }
            else if (getid.Equals("GroupNumber"))
            {
                ret = GetGroupNumber(address, repeater, ref draft);
            }
            else if (getid.Equals("Scheduler"))
            {
                ret = GetScheduler(address, repeater, ref draft);
            }
            else if (getid.Equals("WakeUp"))
            {
                ret = GetWakeUp(address, repeater, ref draft);
            }
            else if (getid.Equals("FriendlyName"))
            {
                ret = GetFriendlyName(address, repeater, ref draft);
            }
            else if (getid.Equals("NbSensor"))
            {
                ret = GetNbSensor(address, repeater, ref draft);
            }
            else if (getid.Equals("SensorBase"))
            {
                ret = GetSensorBase(address, repeater, ref draft);
            }
            else if (getid.Equals("SensorData"))
            {
                ret = GetSensorData(address, repeater, ref draft);
            }
            else if (getid.Equals("PeriodicData"))
            {
                ret = GetPeriodicData(address, repeater, ref draft);
            }
            else if (getid.Equals("SpecificSensorList"))
            {
                ret = GetSpecificSensorList(address, repeater, ref draft);
            }
            else if (getid.Equals("DataRefresh"))
            {
                ret = GetDataRefresh(address, repeater, ref draft);
            }
            else if (getid.Equals("DataRefreshById"))
            {
                ret = GetDataRefreshById(address, repeater, ref draft);
            }
            else
            {
                // Names without a local handler go to Lan.Get, and the id as the caller gave it is
                // kept on the draft in a "missing" attribute.
                draft.SetAttribute("missing", id);
                ret = Lan.Get(address, repeater, getid, ref draft);
            }

            // Cleanup runs only on success, so a failing draft keeps the Send, Receive and Address
            // attributes that the exchange left on it.
            if (ret == true)
            {
                draft.RemoveAttribute("Address");
                draft.RemoveAttribute("Send");
                draft.RemoveAttribute("Receive");
                // Each "data" node found by Serial.SelectSingleNode is removed from draft and the
                // search is repeated until it returns null.
                XmlElement datael = (XmlElement)Serial.SelectSingleNode(draft, "//data");
                while (datael != null)
                {
                    draft.RemoveChild(datael);
                    datael = (XmlElement)Serial.SelectSingleNode(draft, "//data");
                }
            }

            return ret;
        }
		#endregion

		#region GET METHODS

        /// <summary>
        /// Get the actual date
        /// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
        /// <returns></returns>
        public bool GetDate(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "12" and expects a reply of at least 14 characters. Characters 2 to 13
            // hold the remote's date, which Lan.decodeDate turns into a DateTime and a day number.
            if (!CheckParameters(ref address, ref draft, "Date"))
            {
                return false;
            }

            string error = null;
            string send = "12";
            string receive = null;
            short dayNumber = 0;
            receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);
            // Placeholder only: decodeDate overwrites it on success, and otherwise it is never
            // written to the draft.
            DateTime retdate = System.DateTime.Now;

            if (receive != null)
            {
                // A short non-null reply sets Error, and unlike the decode failure below it
                // returns false only at the end, without a Send attribute.
                if (receive.Length < 14)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_RadioError);
                }
                else if (Lan.decodeDate(receive.Substring(2, 12), ref retdate, ref dayNumber))
                {
                    // Written as "dd/MM/yyyy HH:mm", the exact form SetDate tries first, so a
                    // GetDate result can be fed back to SetDate.
                    draft.SetAttribute("Date", retdate.ToString("dd/MM/yyyy HH:mm"));
                    draft.SetAttribute("DayOfWeek", retdate.DayOfWeek.ToString());
                    draft.SetAttribute("DayNumber", dayNumber.ToString());
                    return true;
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "Date");
                    return false;
                }
            }
            else
            {
                // A null reply means the exchange itself failed. The request text is kept in Send,
                // next to the error that RadioExchange reported.
                draft.SetAttribute("Send", send);
                draft.SetAttribute("Error", error);
            }

            return false;
        }

        /// <summary>
		/// Get the actual date
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <param name="error"></param>
		/// <returns></returns>
        public bool GetDate(string address, string repeater, ref string draft, ref string error)
        {
            // String form of GetDate. The XML overload creates the element; on success its
            // OuterXml replaces draft. On failure draft is left unchanged and error takes the
            // Error attribute, or an empty string if none was set.
            XmlElement draftElem = null;

            if (GetDate(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get RSSI level measured by the Sensor at the time of reception of wakeup telegram
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft">RSSI -93 dBm up to 0</param>
		/// <returns></returns>
        public bool GetRSSI(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "20" and needs a reply of at least 10 characters, of which only the
            // byte at characters 4 and 5 is used.
            if (!CheckParameters(ref address, ref draft, "RSSI"))
            {
                return false;
            }

            string error = null;
            string receive = null;

            string send = "20";

            receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);
            if (receive != null)
            {
                if (receive.Length < 10)
                {
                    // A short reply falls through to the common failure path, with this text as
                    // the Error attribute.
                    error = "radio response length";
                }
                else
                {
                    // The RSSI byte at characters 4-5 of the reply is a signed level in dBm.
                    int rssi = (sbyte)Convert.ToByte(receive.Substring(4, 2), 16);

                    // Example: characters "a5" give byte 165, which as an sbyte is -91, so the
                    // draft gets RSSI="-91".
                    draft.SetAttribute("RSSI", rssi.ToString());

                    return true;
                }
            }

            draft.SetAttribute("Error", error);

            return false;
        }

		/// <summary>
		/// Get RSSI level measured by the Sensor at the time of reception of wakeup telegram
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft">RSSI -93 dBm up to 0</param>
		/// <param name="error"></param>
		/// <returns></returns>
        public bool GetRSSI(string address, string repeater, ref string draft, ref string error)
        {
            // Same wrapper pattern as GetDate; the draft text comes back as a single RSSI element.
            XmlElement draftElem = null;
            if (GetRSSI(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get Group Number for the sensor to be included
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
        public bool GetGroupNumber(string address, string repeater, ref XmlElement draft)
        {
            // No local decoding: once the draft is ready, the request is delegated to Lan.Get
            // under the name "GroupNumber", and its result is returned as is.
            if (!CheckParameters(ref address, ref draft, "GroupNumber"))
            {
                return false;
            }

            return Lan.Get(address, repeater, "GroupNumber", ref draft);
        }


		/// <summary>
		/// Get Group Number for the sensor to be included
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <param name="error"></param>
		/// <returns></returns>
        public bool GetGroupNumber(string address, string repeater, ref string draft, ref string error)
        {
            // Wrapper: GetGroupNumber creates the element, and whatever attributes Lan.Get put on
            // it come back in the OuterXml.
            XmlElement draftElem = null;

            if (GetGroupNumber(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;

        }

		/// <summary>
		/// Get Firmware 
		/// Packet format fixed : Data[2] = [00-ff]
		/// and appended to the XML draft the firmware application version
		/// </summary>
		/// <param name="draft"></param>
		/// <returns>string</returns>
		public bool GetFirmware(string address, string repeater, ref XmlElement draft)
		{
            // Sends command "28" and accepts only a reply of exactly 12 characters.
            if (!CheckParameters(ref address, ref draft, "Firmware"))
            {
                return false;
            }

            string send = "28";
            string error = null;
            string receive = null;

            receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);
            
			if(receive != null)
			{
				// the message should be : 0X2833XXXX
				if (receive.Length == 12)
				{
                    // The last four characters are stored unchanged as text; for example, a reply
                    // ending in "0102" gives Firmware="0102".
                    draft.SetAttribute("Firmware", receive.Substring(receive.Length - 4));

                    return true;
				}
				else
				{
                    // Any other length is rejected with the bare buffer-size message and no reply
                    // text.
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                    return false;
				}
			}

            draft.SetAttribute("Error", error);

			return false;

		}

		/// <summary>
		/// Get Firmware 
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
        /// <param name="error"></param>
		/// <returns>string</returns>
        public bool GetFirmware(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetFirmware(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get friendly name for the station, with layout or end user info
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
        public bool GetFriendlyName(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "14". The reply must carry at least 66 characters: the 2-character
            // header plus 64 hex digits for a 32-byte name.
            if (!CheckParameters(ref address, ref draft, "FriendlyName"))
            {
                return false;
            }

            string error = null;
            string send = "14";
            string receive = null;
            receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                // Get100ByteFriendlyName
                if (receive.Length < 66)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_RadioError);
                    return false;
                }
                else
                {
                    
                    // la chaîne retournée est sur 100 caractères (0-99)
                    // les 2 premiers (0,1) sont l'entête 15
                    // receive contient donc, à partir de l'index 2, 32 caractères = Friendly Name
                    string hexname = receive.Substring(2);
                    byte[] namearray = new byte[32];
                    for (int c = 0; c < 32; c++)
                    {
                        // Each pair of hex digits becomes one byte. Only the first 64 digits after
                        // the header are read, so longer replies are accepted and their extra text
                        // is ignored.
                        namearray[c] = Convert.ToByte(hexname.Substring((c * 2), 2), 16);
                    }
                    System.Text.ASCIIEncoding ascii = new ASCIIEncoding();
                    // ASCIIEncoding turns bytes above 0x7F into "?", so such names do not
                    // round-trip.
                    char[] chars = ascii.GetChars(namearray);
                    string retname = "";
                    foreach (char ch in chars)
                    {
                        retname += ch.ToString();
                    }
                    // replace nulle by space
                    retname = retname.Replace("\0", " ");

                    // Trailing padding is not trimmed: a remote name "Hub" followed by 29 zero
                    // bytes comes back as "Hub" plus 29 spaces.
                    draft.SetAttribute("FriendlyName", retname);
                    return true;
                }
            }

            draft.SetAttribute("Send", send);
            draft.SetAttribute("Error", error);

            return false;

        }
        /// <summary>
        /// String form of GetFriendlyName, with the same pattern as the other Get wrappers:
        /// OuterXml on success, the Error attribute otherwise.
        /// </summary>
        public bool GetFriendlyName(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem  = null;

            if (GetFriendlyName(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get the number of sensors in the sensor's table
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
        public bool GetNbSensor(string address, string repeater, ref XmlElement draft)
        {
            // Delegated entirely to Lan.Get under the name "NbSensor"; the result and any
            // attributes it sets come from there.
            if (!CheckParameters(ref address, ref draft, "NbSensor"))
            {
                return false;
            }

            return Lan.Get(address, repeater, "NbSensor", ref draft);
        }

		/// <summary>
		/// Get the number of sensors in the sensor's table
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <param name="error"></param>
		/// <returns></returns>
        public bool GetNbSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetNbSensor(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get scheduler of a wavehub
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
        public bool GetScheduler(string address, string repeater, ref XmlElement draft)
        {
            // Delegated to Lan.Get under the name "Scheduler", with no local parsing.
            if (!CheckParameters(ref address, ref draft, "Scheduler"))
            {
                return false;
            }

            return Lan.Get(address, repeater, "Scheduler", ref draft);
        }

		/// <summary>
		/// Get scheduler of a wavehub
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <param name="error"></param>
		/// <returns></returns>
        public bool GetScheduler(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetScheduler(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get wakeup period
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
        public bool GetWakeUp(string address, string repeater, ref XmlElement draft)
        {
            // Delegated to Lan.Get under the name "WakeUp", with no local parsing.
            if (!CheckParameters(ref address, ref draft, "WakeUp"))
            {
                return false;
            }

            return Lan.Get(address, repeater, "WakeUp", ref draft);
        }

		/// <summary>
		/// Get wakeup period
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <param name="error"></param>
		/// <returns></returns>
        public bool GetWakeUp(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetWakeUp(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");
            return false;
        }

		/// <summary>
		/// Get Sensor Base
		/// Packet format : Data[8 + 14 x (n-1)] = [sensor initialisation defined as follow: m1 m2 f1 73 ID0 ID1 addr0..addr5 grp nr rep1(5 bytes) rep2(5 bytes) rep3(s bytes)].
		/// </summary>
		/// <param name="draft"></param>
		/// <returns>string</returns>
		public bool GetSensorBase(string address, string repeater, ref XmlElement draft)
		{
            // Reads the sensor table with command "16" through Lan.RadioPacket and rebuilds it as
            // Sensor child elements, one per 56-character record.
            if (!CheckParameters(ref address, ref draft, "SensorBase"))
            {
                return false;
            }

            string error = null;

            string SSendData = "16";

			string retbuf = Lan.RadioPacket(address, SSendData, repeater, this.m_timeoutFrame, ref error);

			if(retbuf != null)
			{

                // Ten characters are the least that holds the header fields read below. A shorter
                // reply is reported with its text in Receive.
                if (retbuf.Length < 10)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                    draft.SetAttribute("Receive", retbuf);
                    return false;
                }

                // Header layout: characters 2-3 hold the current block number, 4-5 the block
                // total, and 6-7 the number of sensors in the whole table, each as a hex byte.
                int total = System.Convert.ToInt32(retbuf.Substring(4, 2), 16);
                int bloc = System.Convert.ToInt32(retbuf.Substring(2, 2), 16);
                int nbstr = System.Convert.ToInt32(retbuf.Substring(6, 2), 16);
				// Records of the first block start at character 10, and its record count is the
				// hex byte just before them, at 8-9.
				int perbloc = 10;

				string strret = null;

				int sstr = 0;

                // Stops when a block number exceeds the total, when as many records as the header
                // announced have been read, or when the position runs past the reply.
                while(((bloc <= total)) && (sstr < nbstr) && (perbloc < retbuf.Length))
                {
                    // Each block's record count sits in the two characters before its first record.
                    for (int nbsstr = System.Convert.ToInt32(retbuf.Substring(perbloc - 2, 2), 16), j = 0; j < nbsstr; j++)
					{
						// A record is 56 characters: ID 4, address 12, group 2, repeater count 2
						// and three 12-character repeater addresses. A truncated record ends the
						// block.
						if (perbloc + 56 > retbuf.Length)
						{
							break;
						}

						// sensor ID interpretation	( TEXT )
						string sensorid = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc, 4), 16), 10);
						// sensor address
						string sensoradd = retbuf.Substring(perbloc + 4, 12);
						// group number interpretation ( TEXT )
						string groupnum = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc + 16, 2), 16), 10);
						// repeater count interpretation ( TEXT )
						string repeaterCount = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc + 18, 2), 16), 10);

                        // Placeholders; the three Substring calls below always overwrite them.
                        string[] repeaters = { "XXXXXXXXXXXX", "XXXXXXXXXXXX", "XXXXXXXXXXXX" };

						// Repeater addresses are copied as raw text, whatever RepeaterCount says.
						repeaters[0] = retbuf.Substring(perbloc+20, 12);
						repeaters[1] = retbuf.Substring(perbloc+32, 12);
						repeaters[2] = retbuf.Substring(perbloc+44, 12);

						// Example: ID "0019" gives ID="25" and group "03" gives GroupNumber="3";
						// the address is kept as the 12 hex characters it arrived as.
						strret = strret + 
							"<Sensor ID=\"" + sensorid + 
							"\" Address=\"" + sensoradd + 
							"\" GroupNumber=\"" + groupnum + 
							"\" RepeaterCount=\"" + repeaterCount + 
							"\" Rep1=\"" + repeaters[0] + 
							"\" Rep2=\"" + repeaters[1] + 
							"\" Rep3=\"" + repeaters[2] + 
							"\"" + "/>";

                        sstr++;
                        
                        // Moves to the next record. sstr counts records across all blocks and is
                        // compared with the header's sensor total.
                        perbloc = perbloc + 56;
                    }

                    // Reads the next block's number, then skips its 10-character header.
                    if (perbloc + 4 <= retbuf.Length)
                    {
                        // Between blocks, the next block number sits 2 characters past the end of
                        // the last record. The following 10-character header leaves the next
                        // record count at perbloc - 2 once perbloc is advanced.
                        bloc = System.Convert.ToInt32(retbuf.Substring(perbloc + 2, 2), 16);
                    }
                    // The advance happens even without a new block number, so each pass moves at
                    // least 10 characters. Example: one block with one sensor is 66 characters;
                    // after the record perbloc is 66, no block number is read, perbloc becomes 76,
                    // and the loop ends because sstr equals the announced count.
                    perbloc = perbloc + 10;
				}
                

				// adding Number of sensors from Sensor base
                draft.SetAttribute("NbSensor", nbstr.ToString());
                // building dynamically result packet
                if (strret != null)
                {
                    // InnerXml replaces any children the caller put on the draft; when no record
                    // was parsed, those children are left in place. NbSensor comes from the
                    // header, so it can exceed the records parsed from a truncated reply.
                    draft.InnerXml = strret;
                }

				// Any reply of at least 10 characters returns true, even if no record could be
				// parsed.
				return true;
			}
			else
			{
                // A null packet leaves only the error that RadioPacket reported.
                draft.SetAttribute("Error", error);
                return false;
            }
		}

        /// <summary>
        /// Get Sensor Base
		/// Packet format : Data[8 + 14 x (n-1)] = [sensor initialisation defined as follow: m1 m2 f1 73 ID0 ID1 addr0..addr5 grp nr rep1(5 bytes) rep2(5 bytes) rep3(s bytes)].
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool GetSensorBase(string address, string repeater, ref string draft, ref string error)
        {
            // String form; the parsed Sensor children appear inside the returned OuterXml.
            XmlElement draftElem = null;

            if (GetSensorBase(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get sensor data
		/// Packet format : Data[6 + 11 x (n-1)] = available and default sensor data defined as follow: [m1 m2] [m3] [m4] [ID0 ID1] [r/w] [c0...c9.] 
		/// </summary>
		/// <param name="draft"></param>
		/// <returns>string</returns>
		public bool GetSensorData(string address, string repeater, ref XmlElement draft)
		{
            // Reads current data for every sensor with command "18" via Lan.RadioPacket. Each
            // record becomes a Sensor element, and the record's size depends on its status.
            if (!CheckParameters(ref address, ref draft, "SensorData"))
            {
                return false;
            }

            string error = null;

            string SSendData = "18";

			string retbuf = Lan.RadioPacket(address, SSendData, repeater, this.m_timeoutFrame, ref error);

            if (retbuf != null)
			{
				// Six characters are the minimum for the header fields read here; shorter replies
				// go back in Receive.
				if (retbuf.Length < 6)
				{
				    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
				    draft.SetAttribute("Receive", retbuf);
				    return false;
				}

				int total = System.Convert.ToInt32(retbuf.Substring(4,2), 16);	// Nb Bloc
                int bloc = System.Convert.ToInt32(retbuf.Substring(2, 2), 16);	// Bloc
				// Unlike GetSensorBase, this header has no table total: the first block's record
				// count is at 6-7 and its records start at 8.
				int perbloc = 8;
				
				string strret = null;
				int nbsstr = 0;

                // Continues while block numbers stay within the total and at least one minimal
                // 6-character record remains.
                while ((bloc <= total) && (perbloc + 6 <= retbuf.Length))
                {
                   
                    // Block start position; it is compared after the block to detect a pass that
                    // consumed nothing.
                    int blocstart = perbloc;
                    for (int nbsstrbloc = System.Convert.ToInt32(retbuf.Substring(perbloc - 2, 2), 16), j = 0; j < nbsstrbloc; j++)
                    {
                        if (perbloc + 6 > retbuf.Length)
                        {
                            break;
                        }

                        // ID and status arrive as hex and are rendered in decimal: "0019" and "02"
                        // give ID="25" and DataStatus="2".
                        string sensorid = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc, 4), 16), 10);
                        string dataStatus = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc + 4, 2), 16), 10);

                        // Statuses 1 and 3 carry no data, only the 6 characters of ID and status.
                        // LastRadioExchange is True for 1 and False for 3.
                        if ("1" == dataStatus || "3" == dataStatus)
                        {
                            string result = "False";
                            if ("1" == dataStatus)
                            {
                                result = "True";
                            }

                            // status on error
                            strret = strret +
                                "<Sensor ID=\"" + sensorid +
                                "\" DataStatus=\"" + dataStatus +
                                "\" DataAvailable=\"False\" " +
                                "LastRadioExchange=\"" + result + "\" " +
                                "/>";

                            perbloc = perbloc + 6;
                        }
                        else if ("0" == dataStatus || "2" == dataStatus)
                        {
                            // A data record is ID 4, status 2, date 12 and size 2 characters,
                            // followed by size bytes written as 2 hex digits each. If any part
                            // would run past the reply, the block stops here.
                            if (perbloc + 20 > retbuf.Length
                                || perbloc + 20 + System.Convert.ToInt32(retbuf.Substring(perbloc + 18, 2), 16) * 2 > retbuf.Length)
                            {
                                break;
                            }

                            // Status 0 gives LastRadioExchange True and 2 gives False, so statuses
                            // 0 and 1 map to True and 2 and 3 to False.
                            string result = "False";
                            if ("0" == dataStatus)
                            {
                                result = "True";
                            }

                            // status up to date
                            strret = strret +
                                "<Sensor ID=\"" + sensorid +
                                "\" DataStatus=\"" + dataStatus +
                                "\" DataAvailable=\"True\" " +
                                "LastRadioExchange=\"" + result + "\"";

                            // Placeholders. If Lan.decodeDate cannot read the 12 date characters,
                            // the element simply has no DataUpdateDate.
                            DateTime datadate = System.DateTime.Now;
                            short daynumber = 1;
                            if (Lan.decodeDate(retbuf.Substring(perbloc + 6, 12), ref datadate, ref daynumber))
                            {
                                strret = strret + " DataUpdateDate=\"" + datadate.ToString("dd/MM/yyyy HH:mm") + "\" ";
                            }

                            int datasize = System.Convert.ToInt32(retbuf.Substring(perbloc + 18, 2), 16);
                            // The data is kept as its hex text, without decoding.
                            string data = retbuf.Substring(perbloc + 20, datasize * 2);

                            strret = strret +
                                " Data=\"" + data + "\" ";

                            strret = strret + "/>";

                            // Example: size byte "02" means 4 data characters, so the record spans
                            // 20 + 4 = 24 characters.
                            perbloc = perbloc + (20 + datasize * 2);
                        }
                        
                        // Counted for each record position visited, including one whose status is
                        // outside 0 to 3. Such a status consumes no characters, so the same
                        // position is read again for the rest of the block's count.
                        nbsstr++;
                    }

                    // Only while more blocks are announced: the next block number is 2 characters
                    // past the last record, and its records begin 8 characters later.
                    if (bloc < total && perbloc + 4 <= retbuf.Length)
                    {
                        bloc = System.Convert.ToInt32(retbuf.Substring(perbloc + 2, 2), 16);
                        perbloc = perbloc + 8;
                    }

                    // Ends parsing when nothing in the pass moved perbloc, e.g. a truncated first
                    // record; without this the loop would repeat with no end.
                    if (perbloc == blocstart)
                    {
                        break;
                    }
                }

				// NbSensor counts the record positions parsed, not a header field, so a truncated
				// reply gives a smaller number.
				draft.SetAttribute("NbSensor", nbsstr.ToString());

				// building dynamically result packet
                if (strret != null)
                {
                    draft.InnerXml = strret;
                }

				return true;
			}
			else
			{
                draft.SetAttribute("Error", error);

                return false;
            }
		}

        /// <summary>
        /// Get sensor data
		/// Packet format : Data[6 + 11 x (n-1)] = available and default sensor data defined as follow: [m1 m2] [m3] [m4] [ID0 ID1] [r/w] [c0...c9.] 
        /// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool GetSensorData(string address, string repeater, ref string draft, ref string error)
        {
            // String form; the Sensor children with their Data attributes come back inside the
            // OuterXml.
            XmlElement draftElem = null;

            if (GetSensorData(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get the default value of the Periodic Request
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool GetPeriodicData(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "22" through RadioExchange and returns the remote's periodic data as
            // hex text, together with its size.
            if (!CheckParameters(ref address, ref draft, "PeriodicData"))
            {
                return false;
            }

            string error = null;

            string SSendData = "22";

            string retbuf = Lan.RadioExchange(address, SSendData, repeater, this.m_timeoutFrame, ref error);

            if (retbuf != null)
            {
                // The byte at characters 2-3 is the data length in bytes.
                int length = System.Convert.ToInt32(retbuf.Substring(2, 2), 16);

                // The reply must be exactly header plus data: for length 3 that is 4 + 6 = 10
                // characters. Anything else is rejected, with the reply in Receive.
                if (retbuf.Length == 4 + (2 * length))
                {
                    draft.SetAttribute("DataSize", length.ToString());
                    // PeriodicData is everything after the 4-character header, the same hex form
                    // that SetPeriodicData takes.
                    draft.SetAttribute("PeriodicData", retbuf.Substring(4));

                    return true;
                }
                else
                {
                    draft.SetAttribute("Receive", retbuf);
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "Response");
                    return false;
                }
            }
            else
            {
                draft.SetAttribute("Error", error);

                return false;
            }
        }

        public bool GetPeriodicData(string address, string repeater, ref string draft, ref string error)
        {
            // Same wrapper pattern; the DataSize and PeriodicData attributes come back in the
            // OuterXml.
            XmlElement draftElem = null;

            if (GetPeriodicData(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Get specific sensor data.
		/// id[i] i in [0..4]
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft">IDi</param>
		/// <returns></returns>
        public bool GetSpecificSensorList(string address, string repeater, ref XmlElement draft)
        {
            // Same request as GetSensorData but for chosen sensors: IDs come from the draft's ID0
            // to ID4 attributes and are sent with command "32" via RadioPacket.
            if (!CheckParameters(ref address, ref draft, "SpecificSensorList"))
            {
                return false;
            }

            string error = null;

            string sensor = null;
            int sensorcount = 0;
            // Reads at most five IDs and stops at the first missing one, so ID0, ID1 and ID3 send
            // only two.
            for (; sensorcount < 5; sensorcount++)
            {
                string sensorID = draft.GetAttribute("ID" + sensorcount.ToString());
                if (sensorID == "" || sensorID == null)
                {
                    break;
                }
                // IDs are decimal in the draft and are sent as 4 hex digits: "300" becomes "12c",
                // padded to "012c". A non-numeric ID throws FormatException.
                sensorID = System.Convert.ToString(System.Convert.ToInt32(sensorID, 10), 16);
                while (sensorID.Length < 4)
                {
                    sensorID = "0" + sensorID;
                }
                sensor = sensor + sensorID;
            }
            // The count goes out as two hex digits, "02" for two IDs. With no IDs the request is
            // just "32" followed by "00", because concatenating a null string adds nothing.
            string NbSensor = System.Convert.ToString(sensorcount, 16);
            while (NbSensor.Length < 2)
            {
                NbSensor = "0" + NbSensor;
            }

            string SSendData = "32" + NbSensor + sensor;

            string retbuf = Lan.RadioPacket(address, SSendData, repeater, this.m_timeoutFrame, ref error);

            if (retbuf != null)
            {
                if (retbuf.Length < 6)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                    draft.SetAttribute("Receive", retbuf);
                    return false;
                }

                int total = System.Convert.ToInt32(retbuf.Substring(4, 2), 16);	// Nb Bloc
                int bloc = System.Convert.ToInt32(retbuf.Substring(2, 2), 16);	// Bloc
                int perbloc = 8;

                string strret = null;
                int nbsstr = 0;

                // Parsing below mirrors GetSensorData record for record, so a change to the reply
                // layout has to be made in both places.
                while ((bloc <= total) && (perbloc + 6 <= retbuf.Length))
                {
                    int nbsstrbloc = System.Convert.ToInt32(retbuf.Substring(perbloc - 2, 2), 16);

                    int blocstart = perbloc;
                    // sensorcount is reused here as the record index; the request has already been
                    // built from it.
                    for (sensorcount = 0; sensorcount < nbsstrbloc; sensorcount++)
                    {
                        if (perbloc + 6 > retbuf.Length)
                        {
                            break;
                        }

                        string sensorid = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc, 4), 16), 10);
                        string dataStatus = System.Convert.ToString(System.Convert.ToInt32(retbuf.Substring(perbloc + 4, 2), 16), 10);

                        if ("1" == dataStatus || "3" == dataStatus)
                        {
                            string result = "False";
                            if ("1" == dataStatus)
                            {
                                result = "True";
                            }

                            // status on error
                            strret = strret +
                                "<Sensor ID=\"" + sensorid +
                                "\" DataStatus=\"" + dataStatus +
                                "\" DataAvailable=\"False\" " +
                                "LastRadioExchange=\"" + result + "\" " +
                                "/>";

                            perbloc = perbloc + 6;
                        }
                        else if ("0" == dataStatus || "2" == dataStatus)
                        {
                            if (perbloc + 20 > retbuf.Length
                                || perbloc + 20 + System.Convert.ToInt32(retbuf.Substring(perbloc + 18, 2), 16) * 2 > retbuf.Length)
                            {
                                break;
                            }

                            string result = "False";
                            if ("0" == dataStatus)
                            {
                                result = "True";
                            }

                            // status up to date
                            strret = strret +
                                "<Sensor ID=\"" + sensorid +
                                "\" DataStatus=\"" + dataStatus +
                                "\" DataAvailable=\"True\" " +
                                "LastRadioExchange=\"" + result + "\"";

                            DateTime datadate = System.DateTime.Now;
                            short daynumber = 1;
                            if (Lan.decodeDate(retbuf.Substring(perbloc + 6, 12), ref datadate, ref daynumber))
                            {
                                strret = strret + " DataUpdateDate=\"" + datadate.ToString("dd/MM/yyyy HH:mm") + "\" ";
                            }

                            int datasize = System.Convert.ToInt32(retbuf.Substring(perbloc + 18, 2), 16);
                            string data = retbuf.Substring(perbloc + 20, datasize * 2);

                            strret = strret +
                                " Data=\"" + data + "\" ";

                            strret = strret + "/>";

                            perbloc = perbloc + (20 + datasize * 2);
                        }
                        
                        nbsstr++;
                    }

                    if (bloc < total && perbloc + 4 <= retbuf.Length)
                    {
                        bloc = System.Convert.ToInt32(retbuf.Substring(perbloc + 2, 2), 16);
                        perbloc = perbloc + 8;
                    }

                    if (perbloc == blocstart)
                    {
                        break;
                    }
                }

                // As in GetSensorData, NbSensor counts the record positions parsed from the reply.
                draft.SetAttribute("NbSensor", nbsstr.ToString());

                // building dynamically result packet
                draft.InnerXml = strret;

                return true;
            }
            else
            {
                draft.SetAttribute("Error", error);

                return false;
            }
        }

        public bool GetSpecificSensorList(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;
            // Unlike the Set wrappers, the parse result is not tested. The element it yields,
            // possibly one carrying a parse Error, goes into the request either way.
            GetDraftFromString("SpecificSensorList", draft, ref draftElem);

            if (GetSpecificSensorList(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Immediate Data Refresh
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool GetDataRefresh(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "30" and reports success only when characters 2-3 of the reply are
            // "00". Nothing is added to the draft on success.
            if (!CheckParameters(ref address, ref draft, "DataRefresh"))
            {
                return false;
            }

            string error = null;

            string receive = null;
            string send = "30";

            receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

			if (receive != null && "00" == receive.Substring(2,2))
			{
				return true;
			}

            // Reached for a null reply and also for a reply with another status; in the latter
            // case error is whatever RadioExchange left in it.
            draft.SetAttribute("Error", error);

            return false;
        }

        public bool GetDataRefresh(string address, string repeater, ref string draft, ref string error)
        {
            // On success the draft text is an empty DataRefresh element, since the XML overload
            // adds nothing to it.
            XmlElement draftElem = null;

            if (GetDataRefresh(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Immediate data refresh by ID
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft">IDi</param>
		/// <returns></returns>
        public bool GetDataRefreshById(string address, string repeater, ref XmlElement draft)
        {
            // Asks for an immediate refresh of up to five sensors named by ID0 to ID4. They are
            // encoded exactly as in GetSpecificSensorList, but with command "34".
            if (!CheckParameters(ref address, ref draft, "DataRefreshById"))
            {
                return false;
            }

            string error = null;

            string sensor = null;

            int sensorcount = 0;
            for (; sensorcount < 5; sensorcount++)
            {
                string sensorID = draft.GetAttribute("ID" + sensorcount.ToString());
                if (sensorID == "" || sensorID == null)
                {
                    break;
                }
                sensorID = System.Convert.ToString(System.Convert.ToInt32(sensorID, 10), 16);
                while (sensorID.Length < 4)
                {
                    sensorID = "0" + sensorID;
                }
                sensor = sensor + sensorID;
            }
            string NbSensor = System.Convert.ToString(sensorcount, 16);
            while (NbSensor.Length < 2)
            {
                NbSensor = "0" + NbSensor;
            }

            string send = "34" + NbSensor + sensor;

            string receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                if ("00" == receive.Substring(2, 2))
                {
                    return true;
                }
                else
                {
                    // A non-zero status puts the full reply text into the error message.
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response (" + receive + ")");
                    return false;
                }
            }

            draft.SetAttribute("Error", error);

            return false;
        }

        public bool GetDataRefreshById(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;
            // The string draft is parsed into the shared document first so its ID attributes reach
            // the request. A parse failure does not stop the call here.
            GetDraftFromString("DataRefreshById", draft, ref draftElem);

            if (GetDataRefreshById(address, repeater, ref draftElem))
            {
                error = null;
                draft = draftElem.OuterXml;

                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }
		#endregion

		#region SET METHODS

        /// <summary>
        /// Universal writer: it validates the draft, then dispatches on the exact id, including its
        /// "Set" prefix, to a local method or to Lan.Set.
        /// </summary>
        public bool Set(string address, string repeater, string id, ref XmlElement draft)
        {
            // A null draft is created with the full id as its name, e.g. "SetDate", and the
            // specific method then reuses it.
            if (!CheckParameters(ref address, ref draft, id))
            {
                return false;
            }

            // Ids are matched exactly and case-sensitively, so "setdate" is not recognised here
            // and goes to Lan.Set. SetTestMode is internal, and this dispatch is the route by
            // which outside callers reach it.
            if (id.Equals("SetDate"))
            {
                return SetDate(address, repeater, ref draft);
            }
            else if (id.Equals("SetFriendlyName"))
            {
                return SetFriendlyName(address, repeater, ref draft);
            }
            else if (id.Equals("SetTestMode"))
            {
                return SetTestMode(address, repeater, ref draft);
            }
            else if (id.Equals("SetResetSensorBase"))
            {
                return SetResetSensorBase(address, repeater, ref draft);
            }
            else if (id.Equals("SetRemoveSensor"))
            {
                return this.SetRemoveSensor(address, repeater, ref draft);
            }
            else if (id.Equals("SetAddSensor"))
            {
                return this.SetAddSensor(address, repeater, ref draft);
            }
            else if (id.Equals("SetPeriodicData"))
            {
                return this.SetPeriodicData(address, repeater, ref draft);
            }
            else if (id.Equals("SetScheduler"))
            {
                return this.SetScheduler(address, repeater, ref draft);
            }
            else if (id.Equals("SetGroupNumber"))
            {
                return this.SetGroupNumber(address, repeater, ref draft);
            }
            else if (id.Equals("SetWakeUp"))
            {
                return this.SetWakeUp(address, repeater, ref draft);
            }

            // Any other id is passed unchanged, so the name given to Lan.Set keeps its "Set"
            // prefix.
            return Lan.Set(address, repeater, id, ref draft);
        }

        /// <summary>
        /// Turns draft text into an element of the shared document. Empty text yields a new empty
        /// element named id; otherwise the text becomes the content of the document's root and its
        /// first child is returned. Returns false only when parsing fails.
        /// </summary>
        private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem)
        {
            if (draft == null ||
                draft.Length == 0)
            {
                // Replacing InnerXml discards the declaration and root built by the constructor,
                // so "<id/>" becomes the new root and later calls nest their drafts inside it.
                draftdocument.InnerXml = ("<" + id + "/>");
                draftElem = (XmlElement)draftdocument.FirstChild;
                return true;
            }

            try
            {
                // Text with several top-level elements is accepted, but only the first is used. If
                // the text starts with plain text, FirstChild is not an element, the cast throws,
                // and the catch handles it like a parse error.
                draftdocument.DocumentElement.InnerXml = draft;
                draftElem = (XmlElement)draftdocument.DocumentElement.FirstChild;
                return true;
            }
            catch
            {
                // On failure the draft is a fresh empty element carrying the parse Error, which
                // the wrapper then returns as its error string.
                draftdocument.InnerXml = ("<" + id + "/>");
                draftElem = (XmlElement)draftdocument.FirstChild;
                draftElem.SetAttribute("Error", WaveHub.ErrorEnum.COM_InvalidParamValue + "draft element parse error");

                return false;
            }
        }

		/// <summary>
		/// Set new time in remote Sensor or WaveHub
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft">new date</param>
		/// <returns></returns>
        public bool SetDate(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "13" followed by Lan.encodeDate of the requested time. Any non-null
            // reply counts as success; its content is not inspected.
            if (!CheckParameters(ref address, ref draft, "Date"))
            {
                return false;
            }

            DateTime newtime = System.DateTime.Now;
            string date = draft.GetAttribute("Date");

            if (date != null && 0 < date.Length)
            {
                // The form GetDate gives ("dd/MM/yyyy HH:mm") is read as such; any other is parsed
                // with the current culture's rules, and an unreadable date throws rather than
                // failing softly. An empty attribute sends the current local time.
                if (!System.DateTime.TryParseExact(date, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out newtime))
                    newtime = System.DateTime.Parse(date);
            }
            else
            {
                newtime = System.DateTime.Now;
            }

            // The time is encoded by Lan, so the payload format matches what Lan.decodeDate reads
            // back in GetDate.
            string send = "13" + Lan.encodeDate(newtime);

            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                return true;
            }

            draft.SetAttribute("Error", error);

            return false;
		}

        /// <summary>
        /// String form of SetDate. On success only error changes, and draft keeps the caller's
        /// text.
        /// </summary>
        public bool SetDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("SetDate", draft, ref draftElem)
             && SetDate(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Set friendlyname to remote part
		/// No checking done on friendlyname : all size and characters are accepted (32 bytes are sent)
		/// 
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetFriendlyName(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "15" with the name as exactly 32 ASCII bytes in hex.
            if (!CheckParameters(ref address, ref draft, "FriendlyName"))
            {
                return false;
            }

            string friendlyName = draft.GetAttribute("FriendlyName");

            // XmlElement.GetAttribute returns an empty string for a missing attribute, so an
            // absent FriendlyName goes out as 32 spaces rather than failing here.
            if (friendlyName == null)
            {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "FriendlyName");
                return false;
            }

            // Longer names are cut to 32 characters and shorter ones padded with spaces, so the
            // payload is always 64 hex digits.
            if (friendlyName.Length > 32)
            {
                friendlyName = friendlyName.Substring(0, 32);
            }

            while (friendlyName.Length < 32)
            {
                friendlyName += " ";
            }

            System.Text.ASCIIEncoding ascii = new ASCIIEncoding();

            // Example: "Hub" is padded to 32 characters and encodes to "487562" followed by 29
            // "20" pairs. Characters outside ASCII become "?", that is 3f.
            byte[] encodedString = ascii.GetBytes(friendlyName);
            string hexStr = null;
            foreach (byte b in encodedString)
            {
                hexStr += b.ToString("x2");
            }

            string error = null;
            // As in SetDate, any non-null reply counts as success.
            string receive = Lan.RadioExchange(address, "15" + hexStr, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                return true;
            }

            draft.SetAttribute("Error", error);

            return false;
		}

        public bool SetFriendlyName(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("FriendlyName", draft, ref draftElem)
             && SetFriendlyName(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Delegated to Lan.Set under the name "Scheduler"; the draft's content is whatever that
		/// call expects.
		/// </summary>
		public bool SetScheduler(string address, string repeater, ref XmlElement draft)
		{
            if (!CheckParameters(ref address, ref draft, "Scheduler"))
            {
                return false;
            }

            return Lan.Set(address, repeater, "Scheduler", ref draft);
		}

		/// <summary>
		/// Wrapper: the text is parsed first, and a parse failure returns its own error without any
		/// exchange.
		/// </summary>
		public bool SetScheduler(string address, string repeater, ref string draft, ref string error)
		{
            XmlElement draftElem = null;

            if (GetDraftFromString("Scheduler", draft, ref draftElem)
             && SetScheduler(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
		}

		/// <summary>
		/// switch the module scheduler in manual or automatic mode
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        internal bool SetTestMode(string address, string repeater, ref XmlElement draft)
        {
            // Builds command "1f" + Mode, adding a remote address when the mode is "0a", and sends
            // it without looking at the outcome.
            if (!CheckParameters(ref address, ref draft, "TestMode"))
            {
                return false;
            }

            string SMode = draft.GetAttribute("Mode");
            if (SMode == null || "" == SMode)
            {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Mode");
                return false;
            }

            string SRemoteAddress = null;
            // Only mode "0a", in either case, needs the Address attribute. It must be exactly 12
            // characters and is appended as given.
            if ("0a" == SMode.ToLower())
            {
                SRemoteAddress = draft.GetAttribute("Address");
                if (SRemoteAddress == null || "" == SRemoteAddress)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Address");
                    return false;
                }
                
                if (12 != SRemoteAddress.Length)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamLengthInvalid + "Address");
                    return false;
                }
            }

            string error = null;
            // Example: Mode "0a" with Address "0a0b0c0d0e0f" sends "1f0a0a0b0c0d0e0f". Other modes
            // send "1f" plus the mode, since the null address adds nothing.
            string send = "1f" + SMode + SRemoteAddress;

            // no response
            Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            // Always true once the inputs pass; the exchange's reply and error are discarded.
            return true;
        }

		/// <summary>
		/// Reset time to zero
		/// confirm of the command not required
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetResetSensorBase(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "24". Success needs a reply of exactly 4 characters whose last two are
            // "00".
            if (!CheckParameters(ref address, ref draft, "ResetSensorBase"))
            {
                return false;
            }

            string error = null;

            string retbuf = Lan.RadioExchange(address, "24", repeater, this.m_timeoutFrame, ref error);

            if (retbuf != null)
            {
                // Any other length is rejected, with the reply text kept in Receive.
                if (retbuf.Length != 4)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                    draft.SetAttribute("Receive", retbuf);
                    return false;
                }
                else if ("00" == retbuf.Substring(2, 2))
                {
                    return true;
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response");
                    draft.SetAttribute("Receive", retbuf);
                    return false;
                }
            }

            draft.SetAttribute("Error", error);

            return false;
        }

        public bool SetResetSensorBase(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("ResetSensorBase", draft, ref draftElem)
             && SetResetSensorBase(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Set group number
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetGroupNumber(string address, string repeater, ref XmlElement draft)
        {
            // Delegated to Lan.Set under the name "GroupNumber"; nothing is encoded here.
            if (!CheckParameters(ref address, ref draft, "GroupNumber"))
            {
                return false;
            }

            return Lan.Set(address, repeater, "GroupNumber", ref draft);
        }

		/// <summary>
		/// Set group number
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
        /// <param name="error"></param>
		/// <returns></returns>
        public bool SetGroupNumber(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("GroupNumber", draft, ref draftElem)
             && SetGroupNumber(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Set Wakeup period in remote 
		/// in s 0 [disable]; min 60s;
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetWakeUp(string address, string repeater, ref XmlElement draft)
        {
            // Delegated to Lan.Set under the name "WakeUp"; nothing is encoded here.
            if (!CheckParameters(ref address, ref draft, "WakeUp"))
            {
                return false;
            }

            return Lan.Set(address, repeater, "WakeUp", ref draft);
        }

		public bool SetWakeUp(string address, string repeater, ref string draft, ref string error)
		{
            XmlElement draftElem = null;

            if (GetDraftFromString("WakeUp", draft, ref draftElem)
             && SetWakeUp(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
		}

		/// <summary>
		/// Set periodic data
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetPeriodicData(string address, string repeater, ref XmlElement draft)
        {
            // Sends command "23", a one-byte length and the hex data from the PeriodicData
            // attribute, then needs a 4-character reply with status "00".
            if (!CheckParameters(ref address, ref draft, "PeriodicData"))
            {
                return false;
            }

			string data = draft.GetAttribute("PeriodicData");

			if (data == null || data.Length == 0)
			{
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "PeriodicData");
                return false;
			}

			// correct data
			while ((data.Length % 2) != 0)
			{
				// An odd number of hex digits gets a leading zero: "abc" becomes "0abc", which is
				// two bytes.
				data = "0" + data;
			}

            // The byte count goes out in hex, padded to two digits: two bytes give "02", so "abc"
            // is sent as "23020abc".
            string length = System.Convert.ToString(data.Length / 2, 16);
			while (length.Length < 2)
			{
				length = "0" + length;
			}

            string error = null;

            // send request
            string send = "23" + length + data;
            string receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                // Any reply length other than 4 is rejected, with the reply kept in Receive.
                if (receive.Length != 4)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                    draft.SetAttribute("Receive", receive);
                    return false;
                }
                else if ("00" == receive.Substring(2, 2))
                {
                    return true;
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response");
                    draft.SetAttribute("Receive", receive);
                    return false;
                }
            }

            draft.SetAttribute("Error", error);

            return false;
        }

        public bool SetPeriodicData(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("PeriodicData", draft, ref draftElem)
             && SetPeriodicData(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Add sensors in the wavehub memory
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetAddSensor(string address, string repeater, ref XmlElement draft)
        {
            // Adds the sensors described by the draft's child elements with a single command "26".
            // Each child becomes a 56-character record, the same layout that GetSensorBase parses.
            if (!CheckParameters(ref address, ref draft, "AddSensor"))
            {
                return false;
            }

            string error = null;
            string final = null;
            int nbsensor = 0;
            // Every child node is cast to XmlElement, so a text or comment child throws
            // InvalidCastException. Each child needs ID, Address and GroupNumber, while Rep1 to
            // Rep3 are optional.
            foreach (XmlElement sensor in draft.ChildNodes)
            {
                nbsensor++;
                string sensorID = sensor.GetAttribute("ID");
                string sensorAddress = sensor.GetAttribute("Address");
                string sensorGroup = sensor.GetAttribute("GroupNumber");
                string sensorRep1 = sensor.GetAttribute("Rep1");
                string sensorRep2 = sensor.GetAttribute("Rep2");
                string sensorRep3 = sensor.GetAttribute("Rep3");

                // check for missing attributes
                string missing = null;
                // All missing names are collected before failing, e.g. ", ID, Address". The first
                // bad sensor stops the whole call, and the Error attribute goes on that child, not
                // on the draft.
                if (sensorID == null || "" == sensorID) missing += ", ID";
                if (sensorAddress == null || "" == sensorAddress) missing += ", Address";
                if (sensorGroup == null || "" == sensorGroup) missing += ", Group ";
                if (missing != null)
                {
                    error = ErrorEnum.XML_ParamUndefined + missing;
                    sensor.SetAttribute("Error", error);
                    return false;
                }
                // ID and group are given in decimal and sent in hex.
                sensorID = System.Convert.ToString(System.Convert.ToInt32(sensorID, 10), 16);
                // ID and group are read as decimal: "25" becomes "19" and "3" stays "3" before
                // padding.
                sensorGroup = System.Convert.ToString(System.Convert.ToInt32(sensorGroup, 10), 16);

                // parameters length
                if (4 < sensorID.Length) error = error + " " + ErrorEnum.XML_ParamInvalid + "ID";
                // Length checks run after conversion, so an ID above 65535 needs more than 4 hex
                // digits and a group above 255 more than 2. Address and repeaters are not
                // converted and must already be 12 characters.
                if (12 != sensorAddress.Length) error = error + " " + ErrorEnum.XML_ParamInvalid + "Address";
                if (2 < sensorGroup.Length) error = error + " " + ErrorEnum.XML_ParamInvalid + "Group";
                if (("" != sensorRep1) && (sensorRep1.Length != 12)) error = error + " " + ErrorEnum.XML_ParamInvalid + "Rep1";
                if (("" != sensorRep2) && (sensorRep2.Length != 12)) error = error + " " + ErrorEnum.XML_ParamInvalid + "Rep2";
                if (("" != sensorRep3) && (sensorRep3.Length != 12)) error = error + " " + ErrorEnum.XML_ParamInvalid + "Rep3";

                // Any accumulated length error fails the call before anything is sent, and the
                // error is set on that sensor element.
                if (error != null)
                {
                    sensor.SetAttribute("Error", error);
                    return false;
                }


                // comptage number of repeater offset
                int RepCount = 0;
                string reps = null;
                // Empty repeater slots become twelve zeros and are not counted, so RepCount is 0
                // to 3 and "0" + RepCount forms its hex byte. Slots are not compacted: only Rep2
                // set gives zeros, Rep2, zeros, with RepCount 1.
                if ("" != sensorRep1) { RepCount++; reps = reps + sensorRep1; }
                else { reps = reps + "000000000000"; }
                if ("" != sensorRep2) { reps = reps + sensorRep2; RepCount++; }
                else { reps = reps + "000000000000"; }
                if ("" != sensorRep3) { reps = reps + sensorRep3; RepCount++; }
                else { reps = reps + "000000000000"; }

                // ID and group are left-padded with zeros to their fixed widths of 4 and 2 hex
                // digits.
                while (sensorID.Length < 4)
                {
                    sensorID = "0" + sensorID;
                }
                while (sensorGroup.Length < 2)
                {
                    sensorGroup = "0" + sensorGroup;
                }

                // Example: ID "25", group "3" and Rep1 only give "0019" + address + "03" + "01" +
                // Rep1 + 24 zeros, 56 characters in all.
                final = final + sensorID + sensorAddress + sensorGroup + "0" + RepCount.ToString() + reps;
            }

            error = null;
            // The sensor count goes out as two hex digits, "01" for one child. With no children
            // the request is "2600" alone.
            string send = "26" + nbsensor.ToString("x2") + final;
            string receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                // The reply must be 6 characters: status at 2-3 and the sensor count at 4-5.
                if (receive.Length != 6)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                    draft.SetAttribute("Receive", receive);
                    return false;
                }
                else if ("00" == receive.Substring(2, 2))
                {
                    // On success NbSensor is the remote's count converted from hex to decimal,
                    // e.g. "0a" gives 10.
                    draft.SetAttribute("NbSensor", System.Convert.ToString(System.Convert.ToInt32(receive.Substring(4,2), 16), 10));
                    return true;
                }
                else if ("FF" == receive.Substring(2, 2).ToUpper())
                {
                    // Status "FF", in either case, still reports the count but fails the call.
                    draft.SetAttribute("NbSensor", System.Convert.ToString(System.Convert.ToInt32(receive.Substring(4,2), 16), 10));
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response");
                    return false;
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response");
                    draft.SetAttribute("Receive", receive);
                    return false;
                }
            }

            draft.SetAttribute("Error", error);

            return false;
        }

        public bool SetAddSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("AddSensor", draft, ref draftElem)
             && SetAddSensor(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Remove sensors by ID in the wavehub memory
		/// </summary>
        /// <param name="address"></param>
        /// <param name="repeater"></param>
        /// <param name="draft"></param>
		/// <returns></returns>
        public bool SetRemoveSensor(string address, string repeater, ref XmlElement draft)
        {
            // Removes sensors by ID with command "25". The IDs come from attributes ID0, ID1 and
            // so on up to ID49, each encoded as 4 hex digits as in GetSpecificSensorList.
            if (!CheckParameters(ref address, ref draft, "RemoveSensor"))
            {
                return false;
            }

            int i = 0;
            string sensor = null;
            // Stops at the first missing index. At most 50 IDs are sent, which gives a count byte
            // of at most "32".
            for (; i <	50; i++)
            {
                string sensorID = draft.GetAttribute("ID" + i.ToString());
                if (sensorID == null || "" == sensorID)
                {
                    break;
                }
                sensorID = System.Convert.ToString(System.Convert.ToInt32(sensorID, 10), 16);
                while (sensorID.Length < 4)
                {
                    sensorID = "0" + sensorID;
                }
                sensor = sensor + sensorID;
            }
            string NbSensor = System.Convert.ToString(i, 16);
                while (NbSensor.Length < 2)
                {
                    NbSensor = "0" + NbSensor;
                }

            string error = null;
            // Example: ID0="25" and ID1="300" send "2502" + "0019" + "012c"; no IDs send "2500".
            string send = "25" + NbSensor + sensor;
            string receive = Lan.RadioExchange(address, send, repeater, this.m_timeoutFrame, ref error);

            if (receive != null)
            {
                // Same 6-character reply layout as SetAddSensor: status, then the remaining sensor
                // count.
                if (6 != receive.Length)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                    draft.SetAttribute("Receive", receive);
                    return false;
                }
                else if ("00" == receive.Substring(2, 2))
                {
                    draft.SetAttribute("NbSensor", System.Convert.ToString(System.Convert.ToInt32(receive.Substring(4, 2), 16), 10));
                    return true;
                }
                else if ("ff" == receive.Substring(2, 2))
                {
                    // Only lower-case "ff" takes this branch; "FF" falls to the generic error
                    // below, with the reply in Receive.
                    draft.SetAttribute("NbSensor", System.Convert.ToString(System.Convert.ToInt32(receive.Substring(4, 2), 16), 10));
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response");
                    return false;
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response");
                    draft.SetAttribute("Receive", receive);
                    return false;
                }
            }

            draft.SetAttribute("Error", error);

            return false;
        }

        public bool SetRemoveSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem = null;

            if (GetDraftFromString("RemoveSensor", draft, ref draftElem)
             && SetRemoveSensor(address, repeater, ref draftElem))
            {
                error = null;
                return true;
            }

            error = draftElem.GetAttribute("Error");

            return false;
        }


		#endregion

        /// <summary>
        /// Shared preamble of the specific methods. It supplies a draft named methodID when the
        /// caller passed null, then requires a non-empty address. Lan.Error runs only for a null or
        /// empty address, and its return value becomes the result.
        /// </summary>
        private bool CheckParameters(ref string address, ref System.Xml.XmlElement draft, string methodID)
        {
            if (draft == null)
            {
                draft = draftdocument.CreateElement(methodID);
            }
            else if (draft.NodeType != XmlNodeType.Element)
            {
                return false;
            }

            return (((address != null) && (address.Length != 0))
                || Lan.Error(ref draft, ErrorEnum.COM_InvalidAddress));
        }

        /// <summary>
		/// return true if the remote address is a Wavehub
		/// </summary>
		/// <param name="Address"></param>
		/// <returns></returns>
		public bool IsWaveHub(string Address)
		{
            // Takes the first field of the address and tests whether its low byte is 0x1c. A
            // 15-character address has a 5-digit decimal first field and a 12-character one a
            // 4-digit hex field; any other length leaves the value 0 and gives false.
            ushort add = 0;

			if (15 == Address.Length)
			{
				add = System.Convert.ToUInt16(Address.Substring(0, 5), 10);
			}
			else if (12 == Address.Length)
			{
				add = System.Convert.ToUInt16(Address.Substring(0, 4), 16);
			}

			// Example: "001c" followed by 8 hex digits reads 0x001c and returns true. The
			// 15-character form starting "00028" reads 28 decimal, which is also 0x1c.
			if ((add & (0x00ff)) == (0x1c))
			{
				return true;
			}

			return false;
		}

        #region MAINTENANCE
        /// <summary>
		/// reset current battery life to status of a new battery
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool ResetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
		{
            // Sends a fixed command frame and treats any non-null reply as success; the reply
            // content is not checked.
            if (!CheckParameters(ref address, ref draft, "ResetBatteryLifeDate"))
            {
                return false;
            }

			// Sent exactly as written; no field of it is filled in from the arguments.
			string Send = "11019006000000000000";

            string error = null;
			string receive = Lan.RadioExchange(address, Send, repeater, this.m_timeoutFrame, ref error);

            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

			return true;
        }

        /// <summary>
        /// Convenience form with no draft input or output: only error is returned, taken from the
        /// Error attribute on failure.
        /// </summary>
        public bool ResetBatteryLifeDate(string address, string repeater, ref string error)
        {
            XmlElement draft = null;

            if (ResetBatteryLifeDate(address, repeater, ref draft))
            {
                error = null;
                return true;
            }

            error = draft.GetAttribute("Error");

            return false;
        }

		/// <summary>
		/// Reset the sensor default cause date displayed in PageGénérale
		/// reset also the current battery life date
		/// </summary>
		/// <param name="address"></param>
		/// <param name="repeater"></param>
		/// <param name="draft"></param>
		/// <returns></returns>
		public bool ResetSensorDefaultDate(string address, string repeater, ref XmlElement draft)
		{
            // Same exchange pattern as ResetBatteryLifeDate, with its own fixed frame; any
            // non-null reply counts as success.
            if (!CheckParameters(ref address, ref draft, "ResetSensorDefaultDate"))
            {
                return false;
            }

			string Send = "11019106000000000000";

            string error = null;
			string receive = Lan.RadioExchange(address, Send, repeater, this.m_timeoutFrame, ref error);

            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

			return true;
		}

        /// <summary>
        /// Same draft-free wrapper pattern as the battery-life reset above.
        /// </summary>
        public bool ResetSensorDefaultDate(string address, string repeater, ref string error)
        {
            XmlElement draft = null;
            if (ResetSensorDefaultDate(address, repeater, ref draft))
            {
                error = null;
                return true;
            }

            error = draft.GetAttribute("Error");

            return false;
        }
        #endregion

    }
}
