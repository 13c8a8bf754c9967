/*
 * Drives a radio module protocol over a serial-port link that a WavePort object carries. The
 * public methods check their hex or decimal text arguments, build frames as hexadecimal text, and
 * pass them to SendFrame. SendFrame spaces calls apart, retries, and calls RadioExchangeEcho on
 * the shared Lan port. A Connect overload must set Lan before any protocol method runs, because
 * SendFrame uses it directly. EEPROM reads and writes are the base for the firmware,
 * error-counter, parameter and network-table methods. The VB6 variants only split and join comma-
 * or semicolon-separated strings around the array-based methods.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Threading;

namespace Renvetra {
	/// <summary>
	/// Summary description for WaveCell.
    /// </summary>
    [GuidAttribute("50116206-BE24-4737-A991-E1C55D57FCE0")]
    public class WaveCell : IWaveCell {
        #region Attributes
        /// <summary>
        /// Number of retries after the first attempt: SendFrame makes m_nbRetry + 1 attempts, so
        /// the default of 1 gives two. SetNbRetry only accepts 1 to 4.
        /// </summary>
        protected int m_nbRetry = 1;
        /// <summary>
        /// Minimum gap, in milliseconds, that SendFrame waits between the end of one radio exchange
        /// and the start of the next. Zero means no pacing.
        /// </summary>
        protected int m_millisecondsBetweenTwoCall = 0;
        /// <summary>
        /// Environment.TickCount value at the end of the last exchange. SendFrame compares it with
        /// the current tick count to work out how long to sleep.
        /// </summary>
        protected int m_lastComunicationTime = Environment.TickCount;
        /// <summary>
        /// When false, Log does nothing, so nothing is written to log.txt.
        /// </summary>
        protected bool m_bLog = true;
        /// <summary>
        /// In-memory log tree, created on the first Log call and then rewritten to disk in full on
        /// every call.
        /// </summary>
        XmlDocument m_log = null;

        /// <summary>
        /// Port used by every radio exchange. It is null until one of the Connect overloads assigns
        /// it, and Close only acts when it is set.
        /// </summary>
        protected WavePort Lan = null;

        /// <summary>
        /// Scratch document that GetDraftFromString overwrites. The constructor starts it with an
        /// XML declaration and a WaveCell root.
        /// </summary>
        XmlDocument draftdocument = null;

        //Network flags
        private short m_baudrate = 9600; // serial port baud rate default value

        //serial port DCB structure fiels default values
        private short m_databits = 8;
        private short m_parity = 0;
        private short m_stopbit = 1;
        /// <summary>
        /// Passed unchanged, with the other four serial settings, to WavePort.Init in
        /// Connect(string, string). Init on this class overwrites all five.
        /// </summary>
        private int m_dcbMask = 34052;

        /// <summary>
        /// Two-character prefix placed in front of a phone number by AppendFormattedPhoneNumber
        /// when the caller's number has no "cc," prefix. The constructor sets it.
        /// </summary>
        public string countryCode = null;
        #endregion
        #region XML log
        /// <summary>
        /// Appends one element, named by elm, whose text is msg and whose time attribute is the
        /// local clock as HH:mm:ss. It then saves the whole document to log.txt in the current
        /// directory, so the file grows with every call.
        /// </summary>
        private void Log(string elm, string msg) {
            if(m_bLog) {
                XmlElement root = null;
                DateTime now = System.DateTime.Now;

                // The first call creates the document with a "log" root. Later calls reuse that
                // root.
                if(m_log == null) {
                    m_log = new XmlDocument();
                    root = m_log.CreateElement("log");
                    root = (XmlElement)m_log.AppendChild(root);
                }
                else {
                    root = m_log.DocumentElement;
                }

                XmlElement elmlog = m_log.CreateElement(elm);
                elmlog = (XmlElement)root.AppendChild(elmlog);
                elmlog.SetAttribute("time", now.ToString("HH:mm:ss"));
                elmlog.InnerText = msg;
                // Saving after every entry keeps the file current, at the cost of rewriting the
                // whole log each time.
                m_log.Save("log.txt");
            }
        }
        #endregion
        #region Xml configuration 
        #endregion
        #region Constructor/Destructor
        /// <summary>
        /// Prepares the scratch XML document and resets retry, logging, pacing and country-code
        /// defaults. The last-communication time starts at construction, so a call interval set
        /// later is measured from here.
        /// </summary>
        public WaveCell() {
            //Init returned XML docviment with standard header
            draftdocument = new XmlDocument();
            XmlProcessingInstruction pii = draftdocument.CreateProcessingInstruction("xml", "version='1.0'");
            draftdocument.AppendChild(pii);
            XmlElement elmRoot = draftdocument.CreateElement("WaveCell");
            draftdocument.AppendChild(elmRoot);

            m_nbRetry = 1;
            m_bLog = true;
            m_millisecondsBetweenTwoCall = 0;
            m_lastComunicationTime = System.Environment.TickCount;
            // Default country prefix that AppendFormattedPhoneNumber uses for numbers given
            // without a "cc," part.
            countryCode = "33";
        }
        #endregion
        #region IWaveCell Members
        #region Init / Connect / Close methods
        /// <summary>
        /// Only stores the serial settings and always returns true. They take effect on the next
        /// Connect(string, string), which passes them to WavePort.Init.
        /// </summary>
        public bool Init(short baudrate, short dataBits, short parity, short stopbit, int dcbMask) {
            m_baudrate = baudrate;
            m_databits = dataBits;
            m_parity = parity;
            m_stopbit = stopbit;
            m_dcbMask = dcbMask;
            return true;
        }
        /// <summary>
        /// Uses an existing port and asks it to load a configuration file. A null port returns
        /// false. A port that is not a WavePort throws InvalidCastException at the cast. The result
        /// is whatever SwitchConfiguration returns.
        /// </summary>
        public bool Connect(IWavePort thisLan, string configXml) {
            if(thisLan == null) {
                return false;
            }

            // RQ : indentify input parameter IWavePort thisLan because protected methods of WavePort can be used instead of the public ones
            Lan = (WavePort)thisLan;

            //get the port config xml
            string fileName = "wavecell.xml";
            // A null or empty configXml keeps the default file name wavecell.xml.
            if(configXml != null && 0 < configXml.Length) {
                fileName = configXml;
            }

            //update current configuration if necessary
            return (Lan.SwitchConfiguration(fileName));
        }
        /// <summary>
        /// Attaches an existing port without touching its configuration. It fails only on null, and
        /// a non-WavePort implementation throws at the cast.
        /// </summary>
        public bool Connect(IWavePort thisLan) {
            if(thisLan == null) {
                return false;
            }
           
            // RQ : indentify input parameter IWavePort thisLan because protected methods of WavePort can be used instead of the public ones
            Lan = (WavePort)thisLan;

            return true;
        }
        /// <summary>
        /// Parses draft into the scratch document and returns, through draftElem, the first element
        /// it produced. If draft is null or empty, or does not parse, draftElem is a new empty
        /// element named id. A parse failure also sets an Error attribute and returns false.
        /// </summary>
        private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem) {
            // return an empty element named "id" if "draft" is not an xml string
            if(draft == null || draft.Length == 0) {
                // Replacing the whole InnerXml removes the declaration and the WaveCell root,
                // leaving a document whose only node is the id element.
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (System.Xml.XmlElement)draftdocument.FirstChild;
                return true;
            }

            // return a filled element named "id" when deserializing "draft" xml string
            try {
                // Setting InnerXml on the root throws on malformed text, which sends control to
                // the catch block. On success, only the first child node is returned, even if
                // draft holds several.
                draftdocument.DocumentElement.InnerXml = draft;
                draftElem = (XmlElement)draftdocument.DocumentElement.FirstChild;
                return true;
            }
            catch {
                // Same reset as the empty case, so after a parse error the document holds only the
                // id element.
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (System.Xml.XmlElement)draftdocument.FirstChild;
                draftElem.SetAttribute("Error", "draft element parse error");
                return false;
            }
        }
        /// <summary>
        /// Builds a configuration file path from curDirectory, creates a new WavePort for comName,
        /// and initializes it with the stored serial settings. It returns the port on success and
        /// null if the file is missing or Init fails. Lan is replaced even when Init fails.
        /// </summary>
        public IWavePort Connect(string curDirectory, string comName) {
            string configFile = null;

            if(curDirectory == null || curDirectory.Length == 0) {
                configFile = "wavecell.xml";
            }
            else if(curDirectory.ToLower().IndexOf("xml") > 0) {
                configFile = curDirectory;
            }
            else if(curDirectory[curDirectory.Length - 1].Equals('\\') || curDirectory[curDirectory.Length - 1].Equals('/')) {
                // A trailing separator is kept as is. For example, "cfg/" becomes
                // "cfg/wavecell.xml", while "cfg" becomes "cfg\wavecell.xml" in the branch below.
                configFile = curDirectory + "wavecell.xml";
            }
            else {
                configFile = curDirectory + "\\wavecell.xml";
            }

            // Checked before creating the port, so a missing file leaves Lan unchanged and returns
            // null.
            if(false == File.Exists(configFile)) {
                return null;
            }

            //update current configuration if necessary
            Lan = new WavePort(configFile, comName);
            // Uses whatever the last Init call on this class stored, or the field defaults.
            if(Lan.Init(m_baudrate, m_databits, m_parity, m_stopbit, m_dcbMask)) {
                return Lan;
            }
            return null;
        }
        /// <summary>
        /// Closes the current port if there is one. Lan is not cleared, so a later protocol call
        /// still uses the closed port.
        /// </summary>
        public void Close() {
            if(Lan != null) {
                Lan.Close();
            }
        }
        #endregion
        #region  WaveCell protocol methods

        #region add/remove module
        /// <summary>
        /// Builds a module-add frame for one or two modules and sends it to address with a 6000 ms
        /// base timeout. Each module is added only if both its address and id are non-empty.
        /// Addresses must be 12 hex characters, ids 4, and paths multiples of 12. The first failed
        /// check returns false and puts a message in error.
        /// </summary>
        public bool AddModule(string address, string module1Address, string module1Id, string module1Path, string module2Address, string module2Id, string module2Path, ref string error) {
            error = null;
            byte numberOfModules = 1; // per default only 1 module will be added (with bad optional parameters  module 2 will also be invalid)

            // If module 1's address or id is empty, none of the checks here run, and the frame
            // below still uses whatever module1Id, module1Address and module1Path were passed in.
            if(module1Address != null && "" != module1Address && module1Id != null && "" != module1Id) {

                // check params validity
                if(!CheckHexString(address, 12, 1, ref error) || !CheckHexString(module1Address, 12, 2, ref error) || !CheckHexString(module1Id, 4, 3, ref error)) {
                    return false;
                }

                if(module1Path != null && "" != module1Path) {
                    if(!CheckPath(module1Path, 12, 4, ref error)) {
                        return false;
                    }
                }
                else {
                    // A missing path becomes empty, so GetControlByte receives 0 and writes "00".
                    module1Path = "";
                }
            }

            // The second module is included only when both of its values are present. Otherwise it
            // is silently ignored and the count stays 1.
            if(module2Address != null && "" != module2Address && module2Id != null && "" != module2Id) {
                numberOfModules = 2;

                // check params validity
                if(!CheckHexString(address, 12, 1, ref error) || !CheckHexString(module2Address, 12, 5, ref error) || !CheckHexString(module2Id, 4, 6, ref error)) {
                    return false;
                }

                if(module2Path != null && "" != module2Path) {
                    if(!CheckPath(module2Path, 12, 7, ref error)) {
                        return false;
                    }
                }
                else {
                    module2Path = "";
                }
            }

            // Convert.ToString with base 16 gives lowercase, unpadded hex, so counts below 16 need
            // a leading zero to fill the two-character byte.
            string nbModuleString = Convert.ToString(numberOfModules, 16);
            if(nbModuleString.Length < 2) {
                nbModuleString = "0" + nbModuleString;
            }


            // process String frame building
            string modules = "01" + nbModuleString + module1Id + GetControlByte(Convert.ToByte((module1Path.Length) / 12)) + module1Address + module1Path;
            if(2 == numberOfModules) {
                modules = modules + module2Id + GetControlByte(Convert.ToByte((module2Path.Length) / 12)) + module2Address + module2Path;
            }

            // Data length in bytes is 5 plus half the module text length. Example: one module, no
            // path, gives "01"+"01"+4+"00"+12 = 22 characters, or 11 bytes. 5 + 11 = 16 becomes
            // "10". A 12-character path adds 12 characters and changes the control byte to "40",
            // giving 17 bytes, and 22 becomes "16".
            string frameDataLength = Convert.ToString(5 + (modules.Length / 2), 16);

            if(frameDataLength.Length < 2) {
                frameDataLength = "0" + frameDataLength;
            }

            // Frame layout: a fixed "60" prefix, the length byte, a fixed "110901" field, then the
            // module list.
            string frame = "60" + frameDataLength + "110901" + modules;

            // Sent with radio ack, echo expected, no result expected and the growing timeout. The
            // first attempt waits 6000 ms and the retry waits 12000 ms, which SendFrame caps at
            // 7500 after an extra sleep.
            return (this.SendFrame(address, frame, 6000, true, true, false, true, ref error));
        }
        /// <summary>
        /// Builds a module-remove frame for one or two module addresses and sends it with a 4500 ms
        /// base timeout. The gateway and first module address are required as 12 hex characters. A
        /// second address is used only if it passes the same check.
        /// </summary>
        public bool RemoveModule(string address, string module1Address, string module2Address, ref string error) {
            error = null;
            byte numberOfModules = 1; // per default only 1 module will be removed (with bad param  module 2 will also be ignored)

            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }
            if(!CheckHexString(module1Address, 12, 2, ref error)) {
                return false;
            }

            // If module2Address is present but fails its check, the module is skipped and the
            // method goes on. error still holds the message from that failed check, even though
            // the call can return true.
            if(module2Address != null && module2Address != "" && CheckHexString(module2Address, 12, 3, ref error)) {
                numberOfModules = 2;
            }

            string nbNodesString = Convert.ToString(numberOfModules, 16);
            if(nbNodesString.Length < 2) {
                nbNodesString = "0" + nbNodesString;
            }

            string nodesAddresses = "02" + nbNodesString + module1Address;
            if(2 == numberOfModules) {
                nodesAddresses = nodesAddresses + module2Address;
            }


            // Example: one module gives "02"+"01"+12 characters = 16 characters, or 8 bytes. 5 + 8
            // = 13 becomes "d" and then "0d". With two modules, 5 + 14 = 19 becomes "13".
            string frameDataLength = Convert.ToString(5 + (nodesAddresses.Length / 2), 16);

            if(frameDataLength.Length < 2) {
                frameDataLength = "0" + frameDataLength;
            }

            string frame = "60" + frameDataLength + "110901" + nodesAddresses;

            // Same flags as AddModule: ack, echo, no result, growing timeout.
            return (this.SendFrame(address, frame, 4500, true, true, false, true, ref error));
        }
        #endregion
        #region Read/WriteEEPROM
        /// <summary>
        /// Reads Length bytes from EEPROM number EEPROMNumber starting at startAddress (4 hex
        /// characters, unchecked here). It returns the data as hex text in data. Callers validate
        /// the arguments; this method only builds the frame and cuts the answer.
        /// </summary>
        private bool basicReadEEPROM(string address, byte EEPROMNumber, string startAddress, ref string data, byte Length, ref string error) {
            string byteEEPROMNumber = Convert.ToString(EEPROMNumber, 16);
            if(byteEEPROMNumber.Length < 2) {
                byteEEPROMNumber = "0" + byteEEPROMNumber;
            }
            string byteLength = Convert.ToString(Length, 16);
            if(byteLength.Length < 2) {
                byteLength = "0" + byteLength;
            }


            // Fixed "6100FF80" prefix, then EEPROM number, start address and byte count, each as
            // hex text.
            string frame = "6100FF80" + byteEEPROMNumber + startAddress + byteLength;

            string result = null;
            if(this.SendFrame(address, frame, 5500, true, false, true, ref result, false, ref error)) {
                // The first 16 characters of the response are skipped. The data is Length bytes,
                // which is Length × 2 characters. A shorter response makes Substring throw.
                data = result.Substring(16, Length * 2);
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// Public EEPROM write. It checks a 12-character address, an EEPROM number from 1 to 4, a
        /// 4-character start address, a count from 1 to 255, and that data holds at least
        /// bytesCount bytes of hex text. The whole of data is then sent, not just bytesCount bytes.
        /// </summary>
        public bool WriteE2PROM(string address, int E2PROMNumber, string startAddress, int bytesCount, ref string data, ref string error) {
            error = null;
            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            if(E2PROMNumber < 1 || E2PROMNumber > 4) {
                error = "EEPROM number is invalid";
                return false;
            }

            if(!CheckHexString(startAddress, 4, 3, ref error)) {
                return false;
            }

            if(bytesCount < 1 || bytesCount > (255)) {
                error = "number of bytes to write is invalid";
                return false;
            }

            // Each byte takes two hex characters. For example, bytesCount 10 needs data.Length of
            // at least 20.
            if((bytesCount * 2) > data.Length) {
                error = "data buffer size is too small";
                return false;
            }

            // Passing data's own length makes this a hex-digit test only. A null data would
            // already have thrown in the length test above.
            if(!CheckHexString(data, (short)data.Length, 5, ref error)) {
                return false;
            }

            return basicWriteEEPROM(address, (byte)E2PROMNumber, startAddress, data, (byte)bytesCount, ref error);
        }

        #endregion
        /// <summary>
        /// Decides the module type from an RF id. For a 15-character id, the first 5 characters are
        /// read as decimal. For a 12-character id, the first 4 are read as hex. The result is true
        /// when the low byte equals 0x1E. Any other length leaves the type 0, giving false.
        /// Example: "0A1E" + 8 more hex characters gives 0x0A1E, whose low byte is 0x1E, so true.
        /// </summary>
        public static bool IsWaveLog(string RFID) {
            UInt16 module_type = 0;
            if(15 == RFID.Length) {
                module_type = Convert.ToUInt16(RFID.Substring(0, 5), 10);
            }
            else if(12 == RFID.Length) {
                module_type = Convert.ToUInt16(RFID.Substring(0, 4), 16);
            }

            // Only the low 8 bits are compared. For a decimal id, 30, 286 and 542 all match.
            if(0x1E == (module_type & 0xFF)) {
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// Sends one alarm-relay command for modules[startIndex..stopIndex) through an optional
        /// shared router path. It writes each returned two-character status into alarmModeStatus at
        /// the same index. SetAlarmRelayRoute splits the list so that each batch fits one frame.
        /// </summary>
        private bool basicSetAlarmRelayRoute(string address, ref string[] modules, int startIndex, int stopIndex, ref string CommonPath, ref string[] alarmModeValues, ref string[] alarmModeStatus, ref string error) {
            error = null;
            byte numberOfModule = (byte)(stopIndex - startIndex);
            byte numberOfRouter = 0;
            if(CommonPath != null && CommonPath.Length > 0) {
                numberOfRouter = (byte)(CommonPath.Length / 12);
            }

            string NumberOfModuleToCommandString = Convert.ToString(numberOfModule, 16);
            if(NumberOfModuleToCommandString.Length < 2) {
                NumberOfModuleToCommandString = "0" + NumberOfModuleToCommandString;
            }

            string RouterCountString = Convert.ToString(numberOfRouter, 16);
            if(RouterCountString.Length < 2) {
                RouterCountString = "0" + RouterCountString;
            }

            // Inner frame: "01", router count, module count, then a fixed "23" byte.
            string frame = "01" + RouterCountString + NumberOfModuleToCommandString + "23";

            // check if 433mhz module is a WAVECARD
            if(!IsWaveLog(address)) {
                // An extra "FF" byte is added when the addressed module is not recognised by
                // IsWaveLog. The length below counts it.
                frame += "FF";
            }

            //set common PATH
            if(numberOfRouter > 0) {
                frame += CommonPath;
            }

            // append modules addresses
            for(int i = startIndex; i < stopIndex; i++) {
                frame = frame + modules[i];
            }

            // Length is 12 plus the inner frame's byte count. Example: 2 modules, no path, not a
            // WaveLog gives 4 + 2 + 24 = 30 bytes, so 12 + 15 = 27, which is "1b".
            string lenString = Convert.ToString((12 + frame.Length / 2), 16);
            if(lenString.Length < 2) {
                lenString = "0" + lenString;
            }

            string command = "61" + lenString + "FF8501" + frame;

            string result = null;
            // Example: 16 modules with no routers gives 16 × 4 × 1 × 5500 = 352000 ms. Each router
            // multiplies the timeout by one more step.
            int timeout = numberOfModule * 4 * (numberOfRouter + 1) * 5500;
            if(!SendFrame(address, command, timeout, true, true, true, ref result, false, ref error)) {
                return false;
            }

            // process modules states
            for(short i = 0; i < numberOfModule; i++) {
                // Status bytes start at character 12 of the answer, one byte per module, in the
                // order the modules were sent.
                alarmModeStatus[startIndex + i] = result.Substring(12 + i * 2, 2);
            }
            return true;
        }
        /// <summary>
        /// Checks the arguments, then sends modules in batches small enough for one frame. It fills
        /// ModuleAlarmModeStatus with one status per module. A null ModuleAddresses passes
        /// CheckArray but then throws at .Length. ModuleAlarmModeStatus stays null on any check
        /// failure.
        /// </summary>
        public bool SetAlarmRelayRoute(string address, string[] ModuleAddresses, string CommonPath, string[] ModuleAlarmModeValues, out string[] ModuleAlarmModeStatus, ref string error) {
            error = null;
            ModuleAlarmModeStatus = null;

            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            if(!CheckArray(ref ModuleAddresses, 1, -1, 2, ref error)) {
                return false;
            }

            // check if each array element is a valid Module address
            for(short i = 0; i < ModuleAddresses.Length; i++) {
                if(!CheckPath(ModuleAddresses[i], 12, (byte)2, ref error)) {
                    return false;
                }
            }
            if(CommonPath != null && CommonPath.Length > 0 && !CheckPath(CommonPath, 12, 3, ref error)) {
                return false;
            }

            // check if each array element is a valid hexadecimal module alarm mode value
            for(short i = 0; i < ModuleAlarmModeValues.Length; i++) {
                if(!CheckHexString(ModuleAlarmModeValues[i], 2, 4, ref error)) {
                    return false;
                }
            }

            byte numberOfNodesToProcess = (byte)ModuleAddresses.Length;
            byte commonPathLength = 0;
            if(CommonPath != null && CommonPath.Length > 0) {
                commonPathLength = (byte)(CommonPath.Length / 12);
            }

            // Batch size is chosen so that 16 + 6 × (modules + routers) stays below 124, with at
            // most 16 modules. Example: 20 modules and no path gives 136, then 124 at 18, 118 at
            // 17 (over 16), and 112 at 16, so batches of 16.
            short commandLength = (short)(16 + 6 * (numberOfNodesToProcess + commonPathLength));
            while(commandLength >= 124 || numberOfNodesToProcess > 16) {
                numberOfNodesToProcess--;
                commandLength = (short)(16 + 6 * (numberOfNodesToProcess + commonPathLength));
            }

            // Ceiling division. 20 modules in batches of 16 gives (20 + 15) / 16 = 2 loops: one
            // full batch in the for loop and the remainder after it.
            short nbLoops = (short)((ModuleAddresses.Length + numberOfNodesToProcess - 1) / numberOfNodesToProcess);
            ModuleAlarmModeStatus = new string[ModuleAddresses.Length];
            int start = 0, stop = 0;

            for(short j = 1; j < nbLoops; j++) {
                start = stop;
                stop = start + numberOfNodesToProcess;
                if(!basicSetAlarmRelayRoute(address, ref ModuleAddresses, start, stop, ref CommonPath, ref ModuleAlarmModeValues, ref ModuleAlarmModeStatus, ref error)) {
                    return false;
                }
            }
            start = stop;
            stop = ModuleAddresses.Length;
            // The last batch, or the only one, covers stop..end, so it always runs even when
            // nbLoops is 1.
            return basicSetAlarmRelayRoute(address, ref ModuleAddresses, start, stop, ref CommonPath, ref ModuleAlarmModeValues, ref ModuleAlarmModeStatus, ref error);
        }
        /// <summary>
        /// String form for callers that cannot pass arrays. Addresses and mode values come
        /// comma-separated, and statuses are returned comma-separated in module order. A null
        /// ModuleAddresses or ModuleAlarmModeValues throws at Split.
        /// </summary>
        public bool SetAlarmRelayRouteVB6(string address, string ModuleAddresses, string CommonPath, string ModuleAlarmModeValues, out string ModuleAlarmModeStatus, ref string error) {

            ModuleAlarmModeStatus = null;

            string[] addresses = null;
            string[] modeValues = null;
            string[] status = null;

            string[] TmpRes;

            TmpRes = ModuleAddresses.Split(new char[] { ',' });
            addresses = TmpRes;

            TmpRes = ModuleAlarmModeValues.Split(new char[] { ',' });
            modeValues = TmpRes;

            // An empty ModuleAddresses string splits to one empty element, which then fails
            // CheckPath as parameter 2.
            if(!SetAlarmRelayRoute(address, addresses, CommonPath, modeValues, out status, ref error)) {
                return false;
            }

            // concatenate results into a string
            for(int i = 0; i < status.Length; i++) {
                if(i == 0) {
                    ModuleAlarmModeStatus = status[0];
                }
                else {
                    ModuleAlarmModeStatus = ModuleAlarmModeStatus + "," + status[i];
                }
            }
            return true;
        }
        /// <summary>
        /// Writes Length bytes of hex data to an EEPROM. It is sent with ack and a result expected,
        /// but the result is discarded, and the timeout is a fixed 5500 ms per attempt. Callers
        /// validate the arguments.
        /// </summary>
        private bool basicWriteEEPROM(string address, byte EEPROMNumber, string startAddress, string data, byte Length, ref string error) {

            string byteEEPROMNumber = Convert.ToString(EEPROMNumber, 16);
            if(byteEEPROMNumber.Length < 2) {
                byteEEPROMNumber = "0" + byteEEPROMNumber;
            }

            string byteLength = Convert.ToString(Length, 16);
            if(byteLength.Length < 2) {
                byteLength = "0" + byteLength;
            }

            // Fixed "6100FF81" prefix, then EEPROM number, start address, byte count and the data
            // itself.
            string frame = "6100FF81" + byteEEPROMNumber + startAddress + byteLength + data;

            return (this.SendFrame(address, frame, 5500, true, false, true, false, ref error));

        }
        /// <summary>
        /// Checks the address, then writes a fixed 20-byte pattern to EEPROM 3 starting at 0001.
        /// </summary>
        public bool EraseNetworkTable(string address, ref string error) {
            error = null;
            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            return basicWriteEEPROM(address, 3, "0001", "0000000000000000000000000000000000000015", 20, ref error);
        }
        /// <summary>
        /// Reads 5 bytes at 01F0 of EEPROM 1 and reports the last two bytes as a decimal number.
        /// For example, data ending in "0807" gives 0x0807 = 2055, returned as "2055".
        /// </summary>
        public bool GetFirmware(string address, ref string firmwareVersion, ref string error) {
            error = null;
            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            string result = null;
            if(!basicReadEEPROM(address, 1, "01F0", ref result, 5, ref error)) {
                return false;
            }

            // The last 4 characters are the last two bytes of the 10-character read.
            string lastFourChars = result.Substring(result.Length - 4, 4);
            int firmVersion = Convert.ToInt32(lastFourChars, 16);
            firmwareVersion = firmVersion.ToString();

            return true;
        }
        /// <summary>
        /// Public EEPROM read with the same range checks as WriteE2PROM: an EEPROM number from 1 to
        /// 4, a 4-character start address, and 1 to 255 bytes. data receives the hex text from
        /// basicReadEEPROM.
        /// </summary>
        public bool ReadE2PROM(string address, int E2PROMNumber, string startAddress, int byteCount, ref string data, ref string error) {
            error = null;
            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            if(E2PROMNumber < 1 || E2PROMNumber > 4) {
                error = "invalid E2PROM number";
                return false;
            }

            if(!CheckHexString(startAddress, 4, 3, ref error)) {
                return false;
            }


            if(byteCount < 1 || byteCount > 255) {
                error = "invalid byteCount";
                return false;
            }

            return basicReadEEPROM(address, (byte)E2PROMNumber, startAddress, ref data, (byte)byteCount, ref error);
        }
        /// <summary>
        /// Reads 37 bytes from 0100 of EEPROM 1 and turns them into 29 decimal counters. One-byte
        /// counters are padded to at least 2 digits and two-byte counters to at least 4. The byte
        /// layout is 16×1, 2×2, 4×1, 4×2, 1×1, 2×2, which makes 37 bytes, or 74 hex characters.
        /// </summary>
        public bool ReadErrorTable(string address, out string[] counters, ref string error) {
            error = null;
            counters = null;

            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            string result = null;
            if(!basicReadEEPROM(address, 1, "0100", ref result, 37, ref error)) {
                return false;
            }

            counters = new string[29];
            string hexaValue = null;
            string decimalValue = null;
            short aShortValue = 0;
            int aLongValue = 0;

            // counters format are tC1,tC2,...,tC9,tC10,reserved,tC12,tC13,tC14,tC15,noEnergyCounter,rC1,rC2,...,rC9,tC20,reserved,rC21,rC22,rC23,rC24,eC21,eC22,rC26,mau

            for(int i = 0; i < 16; i++) {
                // Counters 0 to 15 are single bytes at characters 0 to 31. Example: "0A" becomes
                // 10 and stays "10", while "05" becomes 5 and then "05".
                if((result.Length) < i * 2 + 2) {
                    error = "Invalid counter length";
                    return false;
                }
                // Convert.ToInt16 with base 16 accepts a byte of up to "FF" and gives 255, which
                // is still positive.
                hexaValue = result.Substring(i * 2, 2);
                aShortValue = Convert.ToInt16(hexaValue, 16);
                decimalValue = Convert.ToString(aShortValue, 10);
                if(decimalValue.Length < 2) {
                    decimalValue = "0" + decimalValue;
                }
                counters.SetValue(decimalValue, i);
            }

            for(int i = 16; i < 18; i++) {
                if((result.Length) < (32 + (i - 16) * 4 + 4)) {
                    error = "Invalid counter length";
                    return false;
                }

                // Counters 16 and 17 are two-byte values at characters 32 to 39. Example: "0010"
                // becomes 16, then "0016".
                hexaValue = result.Substring(32 + (i - 16) * 4, 4);
                aLongValue = Convert.ToInt32(hexaValue, 16);
                decimalValue = Convert.ToString(aLongValue, 10);
                while(decimalValue.Length < 4) {
                    decimalValue = "0" + decimalValue;
                }
                counters.SetValue(decimalValue, i);
            }

            for(int i = 18; i < 22; i++) {
                if((result.Length) < (40 + (i - 18) * 2 + 2)) {
                    error = "Invalid counter length";
                    return false;
                }
                hexaValue = result.Substring(40 + (i - 18) * 2, 2);
                aShortValue = Convert.ToInt16(hexaValue, 16);
                decimalValue = Convert.ToString(aShortValue, 10);
                if(decimalValue.Length < 2) {
                    decimalValue = "0" + decimalValue;
                }
                counters.SetValue(decimalValue, i);
            }

            for(int i = 22; i < 26; i++) {
                if((result.Length) < (48 + (i - 22) * 4 + 4)) {
                    error = "Invalid counter length";
                    return false;
                }
                hexaValue = result.Substring(48 + (i - 22) * 4, 4);
                aLongValue = Convert.ToInt32(hexaValue, 16);
                decimalValue = Convert.ToString(aLongValue, 10);
                while(decimalValue.Length < 4) {
                    decimalValue = "0" + decimalValue;
                }
                counters.SetValue(decimalValue, i);
            }

            //counter n°27 : tC26 (reserved)
            int j = 26;
            // Counter 26 is one byte at characters 64 to 65. It is read without the length test
            // used by the other groups.
            hexaValue = result.Substring(64 + (j - 26) * 2, 2);
            aShortValue = Convert.ToInt16(hexaValue, 16);
            decimalValue = Convert.ToString(aShortValue, 10);
            if(decimalValue.Length < 2) {
                decimalValue = "0" + decimalValue;
            }
            counters.SetValue(decimalValue, j);

            // counters n°27 et 28 : eC21, eC22 (reserved)
            for(int i = 27; i < 29; i++) {
                if((result.Length) < (66 + (i - 27) * 4 + 4)) {
                    error = "Invalid counter length";
                    return false;
                }
                // Counters 27 and 28 are two-byte values at characters 66 to 73, which ends the
                // 74-character read.
                hexaValue = result.Substring(66 + (i - 27) * 4, 4);
                aLongValue = Convert.ToInt32(hexaValue, 16);
                decimalValue = Convert.ToString(aLongValue, 10);
                while(decimalValue.Length < 4) {
                    decimalValue = "0" + decimalValue;
                }
                counters.SetValue(decimalValue, i);
            }
            error = null;
            return true;
        }
        /// <summary>
        /// Joins ReadErrorTable's 29 counters into one comma-separated string. counters stays null
        /// on failure.
        /// </summary>
        public bool ReadErrorTableVB6(string address, out string counters, ref string error) {
            string[] counterArray = null;
            counters = null;
            if(ReadErrorTable(address, out counterArray, ref error)) {
                for(int i = 0; i < counterArray.Length; i++) {
                    if(i == 0) {
                        counters = counterArray[0];
                    }
                    else {
                        counters = counters + "," + counterArray[i];
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads 113 bytes from 000B of EEPROM 1. It decodes the SIM number (characters 0–19), the
        /// PIN (20–27), 8 caller numbers of 20 characters each (28–187), an 18-character uplink/SMS
        /// field (188–205), and an alert number from the last 20 characters. It returns false if
        /// the answer is too short for any of these, though fields already decoded stay set.
        /// </summary>
        public bool ReadParameters(string address, out string SIMCardTelNumber, out string PINCode, out string[] authorizedCallers, out string uplinkAndSms, out string alertTelNumber, ref string error) {
            error = null;
            SIMCardTelNumber = null;
            PINCode = null;
            authorizedCallers = null;
            uplinkAndSms = null;
            alertTelNumber = null;
            error = null;

            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            string result = null;
            if(!basicReadEEPROM(address, 1, "000B", ref result, 113, ref error)) {
                return false;
            }

            // Phone fields use the layout that AppendFormattedPhoneNumber writes. See
            // UnformatPhoneNumber.
            string aField = result.Substring(0, 20);
            SIMCardTelNumber = UnformatPhoneNumber(aField);
            string unformatedPinNumber = result.Substring(20, 8);
            PINCode = UnformatPINCode(unformatedPinNumber);

            authorizedCallers = new string[8];
            for(int i = 0; i < 8; i++) {
                int startIndex = 28 + i * 20;
                // Each caller field must start far enough from the end to leave room. For the
                // eighth caller, startIndex is 168.
                if(startIndex < (result.Length - 20)) {
                    aField = result.Substring(startIndex, 20);
                    string aCaller = UnformatPhoneNumber(aField);
                    authorizedCallers.SetValue(aCaller, i);
                }
                else {
                    return false;
                }
            }

            // check if String contains more parameters since uplinkAndSms is introduced in version 08.07.30 and alertTelNumber in 08.07.43
            if(result.Length > (188 + 18)) {
                // Reached only when the answer is longer than 206 characters. A full 113-byte read
                // is 226 characters, so the alert number comes from characters 206 to 225.
                uplinkAndSms = result.Substring(188, 18);
                alertTelNumber = UnformatPhoneNumber(result.Substring(result.Length - 20, 20));
                return true;

            }
            // A shorter answer returns false even though the SIM, PIN and callers were filled in.
            return false;
        }
        /// <summary>
        /// Same as ReadParameters, but the callers are joined with ';', matching the separator that
        /// WriteParametersVB6 splits on.
        /// </summary>
        public bool ReadParametersVB6(string address, out string SIMCardTelNumber, out string PINCode, out string authorizedCallers, out string uplinkAndSms, out string alertTelNumber, ref string error) {
            string[] authorizedCallersArray = null;
            authorizedCallers = null;

            if(ReadParameters(address, out SIMCardTelNumber, out PINCode, out authorizedCallersArray, out uplinkAndSms, out alertTelNumber, ref error)) {
                for(int i = 0; i < authorizedCallersArray.Length; i++) {
                    if(i == 0) {
                        authorizedCallers = authorizedCallersArray[0];
                    }
                    else {
                        authorizedCallers = authorizedCallers + ";" + authorizedCallersArray[i];
                    }

                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reverses AppendFormattedPINCode. Each pair of characters is read as '0' plus the high
        /// nibble, then '0' plus the low nibble. Example: "31323334" gives (3&lt;&lt;4)+1 = 0x31 =
        /// '1', and so on, producing "1234".
        /// </summary>
        private string UnformatPINCode(string AsciiCodedPIN) {
            string unformatedPIN = null;
            for(int i = 0; i < 4; ++i) {
                char highNibble = AsciiCodedPIN[2 * i];
                char lowNibble = AsciiCodedPIN[2 * i + 1];
                char PINbyte = (char)(((highNibble - '0') << 4) + (lowNibble - '0'));
                unformatedPIN = unformatedPIN + PINbyte;
            }
            return unformatedPIN;
        }
        /// <summary>
        /// Checks the addresses, then reads RSSI for every module in batches that fit one frame. It
        /// returns one two-character value per module, in input order. A null ModuleAddresses
        /// passes CheckArray and then throws at .Length.
        /// </summary>
        public bool ReadRSSI(string address, string[] ModuleAddresses, string CommonPath, ref string[] ModuleRSSIValues, out string error) {
            ModuleRSSIValues = null;
            error = null;
            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }
            if(!CheckArray(ref ModuleAddresses, 1, -1, 2, ref error)) {
                return false;
            }

            short numberOfNodesToProcess = (short)ModuleAddresses.Length;

            for(short i = 0; i < numberOfNodesToProcess; i++) {
                if(!CheckPath(ModuleAddresses[i], 12, 2, ref error)) {
                    return false;
                }
            }
            if((CommonPath != "" && CommonPath != null) && !CheckPath(CommonPath, 12, 3, ref error)) {
                return false;
            }

            short RSSIResultLengthInChar = 6;
            short nbRouters = 0;
            if((CommonPath != "" && CommonPath != null)) {
                nbRouters = (short)((CommonPath.Length) / 12);
            }
            // The limit is 6 + 5 + 3 + 6 × (modules + routers), kept below 124, with at most 16
            // modules. Example: 20 modules with no path gives 134, then 122 at 18 and 17 (both
            // over 16), so 16. With 3 routers, 16 modules gives 128, so the batch drops to 15.
            short commandLength = (short)(RSSIResultLengthInChar + 5 + 3 + RSSIResultLengthInChar * (numberOfNodesToProcess + nbRouters));
            while(commandLength >= 124 || numberOfNodesToProcess > 16) {
                numberOfNodesToProcess--;
                commandLength = (short)(RSSIResultLengthInChar + 5 + 3 + RSSIResultLengthInChar * (numberOfNodesToProcess + nbRouters));
            }

            // Same ceiling-division batching as SetAlarmRelayRoute: full batches in the loop, then
            // the rest in the final call.
            short nbLoops = (short)((ModuleAddresses.Length + numberOfNodesToProcess - 1) / numberOfNodesToProcess);
            ModuleRSSIValues = new string[ModuleAddresses.Length];
            int start = 0, stop = 0;
            for(short j = 1; j < nbLoops; j++) {
                start = stop;
                stop = start + numberOfNodesToProcess;
                if(!basicReadRSSI(address, ref ModuleAddresses, start, stop, CommonPath, ref ModuleRSSIValues, ref error)) {
                    return false;
                }
            }

            start = stop;
            stop = ModuleAddresses.Length;
            return (this.basicReadRSSI(address, ref ModuleAddresses, start, stop, CommonPath, ref ModuleRSSIValues, ref error));
        }
        /// <summary>
        /// Comma-separated wrapper around ReadRSSI. A null ModuleAddresses throws at Split.
        /// </summary>
        public bool ReadRSSIVB6(string address, string ModuleAddresses, string CommonPath, ref string ModuleRSSIValues, out string error) {

            ModuleRSSIValues = null;

            string[] moduleAddresses = ModuleAddresses.Split(new char[] { ',' });

            string[] moduleRSSIValues = null;

            if(!this.ReadRSSI(address, moduleAddresses, CommonPath, ref moduleRSSIValues, out error)) {
                return false;
            }

            string concatenatedValues = null;
            for(int i = 0; i < moduleRSSIValues.Length; i++) {
                // The first element seeds the string. After that each value is added after a
                // comma, for example "2A,31,1F".
                if(concatenatedValues == null) {
                    concatenatedValues = moduleRSSIValues[0];
                }
                else {
                    concatenatedValues = concatenatedValues + "," + moduleRSSIValues[i];
                }
            }

            ModuleRSSIValues = concatenatedValues;
            return true;
        }
        /// <summary>
        /// Builds and sends one RSSI request for modules[StartIndex..StopIndex), routed through
        /// CommonPath when it is not empty. It stores the byte returned for each module at the
        /// matching index of RSSIValues.
        /// </summary>
        private bool basicReadRSSI(string address, ref string[] modules, int StartIndex, int StopIndex, string CommonPath, ref string[] RSSIValues, ref string error) {
            int numberOfNodesToProcess = StopIndex - StartIndex;

            string NumberOfNodesToProcessString = Convert.ToString(numberOfNodesToProcess, 16);
            if(NumberOfNodesToProcessString.Length < 2) {
                NumberOfNodesToProcessString = "0" + NumberOfNodesToProcessString;
            }

            int nbRouters = 0;
            if(CommonPath != null) {
                nbRouters = CommonPath.Length / 12;
            }

            string RouterCountString = Convert.ToString(nbRouters, 16);
            if(RouterCountString.Length < 2) {
                RouterCountString = "0" + RouterCountString;
            }

            // Inner frame: "01", router count, module count, then the router path and the module
            // addresses, 12 characters each.
            string frame = "01" + RouterCountString + NumberOfNodesToProcessString;

            if(nbRouters != 0) {
                frame += CommonPath;
            }


            for(int i = StartIndex; i < StopIndex; i++) {
                frame += (string)modules.GetValue(i);
            }

            string lenString = Convert.ToString((12 + frame.Length / 2), 16);
            if(lenString.Length < 2) {
                lenString = "0" + lenString;
            }
            // Unlike the other length bytes here, this one is uppercased. The fixed "FF8201" field
            // follows it.
            string command = "61" + lenString.ToUpper() + "FF8201" + frame;

            string result = null;
            // Same formula as the alarm-relay batch. For example, 15 modules through 3 routers
            // gives 15 × 4 × 4 × 5500 = 1320000 ms per attempt.
            int timeout = numberOfNodesToProcess * 4 * (nbRouters + 1) * 5500;
            if(!this.SendFrame(address, command, timeout, true, true, true, ref result, false, ref error)) {
                return false;
            }

            for(int i = 0; i < numberOfNodesToProcess; ++i) {
                // RSSI bytes start at character 12 of the answer, one per module.
                RSSIValues.SetValue(result.Substring(12 + i * 2, 2), StartIndex + i);
            }
            return true;
        }

        /// <summary>
        /// Checks the parameters, then encodes them in the same layout ReadParameters decodes and
        /// writes it to 000B of EEPROM 1. Layout: SIM (20 characters), PIN (8), each caller (20),
        /// the uplink/SMS field (18), and the alert number (20). With 8 callers this is 226
        /// characters, or 113 bytes.
        /// </summary>
        public bool WriteParameters(string address, string SIMCardTelNumber, string PINCode, ref string[] AuthorizedCallers, string uplinkAndSms, string alertTelNumber, ref string error) {
            error = null;
            if(!CheckHexString(address, 12, 1, ref error)) {
                return false;
            }

            if(!CheckDecString(SIMCardTelNumber, 0, 2, ref error)) {
                return false;
            }

            if(!CheckDecString(PINCode, 4, 3, ref error)) {
                return false;
            }

            if(!CheckArray(ref AuthorizedCallers, 1, 8, 4, ref error)) {
                return false;
            }

            if(!CheckDecString(alertTelNumber, 0, 6, ref error)) {
                return false;
            }

            // A null or empty SIM number passes CheckDecString and is encoded by the empty-number
            // rule in AppendFormattedPhoneNumber.
            string line = this.AppendFormattedPhoneNumber(SIMCardTelNumber, ref error);

            // AppendFormattedPINCode returns null for anything other than exactly 4 characters.
            // That includes an empty PIN, which CheckDecString let through.
            string pin = this.AppendFormattedPINCode(PINCode);
            if(pin == null) {
                error = "parameter 3 : invalid parameter length";
                return false;
            }
            line = line + pin;

            int NbCallers = AuthorizedCallers.Length;
            for(int i = 0; i < NbCallers; i++) {
                string element = AuthorizedCallers[i];
                if(!CheckDecString(element, 0, 4, ref error)) {
                    return false;
                }
                line = line + this.AppendFormattedPhoneNumber(element, ref error);
            }
            // Default 18-character field. A caller's value replaces it only if it has exactly 18
            // characters. Its content is not checked.
            string uplinkAndSmsMessage = "404040404040404000";
            if(uplinkAndSms != null) {
                if(uplinkAndSms.Length == uplinkAndSmsMessage.Length) {
                    uplinkAndSmsMessage = uplinkAndSms;
                }
            }

            // error is checked only here, but AppendFormattedPhoneNumber also sets it for the SIM
            // and caller numbers. A too-long number in any of them reaches this test.
            line = line + uplinkAndSmsMessage + AppendFormattedPhoneNumber(alertTelNumber, ref error);
            if(error != null) {
                return false;
            }

            // The byte count is half the built line. For example, 226 characters gives 113. With
            // fewer than 8 callers, fewer bytes are written.
            return (basicWriteEEPROM(address, 1, "000B", line, (byte)(line.Length / 2), ref error));
        }
        /// <summary>
        /// Semicolon-separated form of WriteParameters. A null AuthorizedCallers throws at Split.
        /// </summary>
        public bool WriteParametersVB6(string address, string SIMCardTelNumber, string PINCode, ref string AuthorizedCallers, string uplinkAndSms, string alertTelNumber, ref string error) {
            string[] authorizedCallersArray = AuthorizedCallers.Split(new char[] { ';' });
            return (this.WriteParameters(address, SIMCardTelNumber, PINCode, ref authorizedCallersArray, uplinkAndSms, alertTelNumber, ref error));
        }
        /// <summary>
        /// Encodes a number as a 20-character field: a two-character hex length, the country
        /// prefix, the digits, and 'F' padding. An optional "cc," prefix overrides countryCode.
        /// Example: "33,0123456789" gives "0a" + "33" + "0123456789" + "FFFFFF". It returns null
        /// and sets error when more than 16 characters remain.
        /// </summary>
        private string AppendFormattedPhoneNumber(string PhoneNumber, ref string error) {
            string tmpPhone = PhoneNumber;
            string cc = this.countryCode;

            if(PhoneNumber == null || PhoneNumber.Length == 0) {
                // An empty number is encoded as the 3-character text "91," under the default
                // country prefix, giving "03" + prefix + "91," + padding.
                tmpPhone = "91,";
            }
            else {
                // Removes every space found after the first character. A space at index 0 makes
                // IndexOf return 0, which stops the loop.
                int i = tmpPhone.IndexOf(' ');
                while(i > 0) {
                    tmpPhone = tmpPhone.Substring(0, i) + tmpPhone.Substring(i + 1);
                    i = tmpPhone.IndexOf(' ');
                }
                // Text before the first comma, if the comma is not at index 0, becomes the country
                // prefix, and the digits follow the comma.
                int j = tmpPhone.IndexOf(',');
                if(j > 0) {
                    cc = tmpPhone.Substring(0, j);
                    tmpPhone = tmpPhone.Substring(j + 1);
                }
            }

            // The length counts only the part after the comma and is written as lowercase hex.
            string PhoneNumberLengthString = Convert.ToString(tmpPhone.Length, 16);
            if(PhoneNumberLengthString.Length < 2) {
                PhoneNumberLengthString = "0" + PhoneNumberLengthString;
            }

            string res = PhoneNumberLengthString + cc;
            // Sixteen characters is the most that fits in 20, after 2 for the length and 2 for the
            // prefix.
            if(tmpPhone.Length > 16) {
                error = "pin number length too large";
                return null;
            }

            res = res + tmpPhone;

            // Adds 16 'F's and cuts to 20 characters, so any shorter number is padded up to the
            // full field. A number of exactly 16 characters is returned unpadded at 20.
            if(tmpPhone.Length < 16) {
                string paddingChars = "FFFFFFFFFFFFFFFF";
                res = res + paddingChars;
                return res.Substring(0, 20);
            }

            return res;
        }
        /// <summary>
        /// Turns each of the 4 PIN characters into two characters: '0' plus its high nibble, then
        /// '0' plus its low nibble. Example: "1234" gives "31323334". It returns null unless PIN
        /// has exactly 4 characters.
        /// </summary>
        private string AppendFormattedPINCode(string PIN) {

            if(PIN == null || PIN.Length != 4) {
                return null;
            }

            int i = 0;
            char[] formattedPIN = new char[9];
            for(int j = 0; j < 4; j++) {
                char c = Convert.ToChar(PIN[j]);
                // Adding 48 (the code of '0') maps nibbles 0–9 to digits. A nibble above 9 gives a
                // character after '9', such as ':' for 10.
                formattedPIN[i++] = (char)(((c & 0xF0) >> 4) + 48);
                formattedPIN[i++] = (char)((c & 0x0F) + 48);
            }

            string res = null;
            for(int j = 0; j < i; j++) {
                res = res + formattedPIN[j];
            }

            return res;
        }
        /// <summary>
        /// Requires a non-null string of exactly expectedLength characters, all hex digits in
        /// either case. It puts a message numbered with paramNumber in error and returns false on
        /// the first problem.
        /// </summary>
        public bool CheckHexString(string address, short expectedLength, short paramNumber, ref string error) {
            if(address == null || "" == address) {
                error = "parameter " + paramNumber.ToString() + " is undefined";
                return false;
            }

            if(expectedLength != address.Length) {
                error = "parameter " + paramNumber.ToString() + " : unexpected length";
                return false;
            }
            string HexDigit = "0123456789ABCDEFabcdef";

            for(int i = 0; i < address.Length; i++) {
                if(HexDigit.IndexOf(address[i]) < 0) {
                    error = "parameter " + paramNumber.ToString() + " : unvalid hexadecimal value";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Maps a router count of 0 to 3 to "00", "40", "80" or "C0", which puts the count in the
        /// top two bits of a byte. Any larger count returns null, which adds nothing when
        /// concatenated into a frame.
        /// </summary>
        private string GetControlByte(byte nbRouters) {
            if(nbRouters == 0) {
                return "00";
            }
            if(1 == nbRouters) {
                return "40";
            }
            if(2 == nbRouters) {
                return "80";
            }
            if(3 == nbRouters) {
                return "C0";
            }

            return null;
        }
        /// <summary>
        /// Convenience overload for exchanges whose result text is not needed. It forwards to the
        /// main SendFrame and discards the result.
        /// </summary>
        private bool SendFrame(string address, string frame, int timeout, bool waitForAck, bool echoExpected, bool resultExpected, bool activeTimeout, ref string error) {
            string result = null;

            return this.SendFrame(address, frame, timeout, waitForAck, echoExpected, resultExpected, ref result, activeTimeout, ref error);

        }
        /// <summary>
        /// Accepts 1 to 4 retries and returns false, without changing anything, otherwise.
        /// </summary>
        public bool SetNbRetry(int nbRetry) {
            if(nbRetry > 0 && nbRetry < 5) {
                m_nbRetry = nbRetry;
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// Only positive values are accepted, so this method cannot turn pacing off again once it
        /// is set.
        /// </summary>
        public bool SetCallInterval(int nbMilliseconds) {
            if(nbMilliseconds > 0) {
                m_millisecondsBetweenTwoCall = nbMilliseconds;
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// Turns the log.txt output of Log on or off. Entries already held in memory are kept.
        /// </summary>
        public void SetLog(bool bLog) {
            m_bLog = bLog;
        }
        public bool GetLog() {
            return m_bLog;
        }
        #endregion

        /// <summary>
        /// Makes up to m_nbRetry + 1 attempts through Lan.RadioExchangeEcho, stopping at the first
        /// success. Before each attempt it waits out the call interval. Success means a non-null
        /// answer when resultExpected is true, and otherwise an empty error. On final failure error
        /// becomes "communication error". Lan must already be set.
        /// </summary>
        private bool SendFrame(string address, string frame, int timeout, bool waitForAck, bool echoExpected, bool resultExpected, ref string result, bool activeTimeout, ref string error) {
            // The ack setting is applied to the shared port once, before all attempts, and stays
            // set for later calls.
            this.Lan.SetRadioAck(waitForAck);
            bool bRes = false;
            int curTimeout = 0;
            // Example: m_nbRetry 1 gives nbRetry 2, so at most two attempts.
            int nbRetry = m_nbRetry + 1;
            string temp_result = null;
            for(; nbRetry > 0 && !bRes; nbRetry--) {
                // Example: with a 500 ms interval and 120 ms since the last exchange, the thread
                // sleeps 380 ms.
                int elapsed = System.Environment.TickCount - m_lastComunicationTime;
                if(elapsed < m_millisecondsBetweenTwoCall) {
                    System.Threading.Thread.Sleep(m_millisecondsBetweenTwoCall - elapsed);
                }

                if(activeTimeout) {
                    // The multiplier is 1 on the first attempt, 2 on the second, and so on. Any
                    // timeout of 7500 ms or more is capped at 7500, and the excess is slept first.
                    // Example: 6000 on the second attempt gives 12000, so the thread sleeps 4500
                    // and then waits 7500.
                    curTimeout = timeout * (m_nbRetry - nbRetry + 2);
                    if(curTimeout >= (7500)) {
                        System.Threading.Thread.Sleep(curTimeout - (7500));
                        curTimeout = (7500);
                    }
                }
                else {
                    curTimeout = timeout;
                }

                error = null;
                string echoOrResult = this.Lan.RadioExchangeEcho(address, frame, null, curTimeout, echoExpected, resultExpected, ref error);

                // Because the loop stops at the first non-null answer, temp_result ends up holding
                // just that one answer.
                if(resultExpected) {
                    if(echoOrResult != null) {
                        bRes = true;
                        temp_result += echoOrResult;
                    }
                }
                else {
                    if(error == null || error.Length == 0) {
                        bRes = true;
                    }
                }
                // Updated after every attempt, failed ones included, so the next attempt is paced
                // from here.
                m_lastComunicationTime = System.Environment.TickCount;
            }
            // Any error text from the last attempt is replaced by the generic message.
            if(!bRes) {
                error = "communication error";
                Log("send", "COMM ERROR! (no more retry)");
                return false;
            }
            if(echoExpected) {
                Log("receive", "Echo Received");
            }
            if(resultExpected) {
                result = temp_result;
                Log("response", temp_result);
            }
            return bRes;
        }
        /// <summary>
        /// Requires a non-empty hex string whose length is a multiple of elementSize. It is used
        /// for module addresses and router paths made of 12-character entries. For example, 24
        /// characters passes as two entries and 18 fails.
        /// </summary>
        private bool CheckPath(string bstr, uint elementSize, byte paramNumber, ref string error) {
            if(bstr == null || "" == bstr) {
                error = "parameter " + paramNumber.ToString() + " is null";
                return false;
            }
            // For positive whole numbers, IEEERemainder is zero exactly when the length divides
            // evenly.
            if(Math.IEEERemainder(bstr.Length, elementSize) != 0) {
                error = "parameter " + paramNumber.ToString() + " length is invalid";
                return false;
            }
            // Uppercasing lets lowercase hex digits match the uppercase cases below.
            string sub = bstr.ToUpper();
            for(int j = 0; j < bstr.Length; ++j) {
                char c = sub[j];
                switch(c) {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        continue;
                }
                error = "Parameter " + paramNumber.ToString() + " invalid hexadecimal value";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads a 20-character phone field: a two-character hex digit count, a two-character
        /// country prefix, then that many digits. Example: "0A" + "33" + "0123456789" + "FFFFFF"
        /// gives "33,0123456789". A count larger than the field allows returns "FFFFFFFFFF".
        /// </summary>
        private string UnformatPhoneNumber(String PhoneNumber) {
            int phoneLength = Convert.ToInt32(PhoneNumber.Substring(0, 2), 16);
            if(phoneLength > (PhoneNumber.Length - 4)) {
                return "FFFFFFFFFF";
            }
            return (PhoneNumber.Substring(2, 2) + "," + PhoneNumber.Substring(4, phoneLength));
        }
        /// <summary>
        /// Returns true for a null array. It fails on an empty array or, when expectedLength is not
        /// -1, on any other element count. When expectedDim is 1, the rank test is skipped.
        /// </summary>
        private bool CheckArray(ref string[] psa, long expectedDim, long expectedLength, byte paramNumber, ref string error) {

            // string[] can be undefined
            if(psa == null) {
                return true;
            }

            if(psa.Length == 0) {
                error = "parameter " + paramNumber.ToString() + " is undefined";
                return false;
            }
            // With expectedDim 1, as every caller here passes, this test never fails.
            if(1 != expectedDim && psa.Rank != expectedDim) {
                error = "parameter " + paramNumber.ToString() + " has an invalid array dimension";
                return false;
            }
            if(expectedLength != -1 && psa.Length != expectedLength) {
                error = "parameter " + paramNumber.ToString() + " has an invalid array size";
                return false;
            }
            return true;
        }
        // expectedLength may be set to zero to avoid length check
        private bool CheckDecString(string pBSTR, uint expectedLength, byte paramNumber, ref string error) {

            // A null or empty value is accepted. Otherwise only digits, commas and spaces are
            // allowed. When expectedLength is above 0, the whole length must match if there are no
            // separators, and the digit count must match if there are. Example with 4: "1234" and
            // "12 34" pass, while "123" fails.
            if(pBSTR == null || "" == pBSTR) {
                return true;
            }

            string bstrStr = pBSTR.ToUpper();
            bool hasDividers = false;
            int hasDigits = 0;


            for(int i = 0; i < bstrStr.Length; ++i) {
                char c = bstrStr[i];
                if(c < '0' || c > '9') {
                    if(c != ',' && c != ' ') {
                        error = "parameter " + paramNumber.ToString() + " : invalid decimal parameter value";
                        return false;
                    }
                    hasDividers = true;
                }
                else {
                    hasDigits++;
                }
            }

            // Zero skips the length test, which lets the phone-number checks accept any length
            // here.
            if(expectedLength > 0) {
                if(!hasDividers) {
                    if(bstrStr.Length != expectedLength) {
                        error = "parameter " + paramNumber.ToString() + " : invalid parameter length";
                        return false;
                    }
                }
                else if(hasDigits != expectedLength) {
                    error = "parameter " + paramNumber.ToString() + " : invalid parameter length";
                    return false;
                }

            }

            return true;
        }
        #endregion
	}
}
