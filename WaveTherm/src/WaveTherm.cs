/*
 * Talks to a family of radio temperature modules through a WavePort held in Lan. Each request
 * becomes a hex command sent by RadioExchange or RadioPacket, or is handed to Lan.Get and Lan.Set,
 * and the hex reply is turned into attributes and child elements of an XmlElement draft. Callers
 * put input values on the draft as attributes. On failure a method sets an Error attribute, often
 * also Send and Receive, and returns false. The module type comes from the address through
 * IsThermeter, IsPT100, IsPT1000 and IsWaveTherm, and most methods choose their command, reply
 * layout and decoding from it. Each XmlElement method has a string overload that parses the
 * caller's XML into the single shared draftdocument through GetDraftFromString and returns
 * OuterXml, so each string call replaces the document content the previous call used.
 */
using System;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using Renvetra;


namespace Renvetra
{
    /// <summary>
    /// The fixed Guid gives the class a stable identity for COM interop. The pairs of XmlElement
    /// and string overloads serve managed callers and string-only callers with the same logic.
    /// </summary>
    [Guid("162C9F4C-8229-4ac0-A4D0-8BC651F2295B")]
    public class WaveTherm : IWaveTherm
        {
        /// <summary>
        /// This is a holder of static message strings, not a C# enum. Messages that end in " : "
        /// expect the caller to append the name of the offending parameter or item, as in
        /// XML_ParamUndefined + "Accuracy".
        /// </summary>
        public class ErrorEnum   {

            /// <summary>
            /// Set by the type-specific getters and setters when the address belongs to a module
            /// type the operation does not accept, for example GetInternalRSSI on anything but a
            /// thermeter.
            /// </summary>
            public static  string XML_InvalidForModule          = "invalid method for current module";

            /// <summary>
            /// These messages end with a colon and a space so the name of the element or parameter
            /// can be appended directly to them.
            /// </summary>
            public static  string XML_GetInvalid                = "invalid Get method in the XML configuration file : ";
            public static  string XML_SetInvalid                = "invalid Set method in the XML configuration file : ";
            public static  string XML_ParamInvalid              = "invalid parameter in the XML configuration file : ";
            public static  string XML_ParamLengthInvalid        = "invalid parameter length in the XML configuration file : ";

            public static  string XML_GetUndefined              = "Get method not defined in the XML configuration file : ";
            public static  string XML_SetUndefined              = "Set method not defined in the XML configuration file : ";
            public static  string XML_ParamUndefined            = "parameter not defined in the XML configuration file : ";
            public static  string XML_ParamLengthUndefined      = "parameter length not defined in the XML configuration file : ";

            /// <summary>
            /// The COM_ messages describe failures seen while talking to the module, as opposed to
            /// the XML_ messages, which describe missing or bad input attributes on the draft.
            /// </summary>
            public static  string COM_RadioError                = "radio communication error";
            public static  string COM_RS232Error                = "rs232 communication error";
            public static  string COM_InvalidParamLength        = "invalid parameter length : ";
            public static  string COM_InvalidParamValue         = "invalid parameter value : ";
            public static  string COM_InvalidAddress            = "invalid address : ";
            public static string COM_InvalidBufferSize          = "invalid buffer size : ";
                  }

      /// <summary>
      /// Lan is the single link used by every Get and Set path. It stays null until a Connect
      /// overload assigns it. Close releases it and sets it back to null, after which any further
      /// radio call would dereference null.
      /// </summary>
      protected WavePort Lan = null;


        /// <summary>
        /// This is the base timeout passed to every RadioExchange. GetTemperature adds to it for
        /// higher accuracy, and the datalog readers add 600 per expected packet.
        /// </summary>
        protected int m_timeoutFrame    = 6100;


        /// <summary>
        /// This is the one document that owns every draft element this class creates.
        /// CheckParameters and GetDraftFromString build elements in it, and the getters call
        /// draft.OwnerDocument.CreateElement, so child elements always belong to the same document
        /// as their parent.
        /// </summary>
        private XmlDocument draftdocument = null;
        #region Initialise 

        /// <summary>
        /// These serial settings are used only by Connect(string, string) when it opens a new
        /// WavePort. Init overwrites them, so Init must run before that Connect for the new values
        /// to take effect.
        /// </summary>
        private short m_baudrate        =    9600;
        private short m_databits        =       8;
        private short m_parity          =       0;
        private short m_stopbit         =       1;
        private int m_dcbMask           =   34052;
       
        /// <summary>
        /// Starts the shared document with an xml declaration and a WaveTherm root.
        /// GetDraftFromString later places caller XML under whatever the document element is at
        /// that moment.
        /// </summary>
        public WaveTherm() {
            draftdocument = new XmlDocument();
            XmlProcessingInstruction declaration = draftdocument.CreateProcessingInstruction("xml", "version='1.0'");
            draftdocument.AppendChild(declaration);
            XmlElement root = draftdocument.CreateElement("WaveTherm");
            draftdocument.AppendChild(root);
        }

        /// <summary>
        /// Adopts an existing port and makes it load the given configuration file. The result is
        /// that of Lan.SwitchConfiguration, and false is returned at once for a null port.
        /// </summary>
        public bool Connect(IWavePort thisLan, string configXml){
            if (thisLan == null) return false;
            // The cast requires the concrete WavePort type. Any other IWavePort implementation
            // throws InvalidCastException here instead of returning false.
            Lan = (WavePort)thisLan;
            string xmlConfig = "WaveTherm.xml";
            // A null or empty configXml keeps the default file name "WaveTherm.xml", which is
            // resolved against the process's current directory.
            if (configXml != null  &&  0  <  configXml.Length) xmlConfig = configXml;
            return Lan.SwitchConfiguration(xmlConfig);
        }

       /// <summary>
       /// Adopts an existing port as it is, with no configuration switch. This overload is for a
       /// port that another module object has already set up.
       /// </summary>
       public bool Connect(IWavePort thisLan){
            if (thisLan == null) return false;
            Lan = (WavePort)thisLan;
            return true;
        }

        /// <summary>
        /// Builds a new WavePort from a configuration path and a COM port name. It returns the
        /// port, or null if the configuration file does not exist or the port fails to initialise.
        /// </summary>
        public IWavePort Connect(string curDirectory, string comName){
            string xmlConfig = null;
            // Path resolution works as follows. Empty input gives "WaveTherm.xml". Any input
            // containing "xml" (any case) after its first character is taken as the file itself,
            // so "cfg\\WaveTherm.XML" is used as given. A trailing slash or backslash gets the
            // file name appended. Anything else gets "\\WaveTherm.xml" appended, so "C:\\cfg"
            // becomes "C:\\cfg\\WaveTherm.xml". Input that starts with "xml", such as "xmldir",
            // has IndexOf equal to 0 and so is treated as a directory.
            if (curDirectory == null || curDirectory.Length == 0) xmlConfig = "WaveTherm.xml";
            else if (curDirectory.ToLower().IndexOf("xml")>0) xmlConfig = curDirectory;
            else if (curDirectory[curDirectory.Length-1].Equals('\\') || curDirectory[curDirectory.Length-1].Equals('/')) xmlConfig = curDirectory + "WaveTherm.xml";
            else xmlConfig = curDirectory + "\\WaveTherm.xml";
            // When the file is missing, Lan is left unchanged and no port is opened.
            if (!File.Exists(xmlConfig)) return null;
            // Lan is assigned before Init runs, so if Init fails the method returns null while Lan
            // still refers to the new port.
            Lan = new WavePort(xmlConfig, comName);
            // Passes the serial settings stored by Init, or the field defaults if Init was never
            // called.
            if (!Lan.Init(m_baudrate,m_databits,m_parity,m_stopbit,m_dcbMask)) return null;
            return Lan;
        }

        /// <summary>
        /// Only stores the serial settings for a later Connect(string, string). It does not touch
        /// an already open port and always returns true.
        /// </summary>
        public bool Init(short baudrate, short dataBits, short parity, short stopbit, int dcbMask)
        {
		  m_baudrate    = baudrate;
		  m_databits    = dataBits;
		  m_parity      = parity;
		  m_stopbit     = stopbit;
		  m_dcbMask     = dcbMask;
          return true;
           }
        #endregion Initialise 
        #region Close 
        /// <summary>
        /// Closes and drops the current port. Lan must be set, that is, connected, when this is
        /// called, because Lan.Close is invoked on it directly.
        /// </summary>
        public void Close()
            { 
		    Lan.Close();
		    Lan = null;
			}
        #endregion Close

        #region protected

        /// <summary>
        /// Appends an OperationModes child to draft and fills it from a two-hex-digit mode byte.
        /// For thermeters each bit is named by hand. For other modules the value goes to
        /// Lan.bitsToElement with the "01" key. Convert.ToInt16 runs first for both paths, so
        /// non-hex text throws before either branch.
        /// </summary>
        private void ExtractOpMode(string address, string OpMode, ref XmlElement draft) {
            XmlElement elem = draft.OwnerDocument.CreateElement("OperationModes");
            elem = (XmlElement)draft.AppendChild(elem);
            short opmode = Convert.ToInt16(OpMode, 16);
            if (IsThermeter(address)) {
                // Reads the byte as an 8-character binary string in which index 7 is bit 0. For
                // example, "23" is 00100011, which gives NbSensor 1, DatalogMode "01" (that is,
                // 1), WireCutDetect 0, LowLevelDetect 1 and HighLevelDetect 0. Bits 3 and 7 are
                // not reported. SetOperationModes builds the same layout in reverse.
                string bitsString = Convert.ToString(Convert.ToInt32(OpMode, 16), 2);
                while (bitsString.Length < 8) bitsString = "0" + bitsString;
                elem.SetAttribute("NbSensor", bitsString.Substring(7, 1));
                elem.SetAttribute("DatalogMode", Convert.ToString(Convert.ToInt32(bitsString.Substring(5, 2), 2), 10));
                elem.SetAttribute("WireCutDetect", bitsString.Substring(3, 1));
                elem.SetAttribute("LowLevelDetect", bitsString.Substring(2, 1));
                elem.SetAttribute("HighLevelDetect", bitsString.Substring(1, 1));
            }
            else Lan.bitsToElement(opmode, ref elem, "01");
        }

        /// <summary>
        /// This overload takes address by value. When draft is null it makes a draft named after
        /// id. It refuses a non-element node, and it writes COM_InvalidAddress straight onto the
        /// draft for an empty address, whereas the ref overload below hands that case to Lan.Error.
        /// </summary>
        private bool CheckParameters(string address, ref XmlElement draft, string id) {
            if (draft == null) draft = draftdocument.CreateElement(id);
            else if (draft.NodeType != XmlNodeType.Element) return false;
            if (address == null || address.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidAddress);
                return false;
            }
            return true;
        }

        #endregion
        #region Set/Get

        #region General

        /// <summary>
        /// Generic getter. It strips an optional "get" prefix from id and routes the remaining name
        /// to the matching specific getter, or to Lan.Get for any name not listed. On success it
        /// strips the transport details from the result.
        /// </summary>
        public bool Get(string address, string repeater, string id, ref XmlElement draft){
            bool rc = true;

            // get the unqualified name of the command
            string  draftName = id.ToLower();
            // The prefix test is case-insensitive, but the name kept comes from the original id.
            // Both "GetRSSI" and "getRSSI" become "RSSI", while "RSSI" stays as it is.
            int idx = draftName.IndexOf("get");
            if (idx == 0)
                draftName = id.Substring(3);
            else
                draftName = id;

            // The draft is named after the command, so a caller passing null gets back an element
            // such as <RSSI .../>. A draft supplied by the caller keeps its own name.
            if (draft == null) {
                draft = draftdocument.CreateElement(draftName);
            }

            // Matching uses exact, case-sensitive Equals, so "rssi" with no prefix does not reach
            // GetRSSI. It falls through to Lan.Get instead.
            if (draftName.Equals("RSSI")) {
                rc = GetRSSI(address, repeater, ref draft);
                }
            else if( draftName.Equals("InternalRSSI")) {
                rc = GetInternalRSSI(address, repeater, ref draft);
                }                  
            else if( draftName.Equals("Firmware")) {
                rc = GetFirmware(address, repeater, ref draft);
                }
            else if( draftName.Equals("Date")) {
                rc = GetDate(address, repeater, ref draft);
                }
            else if (draftName.Equals("Temperature")) {
                rc = GetTemperature(address, repeater, ref draft);
                }
            else if (draftName.Equals("Datalog")) {
                rc = GetDatalog(address, repeater, ref draft);
                }
            else if (draftName.Equals("DatalogCount")) {
                rc = GetDatalogCount(address, repeater, ref draft);
                }
            else if (draftName.Equals("NumberLogLoops")) {
                rc = GetNumberLogLoops(address, repeater, ref draft);
                }
            else if( draftName.Equals("ExtendedDatalog")) {
                rc = GetExtendedDatalog(address, repeater, ref draft);
            }
            else if( draftName.Equals("LevelOverflow")) {
                rc = GetLevelOverflow(address, repeater, ref draft);
                }
            else if( draftName.Equals("HighLevelSensor")) {
                rc = GetHighLevelSensor(address, repeater, ref draft);
                }
            else if( draftName.Equals("LowLevelSensor")) {
                rc = GetLowLevelSensor(address, repeater, ref draft);
                }
            else if( draftName.Equals("SpecificSensorParameterAandB")) {
                rc = GetSpecificSensorParameterAandB(address, repeater, ref draft);
                }
            else if( draftName.Equals("PT100Parameters")) {
                rc = GetPT100Parameters(address, repeater, ref draft);
                }
            else if( draftName.Equals("DatalogPeriod")) {
                rc = GetDatalogPeriod(address, repeater, ref draft);
                }
            else if( draftName.Equals("WeeklyDatalog")) {
                rc = GetWeeklyDatalog(address, repeater, ref draft);
                }
            else if( draftName.Equals("MonthlyDatalog")) {
                rc = GetMonthlyDatalog(address, repeater, ref draft);
                }
            else if( draftName.Equals("GroupNumber")) {
                rc = GetGroupNumber(address, repeater, ref draft);
                }
            else if( draftName.Equals("WakeUp")) {
                rc = GetWakeUp(address, repeater, ref draft);
                }
            else if( draftName.Equals("OperationModes")) {
                rc = GetOperationModes(address, repeater, ref draft);
                }
            else if (draftName.Equals("Status")) {
                rc = GetStatus(address, repeater, ref draft);
                }
            else if (draftName.Equals("BatteryLifeDate")) {
                rc = GetBatteryLifeDate(address, repeater, ref draft);
                }
            else if (draftName.Equals("BatteryLifeCounter")) {
                rc = GetBatteryLifeCounter(address, repeater, ref draft);
                }
            else if (draftName.Equals("AlarmConfiguration")) {
                rc = GetAlarmConfiguration(address, repeater, ref draft);
                }
            else if (draftName.Equals("ResistorSensor")) {
                rc = GetResistorSensor(address, repeater, ref draft);
                }
            else {
                // The Missing attribute records the original id for names that have no dedicated
                // getter here. It is not removed afterwards, so it stays on the returned draft.
                draft.SetAttribute("Missing", id);
                rc =  Lan.Get(address, repeater, draftName, ref draft);
                }

            // Only on success are Address, Send and Receive cleared, along with any data elements.
            // On failure these are left in place so the caller can see what was exchanged.
            if (rc) {
                draft.RemoveAttribute("Address");
                draft.RemoveAttribute("Send");
                draft.RemoveAttribute("Receive");
                // Serial.SelectSingleNode is queried again after each removal until it returns
                // null, so every data element it finds is removed one at a time.
                for (XmlElement posElem = (XmlElement)Serial.SelectSingleNode(draft, "//data"); posElem != null; posElem = (XmlElement)Serial.SelectSingleNode(draft, "//data"))
                    draft.RemoveChild(posElem);
                }
            return rc;
            }
        #endregion
        #region specific get

        /// <summary>
        /// Sends command "20" and reads the signal strength as one hex byte. Only the RSSI
        /// attribute is added on success. On failure Send, Receive and Error describe the exchange.
        /// </summary>
        public bool GetRSSI(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address , ref draft, "RSSI")) return false;
            string error = null;
            string buffer = null;
            string radioCmd = "20";
            buffer = Lan.RadioExchange(address, radioCmd, repeater, m_timeoutFrame, ref error);
            if (buffer != null){
                // A reply shorter than 10 hex characters is treated as malformed. This check also
                // guarantees that characters 4 and 5 exist.
                if (10 > buffer.Length) error = ErrorEnum.COM_InvalidBufferSize + " response";
                else {
                // Characters 4 and 5 of the reply are one hex byte. For example, "3C" gives RSSI
                // 60.
                int IntRSSI = Convert.ToInt16(buffer.Substring(4, 2), 16);
                draft.SetAttribute("RSSI", IntRSSI.ToString());
                return true;
                 }
                }
            // set the draft attributes "Send" and "Receive" 
            draft.SetAttribute("Send", radioCmd);
            // Receive is null when no reply came back. In that case the Error text is whatever
            // RadioExchange reported.
            draft.SetAttribute("Receive", buffer);

            draft.SetAttribute("Error", error);
            return false;
            }

        // method for .NET string call
        public bool GetRSSI(string address, string repeater, ref string draft, ref string error) {
            // String entry point. It builds or parses the draft element in the shared document,
            // runs the XmlElement overload, and returns the element as XML text together with its
            // Error attribute.
            XmlElement inOutDraft = null;
            // The return value of GetDraftFromString is not checked here. On a parse failure the
            // call goes ahead with the fresh element, which already carries the parse Error
            // attribute.
            GetDraftFromString("RSSI", draft, ref inOutDraft);
            if (GetRSSI(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            // Unlike most string overloads, this one also returns the failed draft, so the caller
            // gets Send and Receive as well as Error.
            draft = inOutDraft.OuterXml;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }
        /// <summary>
        /// Thermeter-only variant of GetRSSI. It uses command "1001A501" and takes the byte at
        /// characters 8 and 9 of a reply that is at least 10 characters long.
        /// </summary>
        public bool GetInternalRSSI(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address , ref draft, "InternalRSSI")) return false;
            if (!IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }

            string draftError = null;
            string radioDraft = "1001A501";
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer != null){
                 if (buffer.Length < 10)
                            draftError = "radio response length";
                 else {
                     // The reply carries the value two bytes further in than the plain RSSI reply.
                     // A byte "50" at this position gives 80.
                     int IntRSSI = Convert.ToInt16(buffer.Substring(8, 2), 16);
                     draft.SetAttribute("InternalRSSI", IntRSSI.ToString());
                     return true;
                     }
                }
            // set the draft attributes "Send" and "Receive" 
            draft.SetAttribute("Send", radioDraft);
            draft.SetAttribute("Receive", buffer);

            draft.SetAttribute("Error", draftError);
            return false;
            }

        //     method for .NET string call
        public bool GetInternalRSSI(string address, string repeater, ref string draft, ref string error){
            // On failure this overload leaves the draft string exactly as the caller passed it.
            // Only error is filled in.
            XmlElement inOutDraft = null;
            GetDraftFromString("InternalRSSI", draft, ref inOutDraft);
            if (GetInternalRSSI(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
               }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Reads the firmware version and stores it as four hex characters. Thermeters are asked
        /// with "1001A101", and all other modules with "28".
        /// </summary>
        public bool GetFirmware(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "Firmware")) return false;
            
            string firmwareCmd = "28";

            // IsThermeter is called again further down, so the address must parse each time. An
            // address of unexpected length parses as type 0 and is never a thermeter.
            if (IsThermeter(address)) firmwareCmd = "1001A101";

            string error = null;
            string buffer = Lan.RadioExchange(address, firmwareCmd, repeater, m_timeoutFrame, ref error);
            if (buffer != null) {
                // A 12-character reply from a module that is not a thermeter keeps its last 4
                // characters as the version.
                if (!IsThermeter(address) && 12 == buffer.Length) {
                    draft.SetAttribute("Firmware", buffer.Substring(buffer.Length - 4));
                    return true;
                }
                else if (10 == buffer.Length) {
                    draft.SetAttribute("Firmware", "00" + buffer.Substring(buffer.Length - 2));
                    return true;
                }
                else
                    error = ErrorEnum.COM_InvalidBufferSize;
            }
            // set the draft attributes "Send" and "Receive" 
            draft.SetAttribute("Send", firmwareCmd);
            draft.SetAttribute("Receive", buffer);

            draft.SetAttribute("Error", error);

            return false;
        }
        public bool GetFirmware(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("Firmware", draft, ref inOutDraft);
            if (GetFirmware(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
            }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Reads the module clock with command "12". It reports the clock as Date, DayOfWeek and
        /// DayNumber, in the same text form that SetDate accepts.
        /// </summary>
        public bool GetDate(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "Date")) return false;

            string error = null;
            string readCmd = "12";
            string buffer = null;
            short day = 0;
            buffer = Lan.RadioExchange(address, readCmd, repeater, m_timeoutFrame, ref error);
            DateTime dateTime = DateTime.Now;
            if (buffer != null){
                // The 12 date characters start at index 2, so at least 14 characters are needed.
                if (buffer.Length < 14){
                    error = ErrorEnum.COM_InvalidBufferSize;
                    }
                else {
                    // Lan.decodeDate fills both the DateTime and the day number. When it returns
                    // false, the value is reported as an invalid parameter rather than a size
                    // error.
                    if (Lan.decodeDate(buffer.Substring(2, 12), ref dateTime, ref day)){
                        // In a custom format string, "/" is replaced by the current culture's date
                        // separator, so the text can differ between machines. SetDate's
                        // TryParseExact uses the same culture, so the two stay consistent.
                        draft.SetAttribute("Date", dateTime.ToString("dd/MM/yyyy HH:mm"));
                        draft.SetAttribute("DayOfWeek", dateTime.DayOfWeek.ToString());
                        draft.SetAttribute("DayNumber", day.ToString() );
                        return true;
                        }
                    else error = ErrorEnum.COM_InvalidParamValue + "Date";
                    }
               }
            // set the draft attributes "Send" and "Receive" 
            draft.SetAttribute("Send", readCmd);
            draft.SetAttribute("Receive", buffer);

            draft.SetAttribute("Error", error);
            return false;
         }

        //       method for .NET string call
        public bool GetDate(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("Date", draft, ref inOutDraft);
            if (GetDate(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// Takes a live reading: two sensor values, a status byte and the operation-mode byte.
        /// PT100 and PT1000 modules need an Accuracy attribute, which extends the command and
        /// changes a radio parameter for the duration of the exchange.
        /// </summary>
        public bool GetTemperature(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "Temperature")) return false;
            long theDelay = m_timeoutFrame;
            string draftError = null;
            // 0x01 ...
            string radioCmd = "01";
            int accuracy = 0;
            string att;
            // For other module types the Accuracy attribute is ignored and the command stays "01".
            if (IsPT100(address) || IsPT1000(address)) {
                att = draft.GetAttribute("Accuracy");
                if (att != null && 0 < att.Length) {
                    accuracy = Convert.ToInt32(att);
                    // Accuracy is clamped to the range 0 to 3 and sent as two digits. For example,
                    // "5" becomes 3 and the command becomes "0103". Non-numeric text makes
                    // Convert.ToInt32 throw.
                    if (accuracy < 0) accuracy = 0;
                    else if (accuracy > 3) accuracy = 3;
                    att = accuracy.ToString();
                    if (att.Length < 2) att = "0" + att;
                    radioCmd += att;
                    // The decimal texts are turned into hex text before being written: 30 becomes
                    // "1e", 40 becomes "28" and 60 becomes "3c". The timeout grows with them from
                    // the 6100 base: 9100 for accuracy 1, 15100 for accuracy 2 and 21100 for
                    // accuracy 3.
                    if (accuracy > 0) {
                        string param = "30";
                        param = Convert.ToString(Convert.ToInt32(param, 10), 16);
                        theDelay += 3000;
                        if (2 == accuracy) {
                            param = "40";
                            param = Convert.ToString(Convert.ToInt32(param, 10), 16);
                            theDelay += 6000;
                        }
                        else if (3 == accuracy) {
                            param = "60";
                            param = Convert.ToString(Convert.ToInt32(param, 10), 16);
                            theDelay += 12000;
                        }
                        // If radio parameter 12 cannot be written, nothing is sent to the module.
                        if (!Lan.WriteRadioParam((short)12, ref param)) {
                            draft.SetAttribute("Error", ErrorEnum.COM_RadioError + "radio parameter 12");
                            return false;
                        }
                    }
                }
                else {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Accuracy");
                    return false;
                }
            }

            // The longer delay computed above applies only to this exchange. The other methods
            // keep m_timeoutFrame.
            string buffer = Lan.RadioExchange(address, radioCmd, repeater, (int)theDelay, ref draftError);
            // After any exchange with accuracy above 0, whether it succeeded or not, radio
            // parameter 12 is set to "14". That text is passed as it stands, without the
            // decimal-to-hex conversion used above, and the return value is not checked.
            if (accuracy > 0) {
                string param = "14";
                Lan.WriteRadioParam((short)12, ref param);
            }
            if (buffer == null) {
                draft.SetAttribute("Send", radioCmd);
                draft.SetAttribute("Error", draftError);
                return false;
            }

            // Lan.Error is expected to record the message on the draft and supply the return
            // value. The 14-character minimum covers the header and the status byte read below.
            if (buffer.Length < 14) return Lan.Error(ref draft, "radio parameter is invalid", 1);

            // Layout: characters 2 and 3 hold the operation-mode byte, 4 and 5 the status byte,
            // and the sensor values start at index 6.
            short index = 6;

            // WaveTherm and thermeter values are 4 hex characters each, at indexes 6 and 10, so
            // the reply needs 14 characters. They are decoded by Lan.decodeTemperature into Temp0
            // and Temp1.
            if (IsWaveTherm(address) || IsThermeter(address)) {
                for (int i = 0; i < 2; i++) {
                    if (buffer.Length < index + 4) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + "response");
                        return false;
                    }
                    string strTemp = buffer.Substring(index, 4);
                    // These two patterns mark an absent sensor. The comparison is done in upper
                    // case, so "ffff" and "4fff" match too.
                    if( strTemp.ToUpper().Equals("FFFF") || strTemp.ToUpper().Equals("4FFF") ) {
                        draft.SetAttribute("Temp" + i.ToString(), "No Sensor");
                    }
                    else {
                        draft.SetAttribute("Temp" + i.ToString(), Lan.decodeTemperature(strTemp));
                    }
                    index += 4;
                }
            }
            // PT100 and PT1000 data
            else {
                // Every other address, in practice PT100 or PT1000, takes 8-character values at
                // indexes 6 and 14, so the reply needs 22 characters. These are decoded with
                // Lan.decodeDouble, and all Fs means no sensor.
                for (int i = 0; i < 2; i++) {
                    if (buffer.Length < index + 8) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                        draft.SetAttribute("Send", radioCmd);
                        draft.SetAttribute("Receive", buffer);
                        return false;
                    }
                    string strTemp = buffer.Substring(index, 8);
                    if (strTemp.ToUpper().Equals("FFFFFFFF")) {
                        draft.SetAttribute("Temp" + i.ToString(), "No Sensor");
                    }
                    else {
                        double doubleTemp = Lan.decodeDouble(strTemp);
                        draft.SetAttribute("Temp" + i.ToString(), doubleTemp.ToString());
                    }
                    index += 8;
                    }
                }
            // The status byte becomes a Status child through bitsToElement with the "20" key. The
            // mode byte becomes an OperationModes child through ExtractOpMode. Both are appended
            // after the temperature attributes.
            short byteValue = Convert.ToInt16(buffer.Substring(4, 2), 16);
            XmlElement elem = draft.OwnerDocument.CreateElement("Status");
            elem = (XmlElement)draft.AppendChild(elem);
            Lan.bitsToElement(byteValue, ref elem, "20");
            // Thermeter status elements have the sensor and threshold attributes stripped by
            // SetThermeterStatus.
            if (IsThermeter(address)) SetThermeterStatus(ref elem);
            ExtractOpMode(address, buffer.Substring(2, 2), ref draft);
            return true;
            }

 //       method for .NET string call
        public bool GetTemperature(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("Temperature", draft, ref inOutDraft);
            if (GetTemperature(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Reads the recent log with command "03". The status and mode children are added first.
        /// Then come 48 four-character temperatures (WaveTherm and thermeter) or 24 eight-character
        /// values with a period byte (other modules), followed by the date of the log.
        /// </summary>
        public bool GetDatalog(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "Datalog")) return false;
            string draftError = null;
            string cmd =  "03" ;

            string buffer = Lan.RadioExchange(address, cmd, repeater, m_timeoutFrame, ref draftError);
            if (buffer != null) {
                // Characters 2 to 5 are read before any length check, so the reply must hold at
                // least 6 characters.
                short byteValue = Convert.ToInt16(buffer.Substring(4, 2), 16);
                XmlElement elem = draft.OwnerDocument.CreateElement("Status");
                elem = (XmlElement)draft.AppendChild(elem);
                Lan.bitsToElement(byteValue, ref elem, "20");
                if (IsThermeter(address)) SetThermeterStatus(ref elem);

                ExtractOpMode(address, buffer.Substring(2, 2), ref draft);

                // The 48 values run from index 6 to index 197, because 6 + 48 × 4 = 198. Unlike
                // GetTemperature, this path does not map "FFFF" to "No Sensor".
                if (IsWaveTherm(address) || IsThermeter(address)) {
                    int index = 6;
                    for( int i = 0; i < 48; i++ ) {
                        if (buffer.Length < index + 4) {
                            draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                            return false;
                        }
                        string strTemp = buffer.Substring(index, 4);
                        draft.SetAttribute("Temp" + i.ToString(), Lan.decodeTemperature(strTemp));
                        index += 4;
                        }
                    // The 12 date characters follow the values at index 198, so the reply must be
                    // at least 210 characters long.
                    if( buffer.Length < 210) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                        return false;
                    }
                    // An all-F date is rejected before decoding, with the same error as a date
                    // that fails to decode.
                    string strDate = buffer.Substring(198, 12);
                    if (strDate.ToUpper().Equals("FFFFFFFFFFFF")) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                        return false;
                        }
                    DateTime dt = DateTime.Now;
                    short theDay = 0;
                    if (Lan.decodeDate(strDate, ref dt, ref theDay)) {
                        draft.SetAttribute("Date", dt.ToString("dd/MM/yyyy HH:mm"));
                        draft.SetAttribute("DayOfWeek", dt.DayOfWeek.ToString());
                        draft.SetAttribute("DayNumber", theDay.ToString());
                        }
                    else {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                        return false;
                        }
                   }
                else {
                    // The 24 eight-character values also end at index 198 (6 + 24 × 8). All Fs is
                    // reported as "No Sensor".
                    int index = 6;
                    for (long i = 0; i < 24; i++) {
                        if (buffer.Length < index + 8) {
                            draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                            return false;
                        }
                        string strTemp = buffer.Substring(index, 8);
                        if (strTemp.ToUpper().Equals("FFFFFFFF")) {
                            draft.SetAttribute("Temp" + i.ToString(), "No Sensor");
                        }
                        else {
                            double doubleTemp = Lan.decodeDouble(strTemp);
                            draft.SetAttribute("Temp" + i.ToString(), doubleTemp.ToString());
                        }
                        index += 8;
                    }
                    // Here the date is taken from the end of the reply: 12 characters just before
                    // the final 2, which hold the period byte. Any characters between index 198
                    // and the date are not read.
                    string strDate = buffer.Substring(buffer.Length - 14, 12);
                    if (strDate.ToUpper().Equals("FFFFFFFFFFFF")) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                        return false;
                    }
                    DateTime dt = DateTime.Now;
                    short theDay = 0;
                    if (Lan.decodeDate(strDate, ref dt, ref theDay)) {
                        draft.SetAttribute("Date", dt.ToString("dd/MM/yyyy HH:mm"));
                        draft.SetAttribute("DayOfWeek", dt.DayOfWeek.ToString());
                        draft.SetAttribute("DayNumber", theDay.ToString());
                    }
                    else {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                        return false;
                    }
                    // The last byte packs the period. The low 2 bits are Unit and the upper 6 bits
                    // are Coef. For example, "0D" (13) gives Unit 1 and Coef 3, the same split
                    // GetDatalogPeriod uses.
                    int period = Convert.ToInt32(buffer.Substring(buffer.Length - 2, 2), 16);
                    int unit = period & 3;
                    int coef = (period & 0xfc) >> 2;

                    XmlElement periodElem = draft.OwnerDocument.CreateElement("period");
                    periodElem = (XmlElement)draft.AppendChild(periodElem);
                    periodElem.SetAttribute("Unit", unit.ToString());
                    periodElem.SetAttribute("Coef", coef.ToString());
                   }
                // On the failure returns above, children and attributes already added stay on the
                // draft next to the Error attribute.
                return true;
            }
            draft.SetAttribute("Error", draftError);
            draft.SetAttribute("Send", cmd);
            draft.SetAttribute("Receive", buffer);
            return false;
        }

        //       method for .NET string call
        public bool GetDatalog(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("Datalog", draft, ref inOutDraft);
            if (GetDatalog(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Passed on unchanged to Lan.Get under the name "DatalogCount", whose configuration
        /// decides the command and the decoding.
        /// </summary>
        public bool GetDatalogCount(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "DatalogCount")) return false;

            return Lan.Get(address, repeater, "DatalogCount", ref draft);

            }

        //       method for .NET string call
        public bool GetDatalogCount(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("DatalogCount", draft, ref inOutDraft);
            if (GetDatalogCount(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Unlike its neighbours, this getter does not go through CheckParameters. The draft must
        /// already exist and the address must be non-null, as they are when reached through Get or
        /// the string overload. Thermeters are refused.
        /// </summary>
        public bool GetNumberLogLoops(string address, string repeater, ref XmlElement draft) {
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
           string draftError = null;
           string radioDraft = "10010A01";

            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer != null) {
                // Characters 8 and 9 are stored as raw hex text, not converted to a number. There
                // is no length check, so a shorter reply makes Substring throw.
                draft.SetAttribute("NumberLogLoops", buffer.Substring(8, 2));
                return true;
            }
            draft.SetAttribute("Send", radioDraft);
            draft.SetAttribute("Receive", buffer);

            draft.SetAttribute("Error", draftError);
            return false;
            }

        //       method for .NET string call
        public bool GetNumberLogLoops(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("NumberLogLoops", draft, ref inOutDraft);
            if (GetNumberLogLoops(address, repeater, ref inOutDraft)) {
                draft = inOutDraft.OuterXml;
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Reads a block of log records starting at Start and numbering NbRecord. Both attributes
        /// are required. Thermeters are refused, WaveTherm and PT modules use the packet readers
        /// below, and any other type goes to Lan.Get.
        /// </summary>
        public bool GetExtendedDatalog(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "ExtendedDatalog")) return false;
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so the
            // empty-string test is the one that catches an absent NbRecord.
            if (draft.GetAttribute("NbRecord") == null || draft.GetAttribute("NbRecord") == "") {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "NbRecord");
                return false;
            }
            if (draft.GetAttribute("Start") == null || draft.GetAttribute("Start")== "") {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Start");
                return false;
            }
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            // By this point both NbRecord and Start exist, so the readers' own missing-attribute
            // branches are not reached from here.
            if (IsWaveTherm(address)) return GetDallasDatalog(address, repeater, ref draft);
            else if (IsPT100(address) || IsPT1000(address))  return GetPTDatalog(address, repeater, ref draft);
            else  return Lan.Get(address, repeater, "ExtendedDatalog", ref draft); 
            }

        //       method for .NET string call
        public bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("ExtendedDatalog", draft, ref inOutDraft);
            if (GetExtendedDatalog(address, repeater, ref inOutDraft)) {
                draft = inOutDraft.OuterXml;
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }


        /// <summary>
        /// Reads command "05": two groups, Highs and Lows, of five threshold events each. Every
        /// event gets an Event child carrying its sensor number, date, duration and value.
        /// Thermeters are refused.
        /// </summary>
        public bool GetLevelOverflow(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "LevelOverflow")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            
            string draftError = null;
            // 0x05 ...
            string radioDraft = "05" ;

            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer == null) {
                draft.SetAttribute("Error", draftError);
                return false;
                }
            

            // Records start at index 2, right after the reply's first byte. The full reply needs 2
            // + 10 × 22 = 222 characters for a WaveTherm module and 2 + 10 × 26 = 262 for a PT
            // module.
            int start = 2;
            string[] highlow = new string[2] {"Highs", "Lows"};

            // The Highs element and its five events are built before the Lows element, so the
            // first five records in the reply are the Highs.
            for (int hl = 0; hl < 2; hl++) {

                XmlElement HLElem = draft.OwnerDocument.CreateElement(highlow[hl]);
                HLElem = (XmlElement)draft.AppendChild(HLElem);

                /* each record : 
                 *      * 1 byte : Sensor Number / 
                 *      * 6 bytes : date / 
                 *      * 2 bytes : duration / 
                 *      * 
                 *      * 2 or 4 bytes : value 
                 *      * 
                 *      total of 11 bytes WaveTherm / 13 bytes PT100 or PT1000
                 */

                for (int i = 0; i < 5; i++) {

                    XmlElement evt = draft.OwnerDocument.CreateElement("Event");
                    evt = (XmlElement)HLElem.AppendChild(evt);

                    // A WaveTherm record uses 22 characters; a PT record uses 26, with an
                    // 8-character value at start + 18.
                    if (buffer.Length < start + (IsWaveTherm(address) ? 22 : 26)) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                        return false;
                    }

                    // Characters 0 and 1 of the record, taken as hex, give the sensor number. It
                    // is written only when the date is valid.
                    int sensor = Convert.ToInt16(buffer.Substring(start, 2), 16);
                    string strDate = buffer.Substring(start + 2, 12);
                    DateTime dt = DateTime.Now;
                    short theDay = 0;
                    // A blank (all-F) or undecodable date marks the event invalid. The cursor
                    // still moves past the record so the next one lines up.
                    if (strDate.ToUpper().Equals("FFFFFFFFFFFF") || !Lan.decodeDate(strDate, ref dt, ref theDay)) {
                        evt.SetAttribute("Date", "invalid");
                        evt.SetAttribute("Validity", "False"); 
                        start += IsWaveTherm(address) ? 22 : 26;
                        continue;
                        }

                    evt.SetAttribute("Sensor", sensor.ToString());
                    evt.SetAttribute("Date", dt.ToString("dd/MM/yyyy HH:mm"));
                    evt.SetAttribute("DayOfWeek", dt.DayOfWeek.ToString());
                    evt.SetAttribute("DayNumber", theDay.ToString());
                    evt.SetAttribute("Validity","True");  

                    // Characters 14 to 17 of the record are one 16-bit hex duration. For example,
                    // "003C" is 60.
                    long duration = Convert.ToInt64(buffer.Substring(start + 14, 4), 16);
                    evt.SetAttribute("Duration", duration.ToString());

                    string txtValue = "";
                    // The value is decoded by module type: 4 characters for WaveTherm, 8
                    // characters through decodeDouble for PT modules. The cursor moves by the
                    // length of the record.
                    if (IsWaveTherm(address)) {
                        txtValue = Lan.decodeTemperature(buffer.Substring(start + 18, 4));
                        start += 22;} 
                    else if (IsPT100(address) || IsPT1000(address)) {
                        txtValue = Lan.decodeDouble(buffer.Substring(start + 18, 8)).ToString();
                        start += 26; }

                    evt.SetAttribute("Value", txtValue);

                    }
                }
            // An event with an invalid date still counts toward the five per group, so every group
            // always holds five Event children.
            return true;
            }

        //       method for .NET string call
        public bool GetLevelOverflow(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("LevelOverflow", draft, ref inOutDraft);
            if (GetLevelOverflow(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            // This string overload, and the ones that match it below, hand back null on failure
            // rather than the partial draft. Only error carries the reason.
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Fetches the two high thresholds through Lan.Get, then decodes the raw HighLevelSensor1
        /// and HighLevelSensor2 values in place for the module type. Thermeters are refused.
        /// </summary>
        public bool GetHighLevelSensor(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "HighLevelSensor")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            // Lan.Get is expected to leave the raw encoded values in these attributes. They are
            // replaced by readable values only when Lan.Get succeeds.
            bool rc = Lan.Get(address, repeater, "HighLevelSensor", ref draft);
            if (rc) {
                string att = draft.GetAttribute("HighLevelSensor1");
                if (att == null || att.Length == 0) {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "HighLevelSensor1");
                    return false;
                }
                string att2 = draft.GetAttribute("HighLevelSensor2");
                if (att2 == null || att2.Length == 0) {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "HighLevelSensor2");
                    return false;
                }
                if (IsWaveTherm(address)) {
                    string temp = Lan.decodeTemperature(att);
                    draft.SetAttribute("HighLevelSensor1", temp);
                    temp = Lan.decodeTemperature(att2);
                    draft.SetAttribute("HighLevelSensor2", temp);
                }
                else if (IsPT100(address) || IsPT1000(address)) {
                    double temp = Lan.decodeDouble(att);
                    draft.SetAttribute("HighLevelSensor1", temp.ToString());
                    temp = Lan.decodeDouble(att2);
                    draft.SetAttribute("HighLevelSensor2", temp.ToString());
                }
                else {
                    // A module that is neither WaveTherm nor PT fails here, after Lan.Get has
                    // already talked to it.
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidAddress);
                    return false;
                }
            }
            return rc;
            }

        //       method for .NET string call
        public bool GetHighLevelSensor(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("HighLevelSensor", draft, ref inOutDraft);
            if (GetHighLevelSensor(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Mirror of GetHighLevelSensor for LowLevelSensor1 and LowLevelSensor2, with the same
        /// decoding by module type and the same rejection of thermeters and unknown types.
        /// </summary>
        public bool GetLowLevelSensor(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "LowLevelSensor")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            bool rc = Lan.Get(address, repeater, "LowLevelSensor", ref draft);
            if (rc) {
                string att = draft.GetAttribute("LowLevelSensor1");
                string att2 = draft.GetAttribute("LowLevelSensor2");
                if (att == null || att.Length == 0) {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "LowLevelSensor1");
                    return false;
                }
                else if (att2 == null || att2.Length == 0) {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "LowLevelSensor2");
                    return false;
                }
                if (IsWaveTherm(address)) {
                    string temp = Lan.decodeTemperature(att);
                    draft.SetAttribute("LowLevelSensor1", temp);
                    temp = Lan.decodeTemperature(att2);
                    draft.SetAttribute("LowLevelSensor2", temp);
                }
                else if (IsPT100(address) || IsPT1000(address)) {
                    double temp = Lan.decodeDouble(att);
                    draft.SetAttribute("LowLevelSensor1", temp.ToString());
                    temp = Lan.decodeDouble(att2);
                    draft.SetAttribute("LowLevelSensor2", temp.ToString());
                }
                else {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidAddress);
                    return false;
                }
            }
            return rc;
            }

        // method for .NET string call
        public bool GetLowLevelSensor(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("LowLevelSensor", draft, ref inOutDraft);
            if (GetLowLevelSensor(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
            }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// WaveTherm only. A null draft is created as SpecificParameterAandB and the request goes
        /// to Lan.Get under that shorter name, not under the name of the method.
        /// </summary>
        public bool GetSpecificSensorParameterAandB(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "SpecificParameterAandB")) return false;

            if (!IsWaveTherm(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            return Lan.Get(address, repeater, "SpecificParameterAandB", ref draft);
            }

        // method for .NET string call
        public bool GetSpecificSensorParameterAandB(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("SpecificSensorParameterAandB", draft, ref inOutDraft);
            if (GetSpecificSensorParameterAandB(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }


        /// <summary>
        /// Only PT100 and PT1000 modules are accepted. Both go to Lan.Get under the single name
        /// "PT100Parameters".
        /// </summary>
        public bool GetPT100Parameters(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "PT100Parameters")) return false;
            if (!IsPT100(address) && !IsPT1000(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            return Lan.Get(address, repeater, "PT100Parameters", ref draft);
            }

        //       method for .NET string call
        public bool GetPT100Parameters(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("PT100Parameters", draft, ref inOutDraft);
            if (GetPT100Parameters(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Lan.Get returns the period as one decimal MeasurePeriod value. This getter splits it
        /// into Unit (low 2 bits) and Coef (next 6 bits) and removes the packed form.
        /// </summary>
        public bool GetDatalogPeriod(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "DatalogPeriod")) return false;
            bool rc = Lan.Get(address, repeater, "DatalogPeriod", ref draft);
            if (rc) {
                string attValue = draft.GetAttribute("MeasurePeriod");
                if (attValue != null && "" != attValue) {
                    short measuretime = Convert.ToInt16(attValue, 10);
                    // For example, a MeasurePeriod of 13 gives Unit 1 and Coef 3. Bits above 7 are
                    // dropped by the 252 mask.
                    short timeunit = (short)(measuretime & 3);
                    short timecoef = (short)((measuretime & 252) >> 2);
                    draft.SetAttribute("Unit", timeunit.ToString());
                    draft.SetAttribute("Coef", timecoef.ToString());
                    draft.RemoveAttribute("MeasurePeriod");
                }
                else {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "MeasurePeriod");
                    return false;
                }
            }
            return rc;
            }

        //       method for .NET string call
        public bool GetDatalogPeriod(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("DatalogPeriod", draft, ref inOutDraft);
            if (GetDatalogPeriod(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Weekly and monthly log reads are passed to Lan.Get by name, with no module-type check.
        /// </summary>
        public bool GetWeeklyDatalog(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "WeeklyDatalog")) return false;
            return Lan.Get(address, repeater, "WeeklyDatalog", ref draft);
        }

        //       method for .NET string call
        public bool GetWeeklyDatalog(string address, string repeater, ref string draft, ref string error) {
            XmlElement inOutDraft = null;
            GetDraftFromString("WeeklyDatalog", draft, ref inOutDraft);
            if (GetWeeklyDatalog(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        public bool GetMonthlyDatalog(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "MonthlyDatalog")) return false;
            return Lan.Get(address, repeater, "MonthlyDatalog", ref draft);
        }

        //       method for .NET string call
        public bool GetMonthlyDatalog(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("MonthlyDatalog", draft, ref inOutDraft);
            if (GetMonthlyDatalog(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Thermeters are refused. All other modules are read through Lan.Get.
        /// </summary>
        public bool GetGroupNumber(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "GroupNumber")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            return Lan.Get(address, repeater, "GroupNumber", ref draft);
            }

        //       method for .NET string call
        public bool GetGroupNumber(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("GroupNumber", draft, ref inOutDraft);
            if (GetGroupNumber(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Read through Lan.Get for every module type. GetBatteryLifeDate works the same way.
        /// </summary>
        public bool GetBatteryLifeCounter(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "BatteryLifeCounter")) return false;

            return Lan.Get(address, repeater, "BatteryLifeCounter", ref draft);

            }

        //       method for .NET string call
        public bool GetBatteryLifeCounter(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("BatteryLifeCounter", draft, ref inOutDraft);
            if (GetBatteryLifeCounter(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Thermeters are read directly with command "1001010A". All other modules go through
        /// Lan.Get.
        /// </summary>
        public bool GetWakeUp(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "WakeUp")) return false;

            if (!IsThermeter(address)) return Lan.Get(address, repeater, "WakeUp", ref draft);

            string draftError = null;
            string radioDraft = "1001010A";
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer == null) {
                draft.SetAttribute("Error", draftError);
                return false;
            }

            // The fixed layout ends with the byte at characters 26 and 27, so 28 characters are
            // needed.
            if (buffer.Length < 28) {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize);
                return false;
            }
            // Characters 12 and 13 hold the status byte, decoded the same way as in
            // GetTemperature.
            short byteValue = Convert.ToInt16(buffer.Substring(12, 2), 16);
            XmlElement elem = draft.OwnerDocument.CreateElement("Status");
            elem = (XmlElement)draft.AppendChild(elem);
            Lan.bitsToElement(byteValue, ref elem, "20");
            if (IsThermeter(address)) SetThermeterStatus(ref elem);
            int start = 14;
            // Five one-byte values at indexes 14, 16, 18, 20 and 22 are stored as Temp0 to Temp4
            // in decimal. For example, "1E" becomes 30.
            for (long i = 0; i < 5; i++) {
                int temp = Convert.ToInt16(buffer.Substring(start, 2), 16);
                draft.SetAttribute("Temp" + i.ToString(), temp.ToString());
                start += 2;
            }
            // The next two bytes are each expanded by Lan.decodeWeek, into a DaySliceTime child
            // and a DayPeriod child.
            string strByte = buffer.Substring(24, 2);
            XmlElement elemWeek = draft.OwnerDocument.CreateElement("DaySliceTime");
            elemWeek = (XmlElement)draft.AppendChild(elemWeek);
            Lan.decodeWeek(strByte, ref elemWeek);
            strByte = buffer.Substring(26, 2);
            elemWeek = draft.OwnerDocument.CreateElement("DayPeriod");
            elemWeek = (XmlElement)draft.AppendChild(elemWeek);
            Lan.decodeWeek(strByte, ref elemWeek);

            return true;
        }

        //       method for .NET string call
        public bool GetWakeUp(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("WakeUp", draft, ref inOutDraft);
            if (GetWakeUp(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Non-thermeters are read through Lan.Get. Thermeters are asked with "10010101", and their
        /// mode byte is decoded by ExtractOpMode.
        /// </summary>
        public bool GetOperationModes(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "OperationModes")) return false;
            if (!IsThermeter(address))  return Lan.Get(address, repeater, "OperationModes", ref draft);

            string radioDraft =  "10010101"  ;
            string draftError = null;
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer != null) {
                // The mode byte sits at characters 8 and 9. There is no length check before
                // Substring.
                ExtractOpMode(address, buffer.Substring(8, 2), ref draft);
                // The caller's reference is moved to the draft's first child. For a draft created
                // by CheckParameters this is the new OperationModes element, so the result is that
                // child and not the outer draft.
                draft = (XmlElement)draft.FirstChild;
                return true;
            }
            draft.SetAttribute("Error", draftError);
            return false;
            }

        //       method for .NET string call
        public bool GetOperationModes(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("OperationModes", draft, ref inOutDraft);
            if (GetOperationModes(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Reads the status through Lan.Get. For thermeters the attributes that SetThermeterStatus
        /// lists are then removed from the draft itself.
        /// </summary>
        public bool GetStatus(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
           if (!CheckParameters(ref address, ref draft, "Status")) return false;
            bool rc = Lan.Get(address, repeater, "Status", ref draft);

            if (rc && IsThermeter(address)) SetThermeterStatus(ref draft);
 
            return rc;
        }

        /// <summary>
        /// Removes the sensor-detection and threshold attributes from a thermeter status element.
        /// Removing an attribute that is not there has no effect.
        /// </summary>
        private void SetThermeterStatus(ref XmlElement draft) {
            draft.RemoveAttribute("SensorA");
            draft.RemoveAttribute("SensorB");
            draft.RemoveAttribute("DetectedSensor");
            draft.RemoveAttribute("HighLevelSensor1");
            draft.RemoveAttribute("LowLevelSensor1");
            draft.RemoveAttribute("HighLevelSensor2");
            draft.RemoveAttribute("LowLevelSensor2");
        }

        //       method for .NET string call
        public bool GetStatus(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("Status", draft, ref inOutDraft);
            if (GetStatus(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// The reset of this value is done by ResetBatteryLifeDate further down.
        /// </summary>
        public bool GetBatteryLifeDate(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "BatteryLifeDate")) return false;

            return Lan.Get(address, repeater, "BatteryLifeDate", ref draft);
            }

        //       method for .NET string call
        public bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("BatteryLifeDate", draft, ref inOutDraft);
            if (GetBatteryLifeDate(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            // Also returns the failed draft's XML, as GetRSSI does.
            draft = inOutDraft.OuterXml;
            return false;
        }

        /// <summary>
        /// Thermeters are refused. All other modules are read through Lan.Get.
        /// </summary>
        public bool GetAlarmConfiguration(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "AlarmConfiguration")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }

            return Lan.Get(address, repeater, "AlarmConfiguration", ref draft);
        }

        //       method for .NET string call
        public bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("AlarmConfiguration", draft, ref inOutDraft);
            if (GetAlarmConfiguration(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Reads raw resistor measurements from PT100 and PT1000 modules with command "07" plus a
        /// two-digit accuracy. It returns true only when the mode byte, the status byte and both
        /// resistor values are all present.
        /// </summary>
        public bool GetResistorSensor(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "ResistorSensor")) return false;
            if (!IsPT100(address) && !IsPT1000(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            short accuracy = 0;
            string att = draft.GetAttribute("Accuracy");
            if (att != null && 0 < att.Length) {
                // The accuracy is not clamped here. "5" becomes "05", and anything that prints as
                // more than two characters, such as "123", is rejected. A missing attribute means
                // "00".
                accuracy = Convert.ToInt16(att);
                att = Convert.ToString(accuracy, 10);
                if (2 > att.Length)
                    att = "0" + att;
                else if (2 < att.Length) {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Accuracy");
                    return false;
                }
            }
            else
                att = "00";
            // For example, Accuracy 2 gives command "0702".
            string radioCmd = "07" + att;
            string draftError = null;
            string buffer = Lan.RadioExchange(address, radioCmd, repeater, m_timeoutFrame, ref draftError);
            if (buffer == null) {
                draft.SetAttribute("Error", draftError);
                return false;
            }
            // Layout: characters 2 and 3 become an OpMode child, 4 and 5 a Status child, 6 to 13
            // ResistorA and 14 to 21 ResistorB. Each step needs a longer reply, and the Error
            // message names the first value that is missing.
            if (buffer.Length >= 4) {
                XmlElement elem = draft.OwnerDocument.CreateElement("OpMode");
                elem = (XmlElement)draft.AppendChild(elem);
                short byteValue = Convert.ToInt16(buffer.Substring(2, 2), 16);
                Lan.bitsToElement(byteValue, ref elem, "01");
		        if( buffer.Length >= 6 ) {
                    XmlElement elem2 = draft.OwnerDocument.CreateElement("Status");
                    elem2 = (XmlElement)draft.AppendChild(elem2);
                    byteValue = Convert.ToInt16(buffer.Substring(4, 2), 16);
                    Lan.bitsToElement(byteValue, ref elem2, "20");
                    if (IsThermeter(address)) SetThermeterStatus(ref elem2);
			        // 6 + 2 × 4 = 14 is the length needed for ResistorA, and 6 + 4 × 4 = 22 the
			        // length needed for ResistorB.
			        if( buffer.Length >= 6+2*4) {
				        double resistor = Lan.decodeDouble(buffer.Substring(6, 8));
                        draft.SetAttribute("ResistorA", resistor.ToString());
				        if( buffer.Length >= 6+4*4) { // read resistor B
					        resistor = Lan.decodeDouble(buffer.Substring(6+2*4, 8));
                             draft.SetAttribute("ResistorB", resistor.ToString());
                             return true;
                          }
                        else 
                            draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue+"ResistorB");
                    }
                    else 
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue+ "ResistorA");
                    }
                else 
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "ResistorA , ResistorB");
                }
            else
                draft.SetAttribute("Error", ErrorEnum.COM_RadioError );
           return false;
        }
        
        //       method for .NET string call
        public bool GetResistorSensor(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            GetDraftFromString("ResistorSensor", draft, ref inOutDraft);
            if (GetResistorSensor(address, repeater, ref inOutDraft)) {
                error = null;
                draft = inOutDraft.OuterXml;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        #endregion  
        #region Set 

        /// <summary>
        /// Generic setter keyed by the full id, for example "SetDate". Unlike Get, there is no
        /// prefix stripping, and matching is exact. Ids not listed here, SetPT100Parameters among
        /// them, go straight to Lan.Set with the id unchanged.
        /// </summary>
        public bool Set(string address, string repeater, string id, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, id)) return false;

            if (id.Equals("SetDate")) return SetDate(address, repeater, ref draft);
            else if (id.Equals("SetInitSensor")) return SetInitSensor(address, repeater, ref draft);
            else if (id.Equals("SetHighLevelSensor")) return SetHighLevelSensor(address, repeater, ref draft);
            else if (id.Equals("SetLowLevelSensor")) return SetLowLevelSensor(address, repeater, ref draft);
            else if (id.Equals("SetSpecificParameterAandB")) return SetSpecificParameterAandB(address, repeater, ref draft);
            else if (id.Equals("SetDatalogPeriod")) return SetDatalogPeriod(address, repeater, ref draft);
            else if (id.Equals("SetWeeklyDatalog")) return SetWeeklyDatalog(address, repeater, ref draft);
            else if (id.Equals("SetMonthlyDatalog")) return SetMonthlyDatalog(address, repeater, ref draft);
            else if (id.Equals("SetGroupNumber")) return SetGroupNumber(address, repeater, ref draft);
            else if (id.Equals("SetWakeUp")) return SetWakeUp(address, repeater, ref draft);
            else if (id.Equals("SetOperationModes")) return SetOperationModes(address, repeater, ref draft);
            else if (id.Equals("SetStatus")) return SetStatus(address, repeater, ref draft);
            else if (id.Equals("SetAlarmConfiguration")) return SetAlarmConfiguration(address, repeater, ref draft);
            else return Lan.Set(address, repeater, id, ref draft);
            }

        /// <summary>
        /// Writes the module clock with command "13" and the encoded date. Any non-null reply
        /// counts as success, and the draft is not changed on success.
        /// </summary>
        public bool SetDate(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "Date")) return false;

            DateTime dt = DateTime.Now;
            string att = draft.GetAttribute("Date");
            if (att != null && 0 < att.Length) {
                if (!DateTime.TryParseExact(att, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
                    dt = DateTime.Parse(att);
            }
            else
                dt = DateTime.Now;
            // Command 13 carries the encoded date. The Date attribute in the form GetDate gives
            // ("dd/MM/yyyy HH:mm") is read as such; any other is read by DateTime.Parse in the
            // current culture, which throws on text it cannot parse. With no Date attribute the
            // current local time is sent.
            string radioDraft = "13" + Lan.encodeDate(dt);
            string draftError = null;
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            // The reply content is not inspected. Only the absence of a reply is treated as
            // failure.
            if (buffer != null) return true;
            draft.SetAttribute("Error", draftError);
            return false;
            }

        // method for .NET string call
        public bool SetDate(string address, string repeater, ref string draft, ref string error) {
            // The set-side string overloads call the setter only if the draft parsed. They report
            // failure with draft set to null, and most of them do not write the draft back on
            // success.
            XmlElement inOutDraft = null;
            if (GetDraftFromString("SetDate", draft, ref inOutDraft) && SetDate(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sends "04" to rescan the sensors. WaveTherm and thermeter replies list sensor
        /// identifiers. PT replies give only a count.
        /// </summary>
        public bool SetInitSensor(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "InitSensor")) return false;

            string radioDraft = "04";

            string draftError = null;
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer != null) {
                if (IsWaveTherm(address) || IsThermeter(address)) {
                    // Characters 2 and 3 give the sensor count in hex. NbSensor is written even if
                    // the identifiers that follow turn out not to match.
                    int nbsensor = Convert.ToInt32(buffer.Substring(2, 2), 16);
                    draft.SetAttribute("NbSensor", nbsensor.ToString());
                    // Each identifier takes 16 characters after the 4-character header. Two
                    // sensors need exactly 36 characters, and only then are Sensor1 and Sensor2
                    // written.
                    if( buffer.Length == 4 + nbsensor * 16 ) {
                        for( int i = 0; i < nbsensor; i++ ) draft.SetAttribute("Sensor" + Convert.ToString(i + 1), buffer.Substring(4 + i * 16, 16));
                        return true;
                        }
                 }
                else if (IsPT100(address) || IsPT1000(address)) {
                    // A PT reply must match one of these three exact codes to report a count of 0,
                    // 1 or 2.
                    if (buffer.Equals("8400")) {
                        draft.SetAttribute("NbSensor", "0");
                        return true;

                        }
                    if (buffer.Equals("8401")) {
                        draft.SetAttribute("NbSensor", "1");
                        return true;
                        }
                    if (buffer.Equals("8402")) {
                        draft.SetAttribute("NbSensor", "2");
                        return true;
                        }
                    }

                // Only the length of this string, 20, is used. Any reply that matched none of the
                // cases above is accepted without further attributes when it is at least that
                // long, and is a radio error when it is shorter.
                string errString = "840128900B2100000020";
                if(errString.Length > buffer.Length) {
                    draft.SetAttribute("Error",ErrorEnum.COM_RadioError);
                    return false;
                    }
                return true;
                }
            draft.SetAttribute("Error", draftError);
            return false;
            }

        //       method for .NET string call
        public bool SetInitSensor(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("SetInitSensor", draft, ref inOutDraft) && SetInitSensor(address, repeater, ref inOutDraft)) {
                draft = inOutDraft.OuterXml;
                error = null;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Writes the two high thresholds. The readable values are encoded in place
        /// (encodeTemperature for WaveTherm, encodeDouble for PT modules) before Lan.Set sends
        /// them. Thermeters are refused, and other module types are sent as given.
        /// </summary>
        public bool SetHighLevelSensor(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "HighLevelSensor")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            string att = draft.GetAttribute("HighLevelSensor1");
            if (att == null || att.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "HighLevelSensor1");
                return false;
            }
            string att2 = draft.GetAttribute("HighLevelSensor2");
            if (att2 == null || att2.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "HighLevelSensor2");
                return false;
            }
            if (IsWaveTherm(address)) {
                draft.SetAttribute("HighLevelSensor1", Lan.encodeTemperature(att));
                draft.SetAttribute("HighLevelSensor2", Lan.encodeTemperature(att2));
            }
            else if (IsPT100(address) || IsPT1000(address)) {
                draft.SetAttribute("HighLevelSensor1", Lan.encodeDouble(att));
                draft.SetAttribute("HighLevelSensor2", Lan.encodeDouble(att2));
            }
            // After Lan.Set, whether it succeeded or not, the caller's original text is put back,
            // so the draft never keeps the encoded form.
            bool ret = Lan.Set(address, repeater, "SetHighLevelSensor", ref draft);
            draft.SetAttribute("HighLevelSensor1", att);
            draft.SetAttribute("HighLevelSensor2", att2);
            return ret;
        }

         // method for .NET string call
        public bool SetHighLevelSensor(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("HighLevelSensor", draft, ref inOutDraft) && SetHighLevelSensor(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Mirror of SetHighLevelSensor for the two low thresholds, with the same encode, send and
        /// restore order.
        /// </summary>
        public bool SetLowLevelSensor(string address, string repeater, ref XmlElement draft){
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "LowLevelSensor")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            string att = draft.GetAttribute("LowLevelSensor1");
            if (att == null || att.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "LowLevelSensor1");
                return false;
            }
            string att2 = draft.GetAttribute("LowLevelSensor2");
            if (att2 == null || att2.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "LowLevelSensor2");
                return false;
            }
            if (IsWaveTherm(address)) {
                draft.SetAttribute("LowLevelSensor1", Lan.encodeTemperature(att));
                draft.SetAttribute("LowLevelSensor2", Lan.encodeTemperature(att2));
            }
            else if (IsPT100(address) || IsPT1000(address)) {
                draft.SetAttribute("LowLevelSensor1", Lan.encodeDouble(att));
                draft.SetAttribute("LowLevelSensor2", Lan.encodeDouble(att2));
            }
            bool ret = Lan.Set(address, repeater, "SetLowLevelSensor", ref draft);
            draft.SetAttribute("LowLevelSensor1", att);
            draft.SetAttribute("LowLevelSensor2", att2);
            return ret;
        }

        // method for .NET string call
        public bool SetLowLevelSensor(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("LowLevelSensor", draft, ref inOutDraft) && SetLowLevelSensor(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// WaveTherm only. It is sent through Lan.Set under the name "SpecificParameterAandB",
        /// without the Set prefix.
        /// </summary>
        public bool SetSpecificParameterAandB(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "SpecificParameterAandB")) return false;
            if (!IsWaveTherm(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            return Lan.Set(address, repeater, "SpecificParameterAandB", ref draft);
            }

        //       method for .NET string call
        public bool SetSpecificParameterAandB(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            // An empty draft string here creates an element named SpecificSensorParameterAandB,
            // while the XmlElement overload names its own drafts SpecificParameterAandB.
            if (GetDraftFromString("SpecificSensorParameterAandB", draft, ref inOutDraft) && SetSpecificParameterAandB(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// PT100 and PT1000 only, sent under the name "SetPT100Parameters".
        /// </summary>
        public bool SetPT100Parameters(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "PT100Parameters")) return false;
            if (!IsPT100(address) && !IsPT1000(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }

            return Lan.Set(address, repeater, "SetPT100Parameters", ref draft);
            }

        //       method for .NET string call
        public bool SetPT100Parameters(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("PT100Parameters", draft, ref inOutDraft) && SetPT100Parameters(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Packs Unit and Coef into a MeasurePeriod for Lan.Set. On success it unpacks whatever
        /// MeasurePeriod remains into Unit and Coef again and removes it.
        /// </summary>
        public bool SetDatalogPeriod(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "DatalogPeriod")) return false;
            string att = draft.GetAttribute("Unit");
            if (att != null && 0 < att.Length) {
                string att2 = draft.GetAttribute("Coef");
                if (att2 != null && 0 < att2.Length) {
                    short tunit = Convert.ToInt16(att, 10);
                    short tcoef = Convert.ToInt16(att2, 10);
                    // Unit keeps 2 bits and Coef keeps 6 bits. For example, Unit 2 and Coef 10
                    // give 2 + 40 = 42. Out-of-range input wraps: Coef 64 becomes 0.
                    short measurePeriod = (short)((tunit & 3) + ((tcoef & 63) << 2));
                    draft.SetAttribute("MeasurePeriod", measurePeriod.ToString());
                    // If Lan.Set fails, the packed MeasurePeriod stays on the draft next to
                    // whatever error Lan.Set left there.
                    if (Lan.Set(address, repeater, "SetDatalogPeriod", ref draft)){
                        string attValue = draft.GetAttribute("MeasurePeriod");
                        if (attValue != null && "" != attValue) {
                            short measuretime = Convert.ToInt16(attValue, 10);
                            tunit = (short)(measuretime & 3);
                            tcoef = (short)((measuretime & 252) >> 2);
                            draft.SetAttribute("Unit", tunit.ToString());
                            draft.SetAttribute("Coef", tcoef.ToString());
                            draft.RemoveAttribute("MeasurePeriod");
                        }
                        return true;
                    }
                    else return false;
                }
                else {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Coef");
                    return false;
                }
            }
            else {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Unit");
                return false;
            }
        }

        //       method for .NET string call
        public bool SetDatalogPeriod(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("SetDatalogPeriod", draft, ref inOutDraft) && SetDatalogPeriod(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Weekly and monthly logging, the group number and the wake-up settings are all passed on
        /// to Lan.Set with no module-type check.
        /// </summary>
        public bool SetWeeklyDatalog(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "WeeklyDatalog")) return false;
            return Lan.Set(address, repeater, "SetWeeklyDatalog", ref draft);
            }

        //       method for .NET string call
        public bool SetWeeklyDatalog(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("SetWeeklyDatalog", draft, ref inOutDraft) && SetWeeklyDatalog(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        public bool SetMonthlyDatalog(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "MonthlyDatalog")) return false;
            return Lan.Set(address, repeater, "SetMonthlyDatalog", ref draft);
            }

        //       method for .NET string call
        public bool SetMonthlyDatalog(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("SetMonthlyDatalog", draft, ref inOutDraft) && SetMonthlyDatalog(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        public bool SetGroupNumber(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "GroupNumber")) return false;
            return Lan.Set(address, repeater, "SetGroupNumber", ref draft);
            }

        //       method for .NET string call
        public bool SetGroupNumber(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("SetGroupNumber", draft, ref inOutDraft) && SetGroupNumber(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            draft = null;
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// SetWakeUp goes to Lan.Set for every module type, including thermeters. The read side,
        /// GetWakeUp, has its own thermeter branch.
        /// </summary>
        public bool SetWakeUp(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "WakeUp")) return false;
            return Lan.Set(address, repeater, "SetWakeUp", ref draft);
            }

        //       method for .NET string call
        public bool SetWakeUp(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("WakeUp", draft, ref inOutDraft) && SetWakeUp(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        /// <summary>
        /// Non-thermeters go to Lan.Set. For thermeters the five mode attributes are validated and
        /// packed into one byte, which is appended to command "11010101". The bit layout is the one
        /// ExtractOpMode reads.
        /// </summary>
        public bool SetOperationModes(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
            if (!CheckParameters(ref address, ref draft, "OperationModes")) return false;
            if (!IsThermeter(address)) return Lan.Set(address, repeater, "SetOperationModes", ref draft);

            string radioDraft = "11010101";
            // Error is cleared first because the checks below add errors without returning, and
            // the final test looks for any Error attribute.
            draft.RemoveAttribute("Error");

            string attNbSensor = draft.GetAttribute("NbSensor");
            string attLogMode = draft.GetAttribute("DatalogMode");
            string attOPWireCut = draft.GetAttribute("WireCutDetect");
            string attOPLow = draft.GetAttribute("LowLevelDetect");
            string attOPHigh = draft.GetAttribute("HighLevelDetect");

            if (attNbSensor == null || "" == attNbSensor) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "NbSensor");
                return false;
            }
            if (attLogMode == null || "" == attLogMode) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "DatalogMode");
                return false;
            }
            if (attOPWireCut == null || "" == attOPWireCut) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "WireCutDetect");
                return false;
            }
            if (attOPLow == null || "" == attOPLow) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "LowLevelDetect");
                return false;
            }
            if (attOPHigh == null || "" == attOPHigh) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "HighLevelDetect");
                return false;
            }
            // Each value must be a single digit: at most 1 for the flags and at most 3 for
            // DatalogMode. int.Parse throws on a non-digit character rather than recording an
            // error.
            if (attNbSensor.Length != 1 || int.Parse(attNbSensor) > 1) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "NbSensor");
            }
            if (attLogMode.Length != 1 || int.Parse(attLogMode) > 3) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "DatalogMode");
            }
            if (attOPWireCut.Length != 1 || int.Parse(attOPWireCut) > 1) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "WireCutDetect");
            }
            if (attOPLow.Length != 1 || int.Parse(attOPLow) > 1) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "LowLevelDetect");
            }
            if (attOPHigh.Length != 1 || int.Parse(attOPHigh) > 1) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "HighLevelDetect");
            }
            // Every invalid field overwrites the same Error attribute, so only the last invalid
            // field is named.
            if (draft.GetAttribute("Error") != null && draft.GetAttribute("Error") != "") return false;
            // The byte is built from bit 7 down to bit 0: 0, High, Low, WireCut, 0, two bits of
            // DatalogMode, NbSensor. For example, High 0, Low 1, WireCut 0, DatalogMode 1 and
            // NbSensor 1 give "00100011".
            string valueString = "0" + int.Parse(attOPHigh);
            valueString += int.Parse(attOPLow).ToString();
            valueString += int.Parse(attOPWireCut).ToString() ;
            valueString += "0";

            string strLogMode = Convert.ToString(int.Parse(attLogMode),2);
            while (strLogMode.Length < 2) strLogMode = "0" + strLogMode;
            valueString += strLogMode;

            valueString += attNbSensor;

            // "00100011" is 35, giving "23", so the command becomes "1101010123". Values below 16
            // are padded, so 0 becomes "00".
            string strParam = Convert.ToString(Convert.ToInt32(valueString, 2), 16);
            while (strParam.Length < 2) strParam = "0" + strParam;
            radioDraft += strParam;
            string draftError = null;
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer == null) {
                draft.SetAttribute("Error", draftError);
                return false;
            }
            // The module acknowledges with a reply of at least 8 characters that has "00" at
            // characters 6 and 7. Anything else is a failure.
            if ((buffer.Length >= 8) && (buffer.Substring(6, 2).Equals("00"))) return true;
            draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "radio");
            return false;
            }


        //       method for .NET string call
        public bool SetOperationModes(string address, string repeater, ref string OpMode, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("OperationModes", OpMode, ref inOutDraft) && SetOperationModes(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }


        /// <summary>
        /// Non-thermeters go to Lan.Set. Thermeters need BatteryLife and ResetDetected as boolean
        /// text, which are packed into one byte appended to "11012001".
        /// </summary>
        public bool SetStatus(string address, string repeater, ref XmlElement draft) {
            if (!CheckParameters(ref address, ref draft, "Status")) return false;
            if (!IsThermeter(address))  return Lan.Set(address, repeater, "SetStatus", ref draft);

            string att = draft.GetAttribute("BatteryLife");
            if (att == null || att.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "BatteryLife");
                return false;
            }
            string att2 = draft.GetAttribute("ResetDetected");
            if (att2 == null || att2.Length == 0) {
                draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "ResetDetected");
                return false;
            }
            // Convert.ToBoolean accepts "True" or "False" in any case, and any other text throws
            // FormatException.
            bool bAtt = Convert.ToBoolean(att);
            bool bAtt2 = Convert.ToBoolean(att2);
            short theValue = 0;
            if (bAtt) theValue = 1;
            if (bAtt2) theValue += 128;
            // BatteryLife adds 1 and ResetDetected adds 128. Both true gives 129, which is "81".
            // BatteryLife alone gives "01" and neither gives "00".
            string strParam = Convert.ToString(theValue, 16);
            if (strParam.Length < 2) strParam = "0" + strParam;

            string draftError = null;
            string radioDraft = "11012001" + strParam;
            string buffer = Lan.RadioExchange(address, radioDraft, repeater, m_timeoutFrame, ref draftError);
            if (buffer == null) {
                draft.SetAttribute("Error", draftError);
                return false;
                }
            // Here the reply must be exactly 8 characters long, with "00" at characters 6 and 7.
            if ((buffer.Length == 8) && (buffer.Substring(6, 2).Equals("00"))) return true;
            draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "radio");
            return false;
            }


        //       method for .NET string call
        public bool SetStatus(string address, string repeater, ref string OpMode, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("Status", OpMode, ref inOutDraft) && SetStatus(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        
        /// <summary>
        /// Thermeters are refused. Other modules are sent through Lan.Set under
        /// "AlarmConfiguration", without the Set prefix.
        /// </summary>
        public bool SetAlarmConfiguration(string address, string repeater, ref XmlElement draft) {
            // check parameter draft XmlDocument/XmlElement definition before calling any set function 
           if (!CheckParameters(ref address, ref draft, "AlarmConfiguration")) return false;
            if (IsThermeter(address)) {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
           if (!CheckParameters(ref address, ref draft, "AlarmConfiguration")) return false;
            return Lan.Set(address, repeater, "AlarmConfiguration", ref draft);
            }

        //       method for .NET string call
        public bool SetAlarmConfiguration(string address, string repeater, ref string draft, ref string error){
            XmlElement inOutDraft = null;
            if (GetDraftFromString("AlarmConfiguration", draft, ref inOutDraft) && SetAlarmConfiguration(address, repeater, ref inOutDraft)) {
                error = null;
                return true;
                }
            error = inOutDraft.GetAttribute("Error");
            return false;
            }

        #endregion
        #endregion
        #region Test

        #region Thermeter
        /// <summary>
        /// Shared precondition for nearly every getter and setter. A null draft is replaced by a
        /// new unattached element named methodID in draftdocument. A non-element node is refused
        /// without any error text, since no attribute can be set on it.
        /// </summary>
        private bool CheckParameters(ref string address, ref XmlElement draft, string methodID)
        {
            if (draft == null) draft = draftdocument.CreateElement(methodID);
            else if (draft.NodeType != XmlNodeType.Element) return false;
            // For an empty address the result is whatever Lan.Error returns after recording
            // COM_InvalidAddress on the draft. The address itself is never changed, despite being
            // passed by ref.
            return ((address != null && address.Length != 0) || Lan.Error(ref draft, ErrorEnum.COM_InvalidAddress));
            }

        /// <summary>
        /// Derives the module type from the address prefix. A 15-character address has its first 5
        /// characters read as decimal, a 12-character address has its first 4 read as hex, and any
        /// other length gives 0. Only the low byte is compared, 6 for a thermeter.
        /// </summary>
        public bool IsThermeter(string Address)
        {
            ushort valueUshort = 0;
            // For example, "01561" gives 1561, which is 0x0619, and the 12-character prefix "0619"
            // gives the same value. Both have low byte 0x19 and so match IsWaveTherm, not this
            // check. A decimal prefix above 65535 makes Convert throw OverflowException.
            if (Address.Length == 15) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 5), 10);
            } else if (Address.Length == 12) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 4), 16);
            }
            // Because length 0 and unknown lengths give 0, such addresses match none of the four
            // type checks.
            if ((valueUshort & 0xff) == 6) return true;
            else return false;
        }
        #endregion
        #region (WaveTherm)
        /// <summary>
        /// Same prefix parsing as IsThermeter. Low byte 0x29 means PT100.
        /// </summary>
        public bool IsPT100(string Address) {
            ushort valueUshort = 0;
            if (Address.Length == 15) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 5), 10);
            } else if (Address.Length == 12) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 4), 16);
            }
            if ((valueUshort & 0xff) == 0x29) return true;
            else return false;
        }

        /// <summary>
        /// Same prefix parsing. Low byte 0x28 means PT1000.
        /// </summary>
        public bool IsPT1000(string Address) {
            ushort valueUshort = 0;
            if (Address.Length == 15) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 5), 10);
            } else if (Address.Length == 12) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 4), 16);
            }
            if ((valueUshort & 0xff) == 0x28) return true;
            else return false;
        }

        /// <summary>
        /// Same prefix parsing. Either low byte 0x19 or 0x33 counts as WaveTherm.
        /// </summary>
        public bool IsWaveTherm(string Address) {
            ushort valueUshort = 0;
            if (Address.Length == 15) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 5), 10);
            } else if (Address.Length == 12) {
                valueUshort = Convert.ToUInt16(Address.Substring(0, 4), 16);
            }
            if ((valueUshort & 0xff) == 0x19 || (valueUshort & 0xff) == 0x33) return true;
            else return false;
        }

        #endregion
        #region Datalog Management

        /// <summary>
        /// Reads an extended WaveTherm log in packets. The request is made with RadioPacket, then
        /// the reply header and each packet are walked in turn, with one Temp child per 4-character
        /// record and a running Index.
        /// </summary>
        private bool GetDallasDatalog(string address, string repeater, ref XmlElement draft) {
            int NbRecord = 4500;
            int start = 0;

            string attValue = draft.GetAttribute("NbRecord");
            // Without NbRecord the error is recorded but the read continues with 4500. Requests
            // above 4500 are capped at 4500.
            if (attValue != null && 0 < attValue.Length)
                NbRecord = Convert.ToInt32(attValue, 10);
            else
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "NbRecord");
            if (NbRecord > 4500) NbRecord = 4500;
            attValue = draft.GetAttribute("Start");
            if (attValue != null && 0 < attValue.Length)
                start = Convert.ToInt32(attValue, 10);
            else
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Start");
            // Both counts are sent as 4 lowercase hex digits. NbRecord 100 with Start 10 gives
            // "0064" and "000a", so the command is "060064000a".
            string String_NbRecord = Convert.ToString(NbRecord, 16);
            while (String_NbRecord.Length < 4)
                String_NbRecord = "0" + String_NbRecord;
            string String_Start = Convert.ToString(start, 16);
            while (String_Start.Length < 4)
                String_Start = "0" + String_Start;
            string radioCmd = "06" + String_NbRecord + String_Start;
            // One packet is allowed per 64 records, rounded down. For 100 records the timeout is
            // 6100 + 600 = 6700. At the 4500 cap it is 6100 + 70 × 600 = 48100.
            int NbPackets = NbRecord / 64;
            int theTimeOut = m_timeoutFrame + 600 * NbPackets;
            string draftError = null;
            string buffer = Lan.RadioPacket(address, radioCmd, repeater, theTimeOut, ref draftError);
            if (buffer == null || buffer.Length == 0) {
                draft.SetAttribute("Error", draftError);
                return false;
            }
            // This exact reply is treated as a refusal of the request rather than as data.
            if (buffer.ToUpper().Equals("86FF")) {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response (86ff)");
                return false;
            }
            // The header holds the first and last packet numbers at characters 2 to 5, the date at
            // characters 6 to 17, and two 4-character counters at characters 18 to 25. The records
            // of packet 1 start at index 26.
            int StartDatalog = Convert.ToInt32(buffer.Substring(2, 2), 16);
            int EndDatalog = Convert.ToInt32(buffer.Substring(4, 2), 16);
            string strDate = buffer.Substring(6, 12);
            DateTime dt = DateTime.Now;
            short theDay = 0;
            if (strDate.ToUpper().Equals("FFFFFFFFFFFF") || !Lan.decodeDate(strDate, ref dt, ref theDay)) {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                return false;
                }
            draft.SetAttribute("Date", dt.ToString("dd/MM/yyyy HH:mm"));
            draft.SetAttribute("DayOfWeek", dt.DayOfWeek.ToString());
            draft.SetAttribute("DayNumber", theDay.ToString());
            // curThermIdx is one cursor that moves through the whole concatenated reply across all
            // packets.
            int curThermIdx = 26;
            int curRecordNumber = 0;
            for (; StartDatalog < (EndDatalog + 1); StartDatalog++){

                // Only the packet numbered 1 is read from the reply header. Any other packet
                // number is read from its own 14-character header at the cursor.
                if (1 == StartDatalog) {
                    // first packet !!!
                    int First = Convert.ToInt32(buffer.Substring(18, 4), 16);
                    int Last = Convert.ToInt32(buffer.Substring(22, 4), 16);
                    // The record count is the first counter minus the second plus 1. For example,
                    // 0x0010 and 0x0001 give 16. This loop stops silently at the end of the buffer
                    // instead of reporting an error.
                    for (int i = 0; (i < First - Last + 1) && (curThermIdx + 4 <= buffer.Length); i++) {
                        string strTemp = Lan.decodeTemperature(buffer.Substring(curThermIdx, 4));
                        XmlElement elemTemp = draft.OwnerDocument.CreateElement("Temp");
                        elemTemp = (XmlElement)draft.AppendChild(elemTemp);
                        elemTemp.SetAttribute("Index", curRecordNumber.ToString());
                        elemTemp.InnerXml = strTemp;
                        curThermIdx += 4;
                        curRecordNumber++;
                    }
                    // First repeats the first counter. Last, set further down, is overwritten by
                    // every later packet, so it ends up with the value from the final packet.
                    draft.SetAttribute("First", Convert.ToInt32(buffer.Substring(18, 4), 16).ToString());
                }
                else {
                    // next packets
                    int curPacketIdx = curThermIdx;
                    // Each later packet starts with a 14-character header. Its counters at offsets
                    // 6 and 10 give the record count the same way as in packet 1.
                    if (curPacketIdx + 14 > buffer.Length) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + " response");
                        return false;
                    }
                    curThermIdx += 14;
                    // The full packet is checked against the buffer length before any record is
                    // read, unlike packet 1.
                    int NbRecordInPacket = Convert.ToInt32(buffer.Substring(curPacketIdx + 6, 4), 16) - Convert.ToInt32(buffer.Substring(curPacketIdx + 10, 4), 16) + 1;
                    if (curThermIdx + NbRecordInPacket * 4 > buffer.Length) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + " response");
                        return false;
                    }
                    for (int i = 0; (i < NbRecordInPacket) && (curThermIdx + 4 <= buffer.Length); i++) {
                        string strTemp = Lan.decodeTemperature(buffer.Substring(curThermIdx, 4));
                        XmlElement elemTemp = draft.OwnerDocument.CreateElement("Temp");
                        elemTemp = (XmlElement)draft.AppendChild(elemTemp);
                        elemTemp.SetAttribute("Index", curRecordNumber.ToString());
                        elemTemp.InnerXml = strTemp;
                        curThermIdx += 4;
                        curRecordNumber++;
                    }
                    // Last comes from the second counter of the current packet.
                    draft.SetAttribute("Last", Convert.ToInt32(buffer.Substring(curPacketIdx + 10, 4), 16).ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// PT counterpart of GetDallasDatalog. Records are 8 characters long and decoded with
        /// decodeDouble, the cap is 2000 records, and there is one packet per 32 records. The
        /// header and packet walk are the same.
        /// </summary>
        private bool GetPTDatalog(string address, string repeater, ref XmlElement draft) {
            int NbRecord = 2000;
            int start = 0;
            string attValue = draft.GetAttribute("NbRecord");
            if (attValue != null && 0 < attValue.Length)
                NbRecord = Convert.ToInt32(attValue, 10);
            else
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "NbRecord");
            if (NbRecord > 2000) NbRecord = 2000;
            attValue = draft.GetAttribute("Start");
            if (attValue != null && 0 < attValue.Length)
                start = Convert.ToInt32(attValue, 10);
            else
                draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Start");
            string String_NbRecord = Convert.ToString(NbRecord, 16);
            while (String_NbRecord.Length < 4)
                String_NbRecord = "0" + String_NbRecord;
            string String_Start = Convert.ToString(start, 16);
            while (String_Start.Length < 4)
                String_Start = "0" + String_Start;
            string radioCmd = "06" + String_NbRecord + String_Start;
            // At the 2000 cap the timeout is 6100 + 62 × 600 = 43300.
            int NbPackets = NbRecord / 32;
            int theTimeOut = m_timeoutFrame + 600 * NbPackets;
            string draftError = null;
            string buffer = Lan.RadioPacket(address, radioCmd, repeater, theTimeOut, ref draftError);
            if (buffer == null || buffer.Length == 0) {
                draft.SetAttribute("Error", draftError);
                return false;
            }
            if (buffer.ToUpper().Equals("86FF")) {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response (86ff)");
                return false;
            }
            int StartDatalog = Convert.ToInt32(buffer.Substring(2, 2), 16);
            int EndDatalog = Convert.ToInt32(buffer.Substring(4, 2), 16);
            string strDate = buffer.Substring(6, 12);
            DateTime dt = DateTime.Now;
            short theDay = 0;
            if (strDate.ToUpper().Equals("FFFFFFFFFFFF") || !Lan.decodeDate(strDate, ref dt, ref theDay)) {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                return false;
            }
            draft.SetAttribute("Date", dt.ToString("dd/MM/yyyy HH:mm"));
            draft.SetAttribute("DayOfWeek", dt.DayOfWeek.ToString());
            draft.SetAttribute("DayNumber", theDay.ToString());
            int curThermIdx = 26;
            int curRecordNumber = 0;
            for (; StartDatalog < (EndDatalog + 1); StartDatalog++) {

                if (1 == StartDatalog) {
                    // first packet !!!
                    int count = Convert.ToInt32(buffer.Substring(18, 4), 16) - Convert.ToInt32(buffer.Substring(22, 4), 16) + 1;
                    // Packet 1 is checked as a whole. For example, 32 records need 26 + 32 × 8 =
                    // 282 characters.
                    if (count * 8 + 26 > buffer.Length) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + " response");
                        return false;
                    }
                    for (int i = 0; i < count; i++) {
                        string strTemp = Lan.decodeDouble(buffer.Substring(curThermIdx, 8)).ToString();
                        XmlElement elemTemp = draft.OwnerDocument.CreateElement("Temp");
                        elemTemp = (XmlElement)draft.AppendChild(elemTemp);
                        elemTemp.SetAttribute("Index", curRecordNumber.ToString());
                        elemTemp.InnerXml = strTemp;
                        curThermIdx += 8;
                        curRecordNumber++;
                    }
                    draft.SetAttribute("First", Convert.ToInt32(buffer.Substring(18, 4), 16).ToString());
                }
                else {
                    // next packets
                    int curPacketIdx = curThermIdx;
                    if (curPacketIdx + 14 > buffer.Length) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + " response");
                        return false;
                    }
                    curThermIdx += 14;
                    int NbRecordInPacket = Convert.ToInt32(buffer.Substring(curPacketIdx + 6, 4), 16) - Convert.ToInt32(buffer.Substring(curPacketIdx + 10, 4), 16) + 1;
                    // The same whole-packet size check is applied to each later packet, with 8
                    // characters per record.
                    if (curThermIdx + NbRecordInPacket * 8 > buffer.Length) {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidBufferSize + " response");
                        return false;
                    }
                    for (int i = 0; i < NbRecordInPacket; i++) {
                        string strTemp = Lan.decodeDouble(buffer.Substring(curThermIdx, 8)).ToString();
                        XmlElement elemTemp = (XmlElement)draft.AppendChild(draft.OwnerDocument.CreateElement("Temp"));
                        elemTemp.SetAttribute("Index", curRecordNumber.ToString());
                        elemTemp.InnerXml = strTemp;
                        curThermIdx += 8;
                        curRecordNumber++;
                    }
                    draft.SetAttribute("Last", Convert.ToInt32(buffer.Substring(curPacketIdx + 10, 4), 16).ToString());
                }
            }
            return true;
        }

        #endregion

        #region ResetBatteryLifeDate
        /// <summary>
        /// Sends one fixed command to reset the battery-life date. Any reply counts as success.
        /// </summary>
        public bool ResetBatteryLifeDate(string address, string repeater, ref XmlElement draft) {
            if (!CheckParameters(ref address, ref draft, "ResetBatteryLifeDate")) return false;
            string radioCmd = "11019006FFFFFFFFFFFF";
            string draftError = null;
            string buffer = Lan.RadioExchange(address, radioCmd, repeater, m_timeoutFrame, ref draftError);
            if (buffer == null) {
                draft.SetAttribute("Error", draftError);
                return false;
            }
            return true;
        }
        /// <summary>
        /// With no draft input, CheckParameters always builds a fresh element, so draftElem is set
        /// whenever the call fails and its Error can be read.
        /// </summary>
        public bool ResetBatteryLifeDate(string address, string repeater, ref string error) {
            XmlElement draftElem = null;
            if (ResetBatteryLifeDate(address, repeater, ref draftElem)) {
                error = null;
                return true;
                }
            error = draftElem.GetAttribute("Error");
            return false;
            }
        #endregion
        #region GetDraftFromString

        /// <summary>
        /// Turns caller XML text into an element inside the shared draftdocument. It returns false
        /// only when parsing fails, and in that case it still supplies an empty element carrying
        /// the Error attribute.
        /// </summary>
        private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem) {
            if (draft == null || draft.Length == 0) {
                // Replacing InnerXml discards the whole document, including the declaration and
                // any earlier root, and leaves <id/> as the new document element.
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (XmlElement)draftdocument.FirstChild;
                return true;
                }

            try {
                // The caller's XML becomes the content of whichever element is the document
                // element right now. That may be a draft left by an earlier call. Only the first
                // top-level node is used, and a leading text node fails the cast and lands in the
                // catch.
                draftdocument.DocumentElement.InnerXml = draft;
                draftElem = (XmlElement)draftdocument.DocumentElement.FirstChild;
                return true;
                }

            catch {
                // Any exception from parsing or the cast is replaced by a fresh <id/> element
                // carrying the parse error, so callers always get an element back to read Error
                // from.
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (XmlElement)draftdocument.FirstChild;
                draftElem.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "draft element parse error");
                return false;
                }
            }
        #endregion
        #endregion
        }
    }
