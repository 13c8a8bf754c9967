using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Renvetra
{
    /// <summary>
    /// Implementation for WaveTank module.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FF2A37FA-DBBB-40e5-A7AC-92B688C0EBDB")]
    public class WaveTank : IWaveTank
    {
        //--------------------------------
        // member variables

        /// <summary> Lan is the pointer to the common serial interface.
        /// </summary>
        protected WavePort Lan=null;
        /// <summary> beginning of ASP radio timeout for communication, or extented in the case of multipacket command.
        /// </summary>
        protected int m_timeoutFrame=6100;

        /// <summary>
        /// Shared owner document for every draft element. GetDraftFromString replaces its content
        /// on each call, so an element returned by one call should not be relied on after the next.
        /// </summary>
        private XmlDocument draftdocument=null;

        // RS232 parameters
        private int m_baudrate = 9600; 
        private Int16 m_databits = 8;	
        private Int16 m_parity = 0;
        private Int16 m_stopbit = 1; 
        /// <summary>
        /// Serial option mask passed unchanged to WavePort.Init. Init on this class can overwrite
        /// it together with the other serial fields.
        /// </summary>
        private int m_dcbMask = 0x8504;

        //--------------------------------
        // constructor

        /// <summary>
        /// ASP WaveTank module constructor.
        /// </summary>
        public WaveTank()
        {
            // Builds an XML document whose root is "WaveTank". Drafts created here have this
            // document as their owner, so CreateElement and AppendChild work on them.
            draftdocument=new XmlDocument();
            draftdocument.AppendChild(draftdocument.CreateProcessingInstruction("xml","version='1.0'"));
            draftdocument.AppendChild(draftdocument.CreateElement("WaveTank"));
        }

        #region METHODS : COMMUNICATION INTERFACE MANAGEMENT
		//--------------------------------
		// IDevice interface methods

        /// <summary>
        /// Binds a WaveTank instance to a communication interface.
        /// </summary>
        /// <param name="thisLan">Communication interface to bind.</param>
        /// <param name="configXml">path of module description in XML format.</param> 
        /// <returns> true if operation is completed, false if an error occurs.</returns>
        public bool Connect(IWavePort thisLan,string configXml)
        {
            if(null == thisLan)
            {
                return false;
            }
            this.Lan=(WavePort)thisLan;
            string descriptionFile="WaveTank.xml";
            // A null or empty configXml falls back to "WaveTank.xml", resolved against the process
            // working directory.
            if(null != configXml && configXml.Length > 0)
            {
                descriptionFile=configXml;
            }
            return Lan.SwitchConfiguration(descriptionFile);
        }

        /// <summary>
        /// Perform instance creation and binding to a communication interface.
        /// </summary>
        /// <param name="curDirectory">current working directory.</param>
        /// <param name="comName">serial communication port to use on PC.</param>
        /// <returns>the created IWavePort instance if operation is completed, null if an error occurs.</returns>
        public IWavePort Connect(string curDirectory, string comName)
        {
            string descriptionFile=null;
            if(null == curDirectory || curDirectory.Length == 0)
            {
                descriptionFile="WaveTank.xml";
            }
            else
            {
                // Any "xml" found past the first character, in any case, makes the argument count
                // as the description file itself rather than a directory. For example,
                // "C:\\cfg\\tank.XML" is used as is.
                if(0 < curDirectory.ToLower().IndexOf("xml"))
                {
                    descriptionFile=curDirectory;
                }
                else
                {
                    // Adds a backslash only when the directory does not already end with a
                    // separator, so "C:\\cfg" and "C:\\cfg\\" both give "C:\\cfg\\WaveTank.xml".
                    if(curDirectory[curDirectory.Length-1].Equals('\\') || curDirectory[curDirectory.Length-1].Equals('/'))
                    {
                        descriptionFile=curDirectory+"WaveTank.xml";
                    }
                    else
                    {
                        descriptionFile=curDirectory+"\\WaveTank.xml";
                    }
                }
            }		
            // Fails before opening the port if the description file is missing, so no serial
            // resource is taken.
            if(!File.Exists(descriptionFile))
            {
                return null;
            }
            Lan=new WavePort(descriptionFile,comName);
            // The port is returned only when Init accepts the serial settings; otherwise the
            // caller gets null.
            if(Lan.Init(m_baudrate,m_databits,m_parity,m_stopbit,m_dcbMask))
            {
                return Lan;
            }
            return null;
        }

		/// <summary>
		/// Stores the serial parameters used when the communication interface is created.
		/// Radio parameters must be set separatly according to the XML description.
		/// </summary>
		/// <param name="baudrate">Baud rate for serial communication: 300,1200, 2400, 4800, 9600(default value) or 19200.</param>
		/// <param name="dataBits">Number of databits in serial communication.</param>
		/// <param name="parity">Parity in serial communication.</param>
		/// <param name="stopbit">Stop bit in serial communication.</param>
		/// <param name="dcbMask">mask of options for serial communication.</param>
		/// <returns>true if operation is completed, false if an error occurs.</returns>
		public bool Init(int baudrate, Int16 dataBits, Int16 parity, Int16 stopbit,
            int dcbMask)
		{
            m_baudrate = baudrate;
            m_databits = dataBits;	
            m_parity = parity;
            m_stopbit = stopbit; 
            m_dcbMask = dcbMask;
			return true;
		}

        /// <summary>
        /// Unbind a WaveTank instance from a communication interface.
        /// </summary>
        public void Close()
        {
            // Lan is set to null afterwards, so the instance must be connected again before any
            // further exchange.
            Lan.Close();
            Lan=null;
        }

        #endregion //METHODS : COMMUNICATION INTERFACE MANAGEMENT



        #region METHODS : OPERATION MODES

        /// <summary>
        /// opMode is two hex characters. For example, "05" gives 5, which bitsToElement spreads
        /// over the OpMode element using the "01" bit description.
        /// </summary>
        private void ExtractOpMode(string address, string opMode, ref XmlElement draft)
        {
            XmlElement opElem=draft.OwnerDocument.CreateElement("OpMode");
            opElem=(XmlElement)draft.AppendChild(opElem);
            Lan.bitsToElement(Convert.ToInt16(opMode,16),ref opElem,"01");
        }

        /// <summary>
        /// Same checks as the ref-address overload below, except the address error is written
        /// straight onto the draft.
        /// </summary>
        private bool CheckParameters(string address, ref XmlElement draft, string id)
        {
            if(null == draft)
            {
                draft=draftdocument.CreateElement(id);
            }
            else
            {
                if(draft.NodeType != XmlNodeType.Element)
                {
                    return false;
                }
            }
            if(null == address || address.Length == 0)
            {
                draft.SetAttribute("Error",WaveTank.ErrorEnum.COM_InvalidAddress);
                return false;
            }
            return true;
        }
        #endregion //METHODS : OPERATION MODES


        #region METHODS : COMMON READING API
        /// <summary>
        /// Generic read method for any Get command with string input parameters.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="id">name of the targeted read method.</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribute.</returns>
        public bool Get(string address, string repeater, string id, ref XmlElement draft)
        {
            bool retour=true;
            // A leading "get" is matched without regard to case, but the remaining name keeps the
            // caller's casing. The comparisons below are case-sensitive, so "getRSSI" dispatches
            // while "getrssi" falls through to the generic path.
            string localID=id.ToLower();
            int idIndex=localID.IndexOf("get");
            if(idIndex == 0)
            {
                localID=id.Substring(3);
            }
            else
            {
                localID=id;
            }
            
            // Without a draft, an element named after the method is created in the shared
            // document.
            if(null == draft)
            {
                draft=draftdocument.CreateElement(localID);
            }

            if(localID.Equals("RSSI"))
            {
                retour=GetRSSI(address,repeater,ref draft);
            }
            else if(localID.Equals("Firmware"))
            {
                retour=GetFirmware(address,repeater,ref draft);
            }
            else if(localID.Equals("Date"))
            {
                retour=GetDate(address,repeater,ref draft);
            }
            else if(localID.Equals("Value"))
            {
                retour=GetValue(address,repeater,ref draft);
            }
            else if(localID.Equals("Datalog"))
            {
                retour=GetDatalog(address,repeater,ref draft);
            }
            else if(localID.Equals("DatalogCount"))
            {
                retour=GetDatalogCount(address,repeater,ref draft);
            }
            else if(localID.Equals("ExtendedDatalog"))
            {
                retour=GetExtendedDatalog(address,repeater,ref draft);
            }
            else if(localID.Equals("LevelOverflow"))
            {
                retour=GetLevelOverflow(address,repeater,ref draft);
            }
            else if(localID.Equals("HighLevelSensor"))
            {
                retour=GetHighLevelSensor(address,repeater,ref draft);
            }
            else if(localID.Equals("LowLevelSensor"))
            {
                retour=GetLowLevelSensor(address,repeater,ref draft);
            }
            else if(localID.Equals("DatalogPeriod"))
            {
                retour=GetDatalogPeriod(address,repeater,ref draft);
            }
            else if(localID.Equals("WeeklyDatalog"))
            {
                retour=GetWeeklyDatalog(address,repeater,ref draft);
            }
            else if(localID.Equals("MonthlyDatalog"))
            {
                retour=GetMonthlyDatalog(address,repeater,ref draft);
            }
            else if(localID.Equals("GroupNumber"))
            {
                retour=GetGroupNumber(address,repeater,ref draft);
            }
            else if(localID.Equals("WakeUp"))
            {
                retour=GetWakeUp(address,repeater,ref draft);
            }
            else if(localID.Equals("OperationModes"))
            {
                retour=GetOperationModes(address,repeater,ref draft);
            }
            else if(localID.Equals("Status"))
            {
                retour=GetStatus(address,repeater,ref draft);
            }
            else if(localID.Equals("BatteryLifeDate"))
            {
                retour=GetBatteryLifeDate(address,repeater,ref draft);
            }
            else if(localID.Equals("BatteryLifeCounter"))
            {
                retour=GetBatteryLifeCounter(address,repeater,ref draft);
            }
            else if(localID.Equals("AlarmConfiguration"))
            {
                retour=GetAlarmConfiguration(address,repeater,ref draft);
            }
            else if(localID.Equals("Type"))
            {
                retour=GetType(address,repeater,ref draft);
            }
            else if(localID.Equals("SensorDefaultDate"))
            {
                retour=GetSensorDefaultDate(address,repeater,ref draft);
            }
            else
            {
                // Names with no dedicated method go to the description-driven Lan.Get. The
                // requested id is recorded in "missing".
                draft.SetAttribute("missing",id);
                retour=Lan.Get(address,repeater,localID,ref draft);
            }
            // On success the raw exchange details (Address, Send, Receive and data children) are
            // stripped, so the caller sees only decoded values. On failure they stay for
            // diagnosis.
            if(retour) // no error: remove parameters and data
            {
                draft.RemoveAttribute("Address");
                draft.RemoveAttribute("Send");
                draft.RemoveAttribute("Receive");
                // The search is repeated after each removal because removing a node changes the
                // document. A data node that is not a direct child of the draft would make
                // RemoveChild throw.
                XmlElement dataNode=(XmlElement)Serial.SelectSingleNode(draft,"//data");
                while(null != dataNode)
                {
                    draft.RemoveChild(dataNode);
                    dataNode=(XmlElement)Serial.SelectSingleNode(draft,"//data");
                }
            }
            return retour;
        }

        /// <summary>
        /// Gets RSSI values, from last back and fro transmission.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetRSSI(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"RSSI"))
            {
                return false;
            }
            string error=null;
            string rcvStr=null;
            // send radio frame
            string cmd="20";
            // Command "20" is also sent by GetType. RSSI is taken from the same kind of response.
            rcvStr=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(rcvStr != null)
            {
                // Reading chars 4..5 needs only 6, but a response shorter than 10 characters
                // counts as incomplete.
                if(10 <= rcvStr.Length) // full receive : look for RSSI info
                {
                    // One hex byte. For example, "3C" gives 60.
                    Int16 RSSIval=Convert.ToInt16(rcvStr.Substring(4,2),16);
                    draft.SetAttribute("RSSI",RSSIval.ToString());
                    return true;
                }
                else
                {
                    error = "radio response length";
                }
            }
            // an error occured: fill error field
            draft.SetAttribute("Send",cmd);
            draft.SetAttribute("Receive",rcvStr);
            draft.SetAttribute("Error",error);
            return false;
        }

        /// <summary>
        /// Gets RSSI values, from last back and fro transmission.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetRSSI(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            // Parse errors are not checked here. A bad draft text yields a fresh element carrying
            // an Error, which the read then works on.
            GetDraftFromString("RSSI",draft,ref draftElem);
            if(GetRSSI(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets current firmware version of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetFirmware(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Firmware"))
            {
                return false;
            }
            // send radio frame
            string cmd="28";
            string error=null;
            string buf=null;
            buf=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null != buf)  // radio Tx/Rx ok : decode frame
            {
                // The response must be exactly 12 characters. The last 4 are reported as the
                // firmware, for example "...0102" gives "0102".
                if(12 == buf.Length)
                {
                    draft.SetAttribute("Firmware",buf.Substring(buf.Length-4));
                    return true;
                }
                else
                {
                    error=WaveTank.ErrorEnum.COM_InvalidBufferSize;
                }
            }
            // an error occured: fill error field
            draft.SetAttribute("Send",cmd);
            draft.SetAttribute("Receive",buf);
            draft.SetAttribute("Error",error);
            return false;
        }
        /// <summary>
        /// Gets current firmware version of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetFirmware(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("Firmware",draft,ref draftElem);
            if(GetFirmware(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets current date of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetDate(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Date"))
            {
                return false;
            }

            string error=null;
            string cmd="12";
            string buf=null;
            Int16 dayNumber=0;
            // send radio frame
            buf=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            // Placeholder only. decodeDate sets the real value through its ref parameter.
            System.DateTime date=System.DateTime.Now;
            if(null != buf)
            {
                // Response layout: 2-char header, then a 12-char encoded date starting at index 2.
                if(buf.Length >= 14)
                {
                    if(Lan.decodeDate(buf.Substring(2,12),ref date,ref dayNumber))
                    {
                        // Day/month order, 24-hour time, for example "07/03/2024 14:05". The
                        // result does not depend on the current culture's date pattern.
                        draft.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm"));
                        draft.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
                        draft.SetAttribute("DayNumber",dayNumber.ToString());
                        return true;
                    }
                    draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Date");
                }
                else
                {
                    draft.SetAttribute("Error",ErrorEnum.COM_RadioError);
                }
            }
            else
            {
                draft.SetAttribute("Error",error);
            }
            return false;
        }

        /// <summary>
        /// Gets modlue type of the targeted module  (should returns "WaveTank").
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetType(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Type"))
            {
                return false;
            }
            string error=null;
            string cmd="20";
            // The raw response string is stored as Type without decoding.
            string buf=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null == buf)
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            draft.SetAttribute("Type",buf);
            return true;
        }
        /// <summary>
        /// Gets current date of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("Date",draft,ref draftElem);
            if(GetDate(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the current value, the status and the operation mode of the WaveTank module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetValue(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Value"))
            {
                return false;
            }
            string error=null;
            // send radio frame
            string cmd="01";
            string rxBuf=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null == rxBuf) // an error occured: fill error field and returns
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            // Layout: chars 2..3 operating mode, 4..5 status, 6..9 level, so at least 10
            // characters are required.
            if(rxBuf.Length < 10)
            {
                return Lan.Error(ref draft,"radio parameter is invalid",1);
            }

            // Four hex characters converted to a percentage by hexaToPercent.
            draft.SetAttribute("Value",Lan.hexaToPercent(rxBuf.Substring(6,4)));

            Int16 statusVal=Convert.ToInt16(rxBuf.Substring(4,2),16);
            XmlElement statusElem=draft.OwnerDocument.CreateElement("Status");
            statusElem=(XmlElement)draft.AppendChild(statusElem);
            // The status byte is expanded using the "20" bit description, and the operating mode
            // below uses "01". These are the same descriptions as in GetDatalog.
            Lan.bitsToElement(statusVal,ref statusElem,"20");

            Int16 opModeInt=Convert.ToInt16(rxBuf.Substring(2,2),16);
            XmlElement opElem=draft.OwnerDocument.CreateElement("OpMode");
            opElem=(XmlElement)draft.AppendChild(opElem);
            Lan.bitsToElement(opModeInt,ref opElem,"01");
            return true;
        }

        /// <summary>
        /// Gets the current value, the status and the operation mode of the WaveTank module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetValue(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("Value",draft,ref draftElem);
            if(GetValue(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets datalog values, status, operation modes and date(year+month+day+hours+minutes).
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetDatalog(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Datalog"))
            {
                return false;
            }
            string error=null;
            // send radio frame
            string cmd="03";
            string rxBuf=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null == rxBuf) // an error occured: fill error field and returns
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            // Same header as GetValue: mode at 2..3 and status at 4..5. Records start at 6.
            Int16 statusVal=Convert.ToInt16(rxBuf.Substring(4,2),16);
            XmlElement statusNode=draft.OwnerDocument.CreateElement("Status");
            statusNode=(XmlElement)draft.AppendChild(statusNode);
            Lan.bitsToElement(statusVal,ref statusNode,"20");
            ExtractOpMode(address,rxBuf.Substring(2,2),ref draft);
            int bufIndex=6;
            int iRecord=0;
            // 48 fixed records of 4 hex characters occupy chars 6..197. A short buffer stops at
            // the first missing record, after the earlier values have already been written as
            // attributes.
            for(iRecord=0;iRecord < 48; iRecord ++)
            {
                if(rxBuf.Length < bufIndex+4)
                {
                    draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
                    return false;
                }
                draft.SetAttribute("Value"+iRecord.ToString(),Lan.hexaToPercent(rxBuf.Substring(bufIndex,4)));
                bufIndex+=4;
            }
            // 6 header + 192 record chars + 12 date chars = 210 characters minimum.
            if(rxBuf.Length < 6+192+12)
            {
                draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
                return false;
            }
            string datalogDateStr=rxBuf.Substring(198,12);
            // An all-F date means the logger holds no valid timestamp. It is rejected before
            // decoding.
            if(datalogDateStr.ToUpper().Equals("FFFFFFFFFFFF"))
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Date");
                return false;
            }
            System.DateTime date=System.DateTime.Now;
            Int16 dayNumber=0;
            if(Lan.decodeDate(datalogDateStr,ref date, ref dayNumber))
            {
                draft.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm"));
                draft.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
                draft.SetAttribute("DayNumber",dayNumber.ToString());
            }
            else
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Date");
                return false;
            }	
            return true;
        }

        /// <summary>
        /// Gets datalog values, status, operation modes and date(year+month+day+hours+minutes).
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("Datalog",draft,ref draftElem);
            if(GetDatalog(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the number of datalog record in the datalog memory.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetDatalogCount(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"DatalogCount"))
            {
                return false;
            }
            if(Lan.Get(address,repeater,"DatalogCount",ref draft))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the number of datalog record in the datalog memory.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetDatalogCount(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("DatalogCount",draft,ref draftElem);
            if(GetDatalogCount(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets multiple datalog records (levels and if available temperatures ), along with status, operation modes and date(year+month+day+hours+minutes) from last datalog.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetExtendedDatalog(string address, string repeater, ref XmlElement draft)
        {
            // Default and upper bound for the record count. Larger requests are cut to 4500.
            int iMax=4500;
            int iStart=0;
            // No null check is made here, unlike the other reads, so draft must already exist.
            string attrStr=draft.GetAttribute("NbRecord");
            if(null != attrStr && 0 < attrStr.Length)
            {
                // NbRecord and Start are decimal text. A missing value leaves its default (4500 or
                // 0), and the Error note stays even if the read then succeeds.
                iMax=Convert.ToInt32(attrStr,10);
            }
            else
            {
                draft.SetAttribute("Error",string.Concat(ErrorEnum.XML_ParamUndefined,"NbRecord"));
            }
            if(iMax > 4500)
            {
                iMax=4500;
            }
            attrStr=draft.GetAttribute("Start");
            if(null != attrStr && 0 < attrStr.Length)
            {
                iStart=Convert.ToInt32(attrStr,10);
            }
            else // return an error
            {
                draft.SetAttribute("Error",string.Concat(ErrorEnum.XML_ParamUndefined,"Start"));
            }
            // Both fields are sent as 4 hex digits. For example, NbRecord 100 and Start 0 give the
            // command "0600640000".
            attrStr=Convert.ToString(iMax,16);
            while(attrStr.Length < 4)
            {
                attrStr="0"+attrStr;
            }
            string startStr=Convert.ToString(iStart,16);
            while(startStr.Length < 4)
            {
                startStr="0"+startStr;
            }

            string cmd="06"+attrStr+startStr;
            // Each 64 records add 600 to the base timeout. For example, 4500 records give 4500/64
            // = 70 steps, so 6100 + 42000 = 48100.
            int toutFrame=m_timeoutFrame+600*(iMax/64); // each compund frame has a 64 record max size
            // send radio frame
            string error=null;
            // RadioPacket collects several frames into one response string, which is parsed below
            // by frame index.
            string response=Lan.RadioPacket(address,cmd,repeater,toutFrame,ref error);
            if(null == response || response.Length == 0)
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            // extract response
            if(response.ToUpper().Equals("86FF"))
            {
                draft.SetAttribute("Error",string.Concat(ErrorEnum.COM_InvalidParamValue,"response (86ff)"));
                return false;
            }
            // Chars 2..3 hold the first frame index and 4..5 the last. Both are walked inclusively
            // below.
            int iCur=Convert.ToInt32(response.Substring(2,2),16);
            int iLast=Convert.ToInt32(response.Substring(4,2),16);

            // The date of the last datalog is at chars 6..17. An all-F or undecodable date fails
            // the whole read.
            string datalogDateStr=response.Substring(6,12);
            System.DateTime date=System.DateTime.Now;
            Int16 dayNumber=0;
            if(datalogDateStr.ToUpper().Equals("FFFFFFFFFFFF") || !Lan.decodeDate(datalogDateStr,ref date, ref dayNumber))
            {
                draft.SetAttribute("Error",string.Concat(ErrorEnum.COM_InvalidParamValue,"Date"));
                return false;
            }
            draft.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm"));
            draft.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
            draft.SetAttribute("DayNumber",dayNumber.ToString());

            // Cursor into the response. Level values of frame 1 start right after its 26-character
            // header.
            int bufIndex=26;
            int idxRecord=0;
            while(iCur < iLast+1)
            {
                string outPercent;
                XmlElement valNode;
                // Frame 1 carries levels as "Value" nodes. Later frames carry "Temp" nodes. Index
                // numbering continues across frames.
                if(1 == iCur)
                {
                    int kVal=0;
                    // The count comes from two 4-hex fields at 18 and 22, taken as an inclusive
                    // range. For example, 0x0040 and 0x0001 give 64 values, which need 26 + 256 =
                    // 282 characters.
                    int maxVal=Convert.ToInt32(response.Substring(18,4),16)-Convert.ToInt32(response.Substring(22,4),16)+1;
                    if(26+maxVal*4 > response.Length)
                    {
                        draft.SetAttribute("Error",string.Concat(ErrorEnum.COM_InvalidBufferSize," response"));
                        return false;
                    }
                    while(kVal < maxVal)
                    {
                        outPercent=Lan.hexaToPercent(response.Substring(bufIndex,4));
                        valNode=draft.OwnerDocument.CreateElement("Value");
                        valNode= (XmlElement) draft.AppendChild(valNode);
                        valNode.SetAttribute("Index",idxRecord.ToString());
                        valNode.InnerXml=outPercent;
                        bufIndex+=4;
                        idxRecord++;
                        kVal++;
                    }
                    // First records the field read at 18. Last, set from later frames, records the
                    // field at offset 10 of the last such frame.
                    draft.SetAttribute("First",Convert.ToInt32(response.Substring(18,4),16).ToString());
                }
                else
                {
                    int frameStart=bufIndex;
                    if(frameStart+14 > response.Length)
                    {
                        draft.SetAttribute("Error",string.Concat(ErrorEnum.COM_InvalidBufferSize," response"));
                        return false;
                    }
                    bufIndex+=14; // skip remote unit version and minutes
                    // In later frames the two range fields sit at offsets 6 and 10 of the
                    // 14-character frame header, and are read the same way as in frame 1.
                    int jMax=Convert.ToInt32(response.Substring(frameStart+6,4),16)-Convert.ToInt32(response.Substring(frameStart+10,4),16)+1;
                    // The frame's jMax values, read from the position bufIndex on, must lie within
                    // the response.
                    if(bufIndex+jMax*4 > response.Length)
                    {
                        draft.SetAttribute("Error",string.Concat(ErrorEnum.COM_InvalidBufferSize," response"));
                        return false;
                    }
                    for(int j=0; j < jMax; j++)
                    {
                        outPercent=Lan.hexaToPercent(response.Substring(bufIndex,4));
                        valNode=draft.OwnerDocument.CreateElement("Temp");
                        valNode=(XmlElement) draft.AppendChild(valNode);
                        valNode.SetAttribute("Index",idxRecord.ToString());
                        valNode.InnerXml=outPercent;
                        bufIndex+=4;
                        idxRecord++;
                    }
                    draft.SetAttribute("Last",Convert.ToInt32(response.Substring(frameStart+10,4),16).ToString());
                }
                iCur++;
            }
            return true;
        }

        /// <summary>
        /// Gets multiple datalog records (tank level),along with status, operation modes and date(year+month+day+hours+minutes) from last datalog.
        /// </summary>
        ///<param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("ExtendedDatalog",draft,ref draftElem);
            if(GetExtendedDatalog(address,repeater,ref draftElem))
            {
                draft=draftElem.OuterXml;
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets high and low level sensors overflows.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetLevelOverflow(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"LevelOverflow"))
            {
                return false;
            }
            string error=null;
            // send radio frame
            string cmd="05";
            string rxBuf=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null == rxBuf) // an error occured: fill error field and returns
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            int iAttr=0;
            int bufIndex=2;
            // High events come first, then Low events, 5 each.
            string[] attributes=new string[2]; // 2 attributes names
            attributes[0]="Highs";
            attributes[1]="Lows";
            for(iAttr=0;iAttr < 2; iAttr ++) // 2 attributes has to be filled
            {
                XmlElement attrElem=draft.OwnerDocument.CreateElement(attributes[iAttr]);
                attrElem= (XmlElement) draft.AppendChild(attrElem);
                for(int iEvent=0;iEvent < 5; iEvent ++)
                {
                    XmlElement valueElem=draft.OwnerDocument.CreateElement("Event");
                    valueElem=  (XmlElement) attrElem.AppendChild(valueElem);
                    // Each event is 22 characters: 2 sensor, 12 date, 4 duration, 4 level. Ten
                    // events from index 2 need 222 characters. A short buffer fails after the
                    // earlier events were added.
                    if(rxBuf.Length < bufIndex+22)
                    {
                        draft.SetAttribute("Error",ErrorEnum.COM_InvalidBufferSize);
                        return false;
                    }
                    valueElem.SetAttribute("Sensor",Convert.ToInt16(rxBuf.Substring(bufIndex,2),16).ToString());
                    string eventDateStr=rxBuf.Substring(bufIndex+2,12);
                    System.DateTime date=System.DateTime.Now;
                    Int16 dayNumber=0;
                    // An unset or undecodable date does not fail the read. The event is kept with
                    // Validity "False".
                    if(eventDateStr.ToUpper().Equals("FFFFFFFFFFFF") ||!Lan.decodeDate(eventDateStr,ref date, ref dayNumber))
                    {
                        valueElem.SetAttribute("Date","invalid");
                        valueElem.SetAttribute("Validity","False");
                    }
                    else
                    {
                        valueElem.SetAttribute("Date",date.ToString("dd/MM/yyyy HH:mm"));
                        valueElem.SetAttribute("DayOfWeek",date.DayOfWeek.ToString());
                        valueElem.SetAttribute("DayNumber",dayNumber.ToString());
                        valueElem.SetAttribute("Validity","True");
                    }
                    // The duration is a 4-hex count, so it ranges from 0 to 65535. It is reported
                    // as is, without a unit conversion.
                    valueElem.SetAttribute("Duration",Convert.ToInt64(rxBuf.Substring(bufIndex+14,4),16).ToString());
                    valueElem.SetAttribute("Value",Lan.hexaToPercent(rxBuf.Substring(bufIndex+18,4)));
                    bufIndex+=22;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets high and low level sensors overflows.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetLevelOverflow(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("LevelOverflow",draft,ref draftElem);
            if(GetLevelOverflow(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // On failure the string form returns no draft, only the error text.
            draft=null;
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets configured level for hight level sensor in rtd%.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetHighLevelSensor(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"HighLevelSensor"))
            {
                return false;
            }
            bool retour=Lan.Get(address,repeater,"HighLevelSensor",ref draft);
            if(retour)
            {
                // The description returns the threshold as hex. It is replaced in place by its
                // percentage form.
                draft.SetAttribute("HighLevelSensor",Lan.hexaToPercent(draft.GetAttribute("HighLevelSensor")));
            }
            return retour;
        }

        /// <summary>
        /// Gets configured level for hight level sensor in rtd%.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetHighLevelSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("HighLevelSensor",draft,ref draftElem);
            if(GetHighLevelSensor(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            draft=null;
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// Gets configured level for low level sensor in %.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetLowLevelSensor(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"LowLevelSensor"))
            {
                return false;
            }
            bool retour=Lan.Get(address,repeater,"LowLevelSensor",ref draft);
            if(retour)
            {
                draft.SetAttribute("LowLevelSensor",Lan.hexaToPercent(draft.GetAttribute("LowLevelSensor")));
            }
            return retour;
        }

        /// <summary>
        /// Gets configured level for low level sensor in %.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetLowLevelSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("LowLevelSensor",draft,ref draftElem);
            if(GetLowLevelSensor(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            draft=null;
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets configured period for datalog measures.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetDatalogPeriod(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"DatalogPeriod"))
            {
                return false;
            }
            bool retour=Lan.Get(address,repeater,"DatalogPeriod",ref draft);
            if(retour)
            { // all options went fine: convert value into parameters for the API
                // GetAttribute returns an empty string, not null, when the attribute is missing.
                // An empty value then makes Convert.ToInt16 throw instead of reaching the else
                // branch.
                string periodStr=draft.GetAttribute("MeasurePeriod");
                if(null != periodStr)
                {
                    // MeasurePeriod is one byte: the low 2 bits are the unit and the next 6 bits
                    // the multiplier. For example, 41 (0x29) gives Unit 1 and Coef 10.
                    Int16 perInt=Convert.ToInt16(periodStr,10);
                    Int16 unit=(Int16)(perInt & 0x03); // 2 bits only
                    Int16 coef=(Int16) ((perInt & 0xfc) >> 2); // 6 bits only
                    draft.SetAttribute("Unit",unit.ToString());
                    draft.SetAttribute("Coef",coef.ToString());
                    // Only Unit and Coef are left for the caller. SetDatalogPeriod rebuilds
                    // MeasurePeriod from them.
                    draft.RemoveAttribute("ReadingPeriod");
                    draft.RemoveAttribute("MeasurePeriod");
                }
                else
                {
                    draft.SetAttribute("Error",string.Concat(ErrorEnum.XML_ParamUndefined,"Unit and Coef"));
                    return false;
                }
            }
            return retour;
        }

        /// <summary>
        /// Gets configured period for datalog measures.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetDatalogPeriod(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("DatalogPeriod",draft,ref draftElem);
            if(GetDatalogPeriod(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the week mask fir datalog operation.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetWeeklyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"WeeklyDatalog"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"WeeklyDatalog",ref draft);
        }

        /// <summary>
        /// Gets the week mask fir datalog operation.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetWeeklyDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("WeeklyDatalog",draft,ref draftElem);
            if(GetWeeklyDatalog(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the month mask for datalog operations.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetMonthlyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"MonthlyDatalog"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"MonthlyDatalog",ref draft);
        }

        /// <summary>
        /// Gets the month mask for datalog operations.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetMonthlyDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("MonthlyDatalog",draft,ref draftElem);
            if(GetMonthlyDatalog(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets group number of the targeted module: normaly all sensor will have DefaultGroup number (0xE017).
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetGroupNumber(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"GroupNumber"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"GroupNumber",ref draft);
        }

        /// <summary>
        /// Gets group number of the targeted module: normaly all sensor will have DefaultGroup number (0xE017).
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetGroupNumber(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("GroupNumber",draft,ref draftElem);
            if(GetGroupNumber(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets battery consumption counter in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetBatteryLifeCounter(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"BatteryLifeCounter"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"BatteryLifeCounter",ref draft);
        }

        /// <summary>
        /// Gets battery consumption counter in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetBatteryLifeCounter(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("BatteryLifeCounter",draft,ref draftElem);
            if(GetBatteryLifeCounter(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets asynchronous wake-up enable status.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetWakeUp(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"WakeUp"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"WakeUp",ref draft);
        }

        /// <summary>
        /// Gets asynchronous wake-up enable status.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetWakeUp(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("WakeUp",draft,ref draftElem);
            if(GetWakeUp(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the operation modes description of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetOperationModes(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"OperationModes"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"OperationModes",ref draft);
        }

        /// <summary>
        /// Gets the operation modes description of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetOperationModes(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("OperationModes",draft,ref draftElem);
            if(GetOperationModes(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the status of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetStatus(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Status"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"Status",ref draft);
        }

        /// <summary>
        /// Gets the status of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetStatus(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("Status",draft,ref draftElem);
            if(GetStatus(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the last battery reset date.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"BatteryLifeDate"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"BatteryLifeDate",ref draft);
        }

        /// <summary>
        /// Gets the last battery reset date.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("BatteryLifeDate",draft,ref draftElem);
            if(GetBatteryLifeDate(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets alarm configuration for threshold alarm of selected fill sensor.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetAlarmConfiguration(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"AlarmConfiguration"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"AlarmConfiguration",ref draft);
        }

        /// <summary>
        /// Gets alarm configuration for threshold alarm of selected fill sensor.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("AlarmConfiguration",draft,ref draftElem);
            if(GetAlarmConfiguration(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Gets the last date sensor default detection.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool GetSensorDefaultDate(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"SensorDefaultDate"))
            {
                return false;
            }
            return Lan.Get(address,repeater,"SensorDefaultDate",ref draft);
        }

        /// <summary>
        /// Gets the last date sensor default detection.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool GetSensorDefaultDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            GetDraftFromString("SensorDefaultDate",draft,ref draftElem);
            if(GetSensorDefaultDate(address,repeater,ref draftElem))
            {
                error=null;
                draft=draftElem.OuterXml;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }
        #endregion //METHODS : COMMON READING API

        #region METHODS : COMMON WRITING API
        /// <summary>
        /// Generic method to acces a Set method with already formated input parameters.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="id">name of the targeted method.</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool Set(string address, string repeater, string id, ref XmlElement draft)
        {
            // For an unknown id, a null draft gets an element named after the full id, including
            // the "Set" prefix.
            if(!CheckParameters(ref address,ref draft,id))
            {
                return false;
            }
            // Matching is exact and case-sensitive. The "Set" or "Reset" prefix is required here,
            // unlike in Get.
            if(id.Equals("SetDate"))
            {
                return SetDate(address,repeater,ref draft);
            }
            else if(id.Equals("SetHighLevelSensor"))
            {
                return SetHighLevelSensor(address,repeater,ref draft);
            }
            else if(id.Equals("SetLowLevelSensor"))
            {
                return SetLowLevelSensor(address,repeater,ref draft);
            }
            else if(id.Equals("SetDatalogPeriod"))
            {
                return SetDatalogPeriod(address,repeater,ref draft);
            }
            else if(id.Equals("SetWeeklyDatalog"))
            {
                return SetWeeklyDatalog(address,repeater,ref draft);
            }
            else if(id.Equals("SetMonthlyDatalog"))
            {
                return SetMonthlyDatalog(address,repeater,ref draft);
            }
            else if(id.Equals("SetGroupNumber"))
            {
                return SetGroupNumber(address,repeater,ref draft);
            }
            else if(id.Equals("SetWakeUp"))
            {
                return SetWakeUp(address,repeater,ref draft);
            }
            else if(id.Equals("SetOperationModes"))
            {
                return SetOperationModes(address,repeater,ref draft);
            }
            else if(id.Equals("SetStatus"))
            {
                return SetStatus(address,repeater,ref draft);
            }
            else if(id.Equals("SetAlarmConfiguration"))
            {
                return SetAlarmConfiguration(address,repeater,ref draft);
            }
            else if(id.Equals("ResetBatteryLifeDate"))
            {
                return ResetBatteryLifeDate(address,repeater,ref draft);
            }
            else if(id.Equals("ResetSensorDefaultDate"))
            {
                return ResetSensorDefaultDate(address,repeater,ref draft);
            }
            // Ids without a dedicated method are handled entirely by the XML description.
            return Lan.Set(address,repeater,id,ref draft);
        }

        /// <summary>
        /// An empty text gives a fresh root element named id. Otherwise the text is parsed under
        /// the WaveTank root and its first node is used, so the text must start with an element.
        /// </summary>
        private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem)
        {
            if(null == draft || draft.Length == 0)
            {
                draftdocument.InnerXml="<"+id+"/>";
                draftElem=(XmlElement)draftdocument.FirstChild;
                return true;
            }
            else
            {
                try
                {
                    // Replaces any draft left in the shared document by a previous call.
                    draftdocument.DocumentElement.InnerXml=draft;
                    draftElem=(XmlElement)draftdocument.DocumentElement.FirstChild;
                    return true;
                }
                catch
                {
                    // On parse failure a blank element named id is returned with an Error, and
                    // false is returned, so the Set wrappers skip the radio exchange.
                    draftdocument.InnerXml="<"+id+"/>";
                    draftElem=(XmlElement)draftdocument.FirstChild;
                    draftElem.SetAttribute("Error",ErrorEnum.COM_InvalidParamValue+"draft element parse error");
                }
                return false;
            }	
        }

        /// <summary>
        /// Sets the date of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetDate(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Date"))
            {
                return false;
            }

            System.DateTime date=System.DateTime.Now;
            string dateStr=draft.GetAttribute("Date");
            // No Date attribute means the module is set to the PC's current local time.
            if(null != dateStr && 0 < dateStr.Length)
            {
                // The form GetDate gives ("dd/MM/yyyy HH:mm") is read as such; any other is parsed
                // with the current culture. A format the culture cannot read throws, and no Error
                // attribute is written.
                if(!System.DateTime.TryParseExact(dateStr,"dd/MM/yyyy HH:mm",null,System.Globalization.DateTimeStyles.None,out date))
                {
                    date=System.DateTime.Parse(dateStr);
                }
            }
            else
            {
                date=System.DateTime.Now;
            }
            dateStr=Lan.encodeDate(date);
            // send radio frame
            string cmd="13"+dateStr;
            string error=null;
            string answer=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            // Any non-null answer counts as success. Its content is not checked.
            if(null != answer)
            {
                return true;
            }
            // an error occured: fill error field
            draft.SetAttribute("Error",error);
            return false;
        }

        /// <summary>
        /// Sets the date of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            // The draft string is not written back by Set wrappers. Only the error text is
            // returned.
            if(GetDraftFromString("SetDate",draft,ref draftElem) &&
                SetDate(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets the level of high sensor in the targeted module in rtd%.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetHighLevelSensor(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"HighLevelSensor"))
            {
                return false;
            }
            // The threshold is given as a percentage. It becomes hex for the radio frame and is
            // restored afterwards.
            string percent=draft.GetAttribute("HighLevelSensor");
            if(null == percent || percent.Length == 0)
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"HighLevelSensor");
                return false;
            }
            string hexa=Lan.percentToHexa(percent);
            if(null == hexa)
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"HighLevelSensor");
                return false;
            }
            // The frame field is 4 hex digits, so a short result such as "3E8" becomes "03E8".
            while(hexa.Length < 4)
            {
                hexa="0"+hexa;
            }
            draft.SetAttribute("HighLevelSensor",hexa);
            bool retour=Lan.Set(address,repeater,"SetHighLevelSensor",ref draft);
            // The caller's percentage is put back even when Set fails, so the draft never keeps
            // the hex form.
            draft.SetAttribute("HighLevelSensor",percent);
            return retour;
        }

        /// <summary>
        /// Sets the level of high sensor in the targeted module in rtd%.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetHighLevelSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("HighLevelSensor",draft,ref draftElem) &&
                SetHighLevelSensor(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets the level of low sensor in the targeted module in %.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetLowLevelSensor(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"LowLevelSensor"))
            {
                return false;
            }
            string percent=draft.GetAttribute("LowLevelSensor");
            if(null == percent || percent.Length == 0)
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"LowLevelSensor");
                return false;
            }
            string hexa=Lan.percentToHexa(percent);
            if(null == hexa)
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"LowLevelSensor");
                return false;
            }
            while(hexa.Length < 4)
            {
                hexa="0"+hexa;
            }
            draft.SetAttribute("LowLevelSensor",hexa);
            bool retour=Lan.Set(address,repeater,"SetLowLevelSensor",ref draft);
            draft.SetAttribute("LowLevelSensor",percent);
            return retour;
        }

        /// <summary>
        /// Sets the level of low sensor in the targeted module in %.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetLowLevelSensor(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("LowLevelSensor",draft,ref draftElem) &&
                SetLowLevelSensor(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets the datalog measures period in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetDatalogPeriod(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"DatalogPeriod"))
            {
                return false;
            }
            string unitStr=draft.GetAttribute("Unit");
            if(null != unitStr && 0 < unitStr.Length)
            {
                string coefStr=draft.GetAttribute("Coef");
                if(null != coefStr && 0 < coefStr.Length)
                {
                    Int16 unitI=Convert.ToInt16(unitStr,10);
                    Int16 coefI=Convert.ToInt16(coefStr,10);
                    // Coef must fit the 6 free bits and be at least 1. Unit is masked to 2 bits,
                    // so out-of-range units wrap silently, for example 5 becomes 1.
                    if(coefI < 1 || coefI > 63)
                    {
                        draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Coef");
                        return false;
                    }
                    // Inverse of GetDatalogPeriod's split. Unit 1 and Coef 10 give 1 + (10 << 2) =
                    // 41.
                    Int16 localPeriod=(Int16)((unitI & 0x03)+((coefI & 0x3f)<<2));
                    draft.SetAttribute("MeasurePeriod",localPeriod.ToString());
                }
                else
                {
                    draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Coef");
                    return false;
                }
            }
            else
            {
                draft.SetAttribute("Error",ErrorEnum.XML_ParamInvalid+"Unit");
                return false;
            }
            bool retour=Lan.Set(address,repeater,"SetDatalogPeriod",ref draft);
            // The intermediate byte is dropped after sending, so the draft again holds only Unit
            // and Coef.
            draft.RemoveAttribute("MeasurePeriod");
            if(retour)
            {
                draft.RemoveAttribute("Address");
            }
            return retour;
        }

        /// <summary>
        /// Sets the datalog measures period in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetDatalogPeriod(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("DatalogPeriod",draft,ref draftElem) &&
                SetDatalogPeriod(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets the week mask fir datalog operation in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetWeeklyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"WeeklyDatalog"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"SetWeeklyDatalog",ref draft);
        }

        /// <summary>
        /// Sets the week mask fir datalog operation in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetWeeklyDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("WeeklyDatalog",draft,ref draftElem) &&
                SetWeeklyDatalog(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets the month mask fir datalog operation in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetMonthlyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"MonthlyDatalog"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"SetMonthlyDatalog",ref draft);
        }

        /// <summary>
        /// Sets the month mask fir datalog operation in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetMonthlyDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("MonthlyDatalog",draft,ref draftElem) &&
                SetMonthlyDatalog(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets the group number of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetGroupNumber(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"GroupNumber"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"SetGroupNumber",ref draft);
        }

        /// <summary>
        /// Sets the group number of the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetGroupNumber(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("GroupNumber",draft,ref draftElem) &&
                SetGroupNumber(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets asynchronous wake-up enable status in the target module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetWakeUp(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"WakeUp"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"SetWakeUp",ref draft);
        }

        /// <summary>
        /// Sets asynchronous wake-up enable status in the target module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetWakeUp(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("WakeUp",draft,ref draftElem) &&
                SetWakeUp(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }


        /// <summary>
        /// Sets the operation modes description in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetOperationModes(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"OperationModes"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"SetOperationModes",ref draft);
        }

        /// <summary>
        /// Sets the operation modes description in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="opMode">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetOperationModes(string address, string repeater, ref string opMode, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("OperationModes",opMode,ref draftElem) &&
                SetOperationModes(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// Sets the status in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetStatus(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"Status"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"SetStatus",ref draft);
        }

        /// <summary>
        /// Sets the status in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="opMode">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetStatus(string address, string repeater, ref string opMode, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("Status",opMode,ref draftElem) &&
                SetStatus(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Sets alarm configuration for threshold alarm of selected fill sensor.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool SetAlarmConfiguration(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"AlarmConfiguration"))
            {
                return false;
            }
            return Lan.Set(address,repeater,"AlarmConfiguration",ref draft);
        }

        /// <summary>
        /// Sets alarm configuration for threshold alarm of selected fill sensor.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool SetAlarmConfiguration(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftElem=null;
            if(GetDraftFromString("AlarmConfiguration",draft,ref draftElem) &&
                SetAlarmConfiguration(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// A null draft is created and named methodID. A non-element draft is rejected without an
        /// Error, since there is nowhere to write it.
        /// </summary>
        private bool CheckParameters(ref string address, ref XmlElement draft, string methodID)
        {
            if(null == draft)
            {
                draft=draftdocument.CreateElement(methodID);
            }
            else
            {
                if(draft.NodeType != XmlNodeType.Element)
                {
                    return false;
                }
            }
            if(null == address || address.Length == 0)
            {
                // Lan.Error records the invalid address on the draft and supplies the return
                // value.
                return Lan.Error(ref draft,ErrorEnum.COM_InvalidAddress);
            }
            return true;
        }

        /// <summary>
        /// Resets battery status in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool ResetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"ResetBatteryLifeDate"))
            {
                return false;
            }

            // send radio frame
            string cmd="11019006000000000000";
            string error=null;
            string retStr=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null == retStr) // an error occured
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets battery status in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool ResetBatteryLifeDate(string address, string repeater, ref string error)
        {
            XmlElement draftElem=null;
            // A null draft is passed on purpose. CheckParameters creates the element that receives
            // any Error.
            if(ResetBatteryLifeDate(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Resets sensor detection in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="draft">Description of the targeted parameters (in XML format).</param>
        /// <returns> true if operation is complete, else returns false and error is written in draft attribut.</returns>
        public bool ResetSensorDefaultDate(string address, string repeater, ref XmlElement draft)
        {
            if(!CheckParameters(ref address,ref draft,"ResetSensorDefaultDate"))
            {
                return false;
            }

            // send radio frame
            string cmd="11019106000000000000";
            string error=null;
            string retStr=Lan.RadioExchange(address,cmd,repeater,m_timeoutFrame,ref error);
            if(null == retStr) // an error occured
            {
                draft.SetAttribute("Error",error);
                return false;
            }
            return true;	
        }

        /// <summary>
        /// Resets sensor detection in the targeted module.
        /// </summary>
        /// <param name="address">address of the targeted module.</param>
        /// <param name="repeater">addresses of repeaters used in the targeted module route (format is repeater1,repeater2,...,repeaterN).</param>
        /// <param name="error">error description if the method returns false.</param>
        /// <returns> true if operation is complete, else returns false.</returns>
        public bool ResetSensorDefaultDate(string address, string repeater, ref string error)
        {
            XmlElement draftElem=null;
            if(ResetSensorDefaultDate(address,repeater,ref draftElem))
            {
                error=null;
                return true;
            }
            // error management
            error=draftElem.GetAttribute("Error");
            return false;
        }
        #endregion //METHODS : COMMON WRITING API

        #region API GENERIC ERROR CODE
        /// <summary>
        /// Generic  error enumeration.
        /// </summary>
        public class ErrorEnum
        {
            public static string XML_InvalidForModule = "invalid method for current module";
            public static string XML_GetInvalid       = "invalid Get method in the XML configuration file : ";
            public static string XML_SetInvalid       = "invalid Set method in the XML configuration file : ";
            public static string XML_ParamInvalid     = "invalid parameter in the XML configuration file : ";	
            public static string XML_ParamLengthInvalid = "invalid parameter length in the XML configuration file : ";	
            public static string XML_GetUndefined     = "Get method not defined in the XML configuration file : ";
            public static string XML_SetUndefined     = "Set method not defined in the XML configuration file : ";
            public static string XML_ParamUndefined   = "parameter not defined in the XML configuration file : ";	
            public static string XML_ParamLengthUndefined = "parameter length not defined in the XML configuration file : ";	

            public static string COM_RadioError       = "radio communication error";
            public static string COM_RS232Error       = "rs232 communication error";
            public static string COM_InvalidParamLength = "invalid parameter length : ";
            public static string COM_InvalidParamValue  = "invalid parameter value : ";
            public static string COM_InvalidAddress     = "invalid address : ";
            public static string COM_InvalidBufferSize  = "invalid buffer size : ";
        }
        #endregion //WaveTank API GENERIC ERROR CODE

    }
}
