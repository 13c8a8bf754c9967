/*
 * Reads and writes parameters of radio meters and modules through a WavePort link, and returns
 * each result as attributes and child elements of an XmlElement draft. Connect sets the shared Lan
 * port, which the typed methods use for every exchange. Init only stores serial settings, and
 * Connect(string, string) applies them when it opens a new port. Get and Set map an id to a typed
 * method, and most typed methods start with CheckParameters, which creates the draft from the
 * shared draftdocument when none is given. A typed method either builds a hex request frame, calls
 * RadioExchange and slices the hex reply at fixed character offsets, or hands the draft to Lan.Get
 * or Lan.Set by entry name. The string overloads parse XML text into that same shared document
 * through GetDraftFromString and return either OuterXml or the Error attribute.
 */
using System;
using System.Xml;

namespace Renvetra
{
	/// <summary>
	/// implémentation d'une class native du protocol WaveFlow
	/// </summary>
    [System.Runtime.InteropServices.GuidAttribute("245A6247-FB8E-4b5c-9A9B-9891AA62B6A8")]
    public class WaveFlow : IWaveFlow
    {
        /// <summary>
        /// Port used for every radio exchange and for every generic Lan.Get, Lan.Set, Lan.Error,
        /// decodeDate and bitsToElement call in this class. It stays null until a Connect overload
        /// assigns it. Close checks for null, but the typed methods dereference it directly, so
        /// they need a prior successful Connect.
        /// </summary>
        protected WavePort Lan = null;
        /// <summary>
        /// Eight-character string. SetIndex pads each hex counter to its length, and places it in
        /// the frame for a missing IndexA or IndexB. A missing one still stops the call before
        /// anything is sent.
        /// </summary>
        string string8F = "FFFFFFFF";
	    /// <summary>
		/// délais d'attente des trames radio en milliseconde
		/// </summary>
        protected int m_timeoutFrame = 6100;
		/// <summary>
		/// document XmlDocument utiliser pour téléverser une description
		/// </summary>
        private XmlDocument draftdocument = null;
	    
		/// <summary>
		/// vitesse de transmission du port serie
		/// </summary>
        private int m_baudrate = 9600;
	    /// <summary>
		/// nombre de bits de donnée serie : doit être 8
		/// </summary>
		private short m_databits = 8;
	    /// <summary>
		/// type de control de parité : aucun par défaut
		/// </summary>
        private short m_parity = 0;	// NOPARITY
	    /// <summary>
		/// nombre de bit de stop
		/// </summary>
        private short m_stopbit = 1;	// ONESTOPBIT
	    /// <summary>
		/// mask de configuration du port COM
		/// </summary>
        private int m_dcbMask = 0x8504;
		
		/// <summary>
		/// initialise de protocol
		/// </summary>
		public WaveFlow()
		{
            // The constructor gives the shared document an xml processing instruction and an empty
            // Waveflow root. Drafts created through CreateElement are owned by this document but
            // are not appended to it. Only GetDraftFromString places caller XML inside the root.
            draftdocument = new XmlDocument();

            //Creación del nodo.
            XmlProcessingInstruction nodoXML;
            nodoXML = draftdocument.CreateProcessingInstruction("xml", "version='1.0'");

            //Asignación del nodo al documento.
            draftdocument.AppendChild(nodoXML);

            //Creación del elemento raiz <Waveflow>
            XmlElement raiz;
            // GetDraftFromString later parses non-empty caller text into this root through
            // DocumentElement.InnerXml. An empty or unparsable draft string instead replaces the
            // whole document, root included, with a bare element named after the id.
            raiz = draftdocument.CreateElement("Waveflow");

            //Asignación del elemento raiz al documento.
            draftdocument.AppendChild(raiz);
		}

		/// <summary>
		/// configuration du port COM
		/// </summary>
		/// <param name="baudrate">rate of transmission</param>
		public bool Init( int baudrate, short dataBits, short parity, short stopbit, int dcbMask)
		{
			// Only stores the five serial values (defaults 9600, 8, 0, 1 and 0x8504); nothing is
			// validated or opened, and the result is always true. The values take effect at the
			// next Connect(string, string), so Init must be called before that Connect for
			// non-default settings. The other Connect overloads never use them.
			m_baudrate = baudrate;
			m_databits = dataBits;
			m_parity = parity;
			m_stopbit = stopbit;
			m_dcbMask = dcbMask;
			return true;
		}

        /// <summary>
        /// Connexion au port Lan avec un fichier de configuration
        /// </summary>
        /// <param name="thisLan">port Lan defini par l'utilisateur</param>
        /// <param name="configXml">nom du fichier de configuration xml</param>
        public bool Connect(IWavePort thisLan, string configXml)
        {
            // A null port returns false and leaves any previously assigned Lan in place.
            if (thisLan == null)
                return false;

            // The cast requires the concrete WavePort class. Any other IWavePort implementation
            // throws InvalidCastException here rather than making the method return false.
            this.Lan = (WavePort)thisLan;
            string fichierXml = "waveflow.xml";

            // A null or empty configXml keeps the default file name "waveflow.xml". The name is
            // passed to SwitchConfiguration, and that call's result becomes the result of Connect.
            if (configXml != null && configXml.Length > 0)
                fichierXml = configXml;

            return this.Lan.SwitchConfiguration(fichierXml);
        }

        /// <summary>
        /// Connexion au port Lan
        /// </summary>
        /// <param name="thisLan">port Lan defini par l'utilisateur</param>
        public bool Connect(IWavePort thisLan)
        {
            if (thisLan == null)
                return false;

            // The same cast rule applies as in the overload above, but no configuration switch is
            // made. The port is stored and true is returned without any exchange.
            this.Lan = (WavePort)thisLan;
            return true;
        }

		/// <summary>
		/// connection au port COM specifier, charge un fichier de configuration dans le repertoire de l'application :
        /// le fichier de configuration est le fichier "waveflow.xml"
        /// </summary>
        /// <param name="curDirectory">repertoire courant : accepte aussi un nom de fichier de configuration .XML</param>
		/// <param name="comName">nom du port COM</param>
		/// <returns>IWavePort : retourne le port Lan ouvert ou NULL en cas d'erreur</returns>
        public IWavePort Connect(string curDirectory, string comName)
        {
			// Builds the configuration path from curDirectory, checks that the file exists, then
			// opens a new WavePort with the settings stored by Init.
			string directory = null;

			// Empty input gives "waveflow.xml" relative to the working directory. Text that
			// contains "xml" in any case after its first character is used as a file name, so
			// "cfg.XML" is kept as given. Any other text is treated as a directory and
			// "waveflow.xml" is appended, with a backslash added unless the text already ends in a
			// backslash or slash. For example, "C:\app" becomes "C:\app\waveflow.xml". A name
			// starting with "xml" has IndexOf 0 and is therefore treated as a directory.
			if( curDirectory == null || curDirectory.Length == 0)
				directory = "waveflow.xml";
			else
				if( curDirectory.ToLower().IndexOf("xml") > 0)
					directory = curDirectory;
				else
					if( curDirectory[curDirectory.Length-1].Equals('\\') ||  curDirectory[curDirectory.Length-1].Equals('/'))
						directory = curDirectory + "waveflow.xml";
					else
						directory = curDirectory + "\\waveflow.xml";


			// A missing file returns null before any port is created, so Lan keeps whatever value
			// it had.
			if( ! System.IO.File.Exists(directory))
				return null;


			// Lan is replaced before Init runs. If Init fails, null is returned but the new port
			// stays in Lan.
			this.Lan = new WavePort(directory, comName);
			// Uses the serial settings stored by Init, or the field defaults if Init was never
			// called.
			if(Lan.Init(m_baudrate, m_databits, m_parity, m_stopbit, m_dcbMask) )
				return Lan;

			return null;
		}
        /// <summary>
        /// Fermeture du port Lan
        /// </summary>
        public void Close()
        {
            // Does nothing before a port has been assigned. Lan is not cleared afterwards, so
            // later typed calls still reach the closed port object.
            if (null != Lan)
                Lan.Close();
        }
        /// <summary>
        /// Recuperation des données sur le compteur/module
        /// </summary>
        /// <param name="address">adresse du compteur/module</param>
        /// <param name="repeater">adresse du répeteur (NULL si pas de répeteur)</param>
        /// <param name="id">nom de la variable à récuperer</param>
        /// <param name="draft">Element XML contenant les données</param>
        /// <returns>True si succès</returns>
        public bool Get(string address, string repeater, string id, ref XmlElement draft)
        {
            // The "get" prefix is searched in a lowercased copy but removed from the original id.
            // "GetRSSI", "getRSSI" and "GETRSSI" therefore all become "RSSI". The comparisons
            // below are case-sensitive, so "rssi" without a prefix matches no branch and falls
            // through to the generic path.
            string shortId = id.ToLower();
            int i = shortId.IndexOf("get");

            if (i == 0)
                shortId = id.Substring(3);
            else
                shortId = id;

            // Each branch passes draft by ref. A typed method that receives null creates the
            // element through CheckParameters, and that element is what the caller gets back.
            bool retValue = false;

            if (shortId.Equals("RSSI"))
                retValue = GetRSSI(address, repeater, ref draft);
            else if (shortId.Equals("Firmware"))
                retValue = GetFirmware(address, repeater, ref draft);
            else if (shortId.Equals("Date"))
                retValue = GetDate(address, repeater, ref draft);
            else if (shortId.Equals("Index"))
                retValue = GetIndex(address, repeater, ref draft);
            else if (shortId.Equals("GlobalIndex"))
                return GetGlobalIndex( address, repeater, ref draft);
            else if (shortId.Equals("Datalog"))
                retValue = GetDatalog(address, repeater, ref draft);
            else if (shortId.Equals("ExtendedDatalog"))
                retValue = GetExtendedDatalog(address, repeater, ref draft);
            else if (shortId.Equals("ExtendedIndex"))
                retValue = GetExtendedIndex(address, repeater, ref draft);
            else if (shortId.Equals("PulseWeight"))
                retValue = GetPulseWeight(address, repeater, ref draft);
            else if (shortId.Equals("FourInputsPulseWeight"))
                retValue = GetFourInputsPulseWeight(address, repeater, ref draft);
            else if (shortId.Equals("DatalogPeriod"))
                retValue = GetDatalogPeriod(address, repeater, ref draft);
            else if (shortId.Equals("WeeklyDatalog"))
                retValue = GetWeeklyDatalog(address, repeater, ref draft);
            else if (shortId.Equals("MonthlyDatalog"))
                retValue = GetMonthlyDatalog(address, repeater, ref draft);
            else if (shortId.Equals("GroupNumberFlowmeter") || shortId.Equals("GroupNumber"))
                retValue = GetGroupNumber(address, repeater, ref draft);
            else if (shortId.Equals("LowLeakFlowmeter") || shortId.Equals("LowLeak"))
                retValue = GetLowLeak(address, repeater, ref draft);
            else if (shortId.Equals("HighLeakFlowmeter")  || shortId.Equals("HighLeak"))
                retValue = GetHighLeak(address, repeater, ref draft);
            else if (shortId.Equals("FourInputsLowLeak"))
                retValue = GetFourInputsLowLeak(address, repeater, ref draft);
            else if (shortId.Equals("FourInputsHighLeak"))
                retValue = GetFourInputsHighLeak(address, repeater, ref draft);
            else if (shortId.Equals("LeakEvents"))
                retValue = GetLeakEvents(address, repeater, ref draft);
            else if (shortId.Equals("ReverseLeakEvents"))
                retValue = GetReverseLeakEvents(address, repeater, ref draft);
            else if (shortId.Equals("BatteryLifeCounter"))
                retValue = GetBatteryLifeCounter(address, repeater, ref draft);
            else if ( shortId.Equals("WakeUp") || shortId.Equals("WakeUpFlowmeter"))
                retValue = GetWakeUp(address, repeater, ref draft);
            else if (shortId.Equals("OperationModes"))
                retValue = GetOperationModes(address, repeater, ref draft);
            else if (shortId.Equals("ExtendedOperationModes"))
                retValue = GetExtendedOperationModes(address, repeater, ref draft);
            else if (shortId.Equals("Status"))
                retValue = GetStatus(address, repeater, ref draft);
            else if (shortId.Equals("BatteryLifeDate"))
                retValue = GetBatteryLifeDate(address, repeater, ref draft);
            else if (shortId.Equals("WireCutDate"))
                retValue = GetWireCutDate(address, repeater, ref draft);
            else if (shortId.Equals("FourInputsWireCutDate"))
                retValue = GetFourInputsWireCutDate(address, repeater, ref draft);
            else if (shortId.Equals("ReedDefaultDate"))
                retValue = GetReedDefaultDate(address, repeater, ref draft);
            else if (shortId.Equals("ReverseHighLeak"))
                retValue = GetReverseHighLeak(address, repeater, ref draft);
            else if (shortId.Equals("SpecialReverseHighLeak"))
                retValue = GetSpecialReverseHighLeak(address, repeater, ref draft);
            else if (shortId.Equals("AlarmConfiguration"))
                retValue = GetAlarmConfiguration(address, repeater, ref draft);
            else if (shortId.Equals("InternalRSSI"))
                retValue = GetInternalRSSI(address, repeater, ref draft);
            else if (shortId.Equals("SVState"))
                retValue = GetSVState(address, repeater, ref draft);
            else
            {
                // Ids without a typed handler go to the port's generic Get with the original id,
                // prefix included. The draft is created on demand and named after the stripped id.
                if (draft == null)
                    draft = draftdocument.CreateElement(shortId);

                // The missing attribute records the id that had no typed handler. The cleanup
                // below does not remove it, so it stays on the returned draft.
                draft.SetAttribute("missing", id);
                retValue = Lan.Get(address, repeater, id, ref draft);
            }

            // Cleanup runs only on success, so a failed draft keeps whatever Address, Send and
            // Receive attributes were set during the exchange.
            if (retValue)
            {
                // Removes the exchange attributes from a successful draft;
                // XmlElement.RemoveAttribute ignores names that are not present.
                draft.RemoveAttribute("Address");
                draft.RemoveAttribute("Send");
                draft.RemoveAttribute("Receive");

                // effacer les noeuds <data />

                for (XmlElement node = (XmlElement)Serial.SelectSingleNode(draft, "//data"); node != null; node = (XmlElement)Serial.SelectSingleNode(draft, "//data"))
                {
                    // Removes each data element the lookup returns. The lookup runs again after
                    // every removal, and the loop ends once it returns null.
                    draft.RemoveChild(node);
                }
            }

            return retValue;
        }
        
        /// <summary>
        /// Recuperation du RSSI l'adresse radio spécifié, création d'une description vide achemin si nécessaire
        /// </summary>
        /// <param name="address">adresse du module</param>
        /// <param name="repeater">adresse du répeteur ou NULL si pas de repeteur</param>
        /// <param name="draft">element XML contenant le résultat de l'opération</param>
        /// <returns>True si succès, la valeur du RSSI est placée dans l'attribut RSSI</returns>
        public bool GetRSSI(string address, string repeater, ref XmlElement draft)
        {
            // CheckParameters may replace a null draft with a new element named RSSI. This is why
            // draft is passed by ref through every typed method and the dispatcher.
            if (!CheckParameters( address,  ref draft, "RSSI" ) )
                return false;

            string error = null;
            // The request frame is the fixed text "20". RadioExchange returns the reply as hex
            // text, or null with error filled in.
            string send = "20";
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            // On a null reply the request is kept in Send next to the port's Error text.
            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                draft.SetAttribute("Send", send);
                draft.SetAttribute("Receive", receive);
                return false;
            }
            else
            {
                // The RSSI is the reply's third byte, so at least six hex characters are required.
                if (receive.Length < 6)
                {
                    return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamLength + "response", 1);
                }

                // Characters 4-5 are parsed as hex, so a reply whose third byte is "1E" gives RSSI
                // 30. Int16 keeps the whole 0-255 range positive.
                Int16 rssi = Convert.ToInt16(receive.Substring(4, 2), 16);
                draft.SetAttribute("RSSI", rssi.ToString());
                // Clears Send and Receive, which an earlier failed call on the same draft may have
                // left behind.
                draft.RemoveAttribute("Send");
                draft.RemoveAttribute("Receive");
                return true;
            }
        }

        /// <summary>
        /// Recuperation du firmware du module
        /// </summary>
        public bool GetFirmware(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref draft, "Firmware" ) )
                return false;

            // Flowmeters, identified from the address by IsFlowMeter, get a longer request frame.
            // The same test is repeated below to choose how the reply is read.
            string send = "28";
            if (IsFlowMeter(address))
                send = "1001A101";

            string error=null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive != null)
            {
                // The version starts at character 8. Other modules give four hex characters.
                // Flowmeters give one byte, prefixed with "00" so both forms have four characters;
                // for example, a flowmeter byte "07" becomes "0007".
                string ver = null;
                if (IsFlowMeter(address))
                {
                    ver = "00";
                    ver += receive.Substring(8, 2);
                }
                else
                    ver = receive.Substring(8, 4);

                draft.SetAttribute("Firmware", ver);
                return true;
            }

            // On a null reply Error holds the port's text, and any Send or Receive left from
            // earlier is removed. GetRSSI instead records Send on failure.
            draft.SetAttribute("Error", error);

            draft.RemoveAttribute("Send");
            draft.RemoveAttribute("Receive");

            return false;
        }

        /// <summary>
        /// recuperation du RSSI ineterne
        /// </summary>
        public bool GetInternalRSSI(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref draft, "InternalRSSI" ) )
                return false;

            // Only flowmeter addresses are accepted. Any other address gets XML_InvalidForModule
            // without any radio traffic.
            if (!IsFlowMeter(address))
            {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }

            string send = "1001A501";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            // A null reply and an empty reply are both failures and report the port's error text.
            if (receive == null || receive.Length == 0)
            {
                draft.SetAttribute("Error", error);
                return false;
            }
            // The value is the fifth byte, at characters 8-9, so a reply shorter than ten
            // characters is reported as COM_RadioError.
            if (receive.Length < 10)
            {
                draft.SetAttribute("Error", ErrorEnum.COM_RadioError);
                return false;
            }

            // Parsed as unsigned hex into Int16, so "FF" gives 255 rather than a negative value.
            Int16 intRSSI = Convert.ToInt16(receive.Substring(8, 2), 16);
            draft.SetAttribute("InternalRSSI", intRSSI.ToString());

            return true;
        }

        /// <summary>
        /// recuperation de la date sur le compteur
        /// </summary>
        /// <param name="address">numéro de serie maté du compteur</param>
        /// <param name="draft">element XML contenant le résultat de l'opération</param>
        /// <returns>True si succès, la date est placée dans l'attribut Date sous la forme "jj/mm/aaaa hh:mm"</returns>
        public bool GetDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref draft, "Date" ) )
                return false;

            // Request frame "12". On a null reply Send keeps it next to Error.
            string send = "12";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                draft.SetAttribute("Send", send);
                draft.SetAttribute("Receive", receive);

                return false;
            }

            // Only the starting value of the ref argument. The Date attributes are written only
            // when decodeDate reports success.
            DateTime date = DateTime.Now;

            // The reply needs its first byte plus six date bytes, which is 14 hex characters. The
            // twelve characters after the first byte go to decodeDate.
            if (receive.Length < 14)
            {
                return Lan.Error(ref draft, ErrorEnum.COM_RadioError, 1);
            }

            // recupere le champ date
            string dateA = receive.Substring(2, 12);
            // decodeDate fills num, and it is written out as DayNumber.
            Int16 num = -1;

            // on decode le dateweek
            if (Lan.decodeDate(dateA, ref date, ref num))
            {
                // In a .NET format string, "/" is replaced by the current culture's date
                // separator. SetDate parses the same pattern with the current culture, so on the
                // same machine a value from GetDate parses back in SetDate.
                draft.SetAttribute("Date", date.ToString("dd/MM/yyyy HH:mm"));
                draft.SetAttribute("DayOfWeek", date.DayOfWeek.ToString());
                draft.SetAttribute("DayNumber", num.ToString());
                return true;
            }

            // A date that decodeDate rejects ends with Error "invalid parameter value : Date".
            draft.SetAttribute("Error",ErrorEnum.COM_InvalidParamValue + "Date");
            return false;
        }

        /// <summary>
        /// récupére les index d'on compteur ou module
        /// </summary>
        public bool GetIndex(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref draft, "Index" ) )
                return false;

            // Request frame "01". The reply is read as: mode byte at characters 2-3, status byte
            // at 4-5, then up to four 8-character hex counters at 6, 14, 22 and 30.
            string send = "01";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                draft.SetAttribute("Send", "01");
                draft.SetAttribute("Receive", receive);
                return false;
            }

            // An empty reply skips all parsing and the method still returns true with nothing
            // added.
            if (receive != null && receive.Length > 0)
            {
                // Each Lan.Error call here passes a stage number from 1 to 6, which tells which
                // length check failed.
                if (receive.Length < 4)
                {
                    return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 1);
                }

                // The OpMode child is appended before bitsToElement fills it from the byte with
                // the "01" selector. The status byte below uses the "20" selector.
                Int16 opmodeByte = Convert.ToInt16(receive.Substring(2, 2), 16);

                XmlElement opmodeN = draft.OwnerDocument.CreateElement("OpMode");
                opmodeN = (XmlElement)draft.AppendChild(opmodeN);

                // Status and counters are read only after bitsToElement accepts the mode byte, and
                // counters only after it accepts the status byte. Otherwise control drops to the
                // final return with only the children added so far.
                if (Lan.bitsToElement(opmodeByte, ref opmodeN, "01"))
                {
                    XmlElement statusN = draft.OwnerDocument.CreateElement("Status");
                    statusN = (XmlElement)draft.AppendChild(statusN);

                    // This check needs six characters for the status byte. Only a reply of four or
                    // five characters reaches it and fails.
                    if (receive.Length < (2 + 2 + 2))
                    {
                        return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 2);
                    }

                    Int16 statusByte = Convert.ToInt16(receive.Substring(4, 2), 16);

                    if (Lan.bitsToElement(statusByte, ref statusN, "20"))
                    {
                        // Once status is decoded, IndexA is required, which makes 14 characters in
                        // all.
                        if (receive.Length < (6 + 8))
                        {
                            return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 3);
                        }

                        // lecture de l'index A
                        string IndexA = receive.Substring(6, 8);
                        // Each hex counter is rewritten as decimal text, so "000003E8" becomes
                        // "1000". Int64 holds the full unsigned 32-bit range of eight hex digits.
                        Int64 indexInt64 = Convert.ToInt64(IndexA, 16);
                        string indexString = Convert.ToString(indexInt64, 10);
                        draft.SetAttribute("IndexA", indexString);

                        // The remaining counters are optional and depend on reply length. A reply
                        // of exactly 14, 22, 30 or 38 characters gives one to four counters. A
                        // length in between, such as 18, passes this test, fails the next one and
                        // reports stage 4.
                        if (receive.Length > (6 + 8))
                        {
                            if (receive.Length < (14 + 8))
                            {
                                return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 4);
                            }

                            // lecture de l'index B
                            string IndexB = receive.Substring(14, 8);
                            indexInt64 = Convert.ToInt64(IndexB, 16);
                            indexString = Convert.ToString(indexInt64, 10);
                            draft.SetAttribute("IndexB", indexString);

                            if (receive.Length > (14 + 8))
                            {
                                if (receive.Length < (22 + 8))
                                {
                                    return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 5);
                                }

                                // lecture de l'index C
                                string IndexC = receive.Substring(22, 8);
                                indexInt64 = Convert.ToInt64(IndexC, 16);
                                indexString = Convert.ToString(indexInt64, 10);
                                draft.SetAttribute("IndexC", indexString);

                                if (receive.Length > (22 + 8))
                                {
                                    if (receive.Length < (30 + 8))
                                    {
                                        return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 6);
                                    }

                                    // lecture de l'index D
                                    string IndexD = receive.Substring(30, 8);
                                    indexInt64 = Convert.ToInt64(IndexD, 16);
                                    indexString = Convert.ToString(indexInt64, 10);
                                    draft.SetAttribute("IndexD", indexString);
                                }
                            }
                        }
                    }
                }
            }
            return true;

        }
        /// <summary>
        /// récupére les index d'on compteur ou module l'adressage est global
        /// </summary>
        public bool GetGlobalIndex(string address, string repeater, ref XmlElement draft)
        {
            // Same reply layout as GetIndex, but all four counters are required, and the mode and
            // status bytes are decoded only after the counters.
            if (!CheckParameters( address,  ref draft, "GlobalIndex" ) )
                return false;

            bool retValue = true;

            // Flowmeter addresses are rejected before any radio traffic.
            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }

            string error = null;
            // Request frame "05". On a null reply only Error is set; no Send attribute is kept.
            string send = "05";
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

            // Fourteen characters cover the first byte, the mode and status bytes, and IndexA. The
            // later checks require 22, 30 and 38 characters.
            if (receive.Length < (2 + 4 + 8))
            {
                return Lan.Error(ref draft, ErrorEnum.COM_RadioError, 1);
            }

            // lecture de l'index A
            string indexHex = receive.Substring(6, 8);
            Int64 indexInt64 = Convert.ToInt64(indexHex, 16);
            draft.SetAttribute("IndexA", Convert.ToString(indexInt64, 10));

            // Counters already written stay on the draft when a later length check fails. A
            // partial draft can therefore carry IndexA, or A to C, next to the error.
            if (receive.Length < 22)
            {
                return Lan.Error(ref draft, ErrorEnum.COM_RadioError, 2);
            }

            // lecture de l'index B
            indexHex = receive.Substring(14, 8);
            indexInt64 = Convert.ToInt64(indexHex, 16);
            draft.SetAttribute("IndexB", Convert.ToString(indexInt64, 10));

            if (receive.Length < (22 + 8))
            {
                return Lan.Error(ref draft, ErrorEnum.COM_RadioError, 3);
            }

            // lecture de l'index C
            indexHex = receive.Substring(22, 8);
            indexInt64 = Convert.ToInt64(indexHex, 16);
            draft.SetAttribute("IndexC", Convert.ToString(indexInt64, 10));

            if (receive.Length < (30 + 8))
            {
                return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamLength + "response"), 4);
            }

            // lecture de l'index D
            indexHex = receive.Substring(30, 8);
            indexInt64 = Convert.ToInt64(indexHex, 16);
            draft.SetAttribute("IndexD", Convert.ToString(indexInt64, 10));

            // lecture de l'octet d'OperationModes
            Int16 opmodeByte = Convert.ToInt16(receive.Substring(2, 2), 16);
            // A rejected mode byte sets Error and retValue false but does not stop the status byte
            // from being decoded. If both fail, the status message overwrites the mode message in
            // Error.
            XmlElement opmodeN = draft.OwnerDocument.CreateElement("OpMode");
            opmodeN = (XmlElement)draft.AppendChild(opmodeN);
            if (!Lan.bitsToElement(opmodeByte, ref opmodeN, "01"))
            {
                retValue = false;
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "OpMode byte");
            }

            // lecture de l'octet de status
            Int16 statusByte = Convert.ToInt16(receive.Substring(4, 2), 16);
            XmlElement statusN = draft.OwnerDocument.CreateElement("Status");
            statusN = (XmlElement)draft.AppendChild(statusN);
            if (!Lan.bitsToElement(statusByte, ref statusN, "20"))
            {
                retValue = false;
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Status byte");
            }

            return retValue;
        }
        /// <summary>
        /// recupére le datalog du compteur ou module
        /// </summary>
        public bool GetDatalog(string address, string repeater, ref XmlElement draft)
        {
            // Reads the 24-slot datalog and splits the slots between counters A and B according to
            // the decoded number of counters.
            if (!CheckParameters( address,  ref  draft, "Datalog" ) )
                return false;
            
            string error = null;

            // Request frame "03". The reply holds the mode byte at 2-3, status at 4-5, 24
            // eight-character slots from 6 to 197, six date bytes at 198-209 and a period byte at
            // 210-211: 212 characters in all.
            string send = "03";
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);
            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

            // Here status is decoded before the mode byte. Either failure sets Error and retValue
            // false, but parsing continues.
            bool retValue = true;

            // lecture de l'octet status
            Int16 statusByte = Convert.ToInt16(receive.Substring(4, 2), 16);
            XmlElement statusN = draft.OwnerDocument.CreateElement("Status");
            statusN = (XmlElement)draft.AppendChild(statusN);
            if (!Lan.bitsToElement( statusByte, ref statusN, "20"))
            {
                retValue = false;
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Status Byte");
            }

            // lecture de l'octet de OperationMode
            Int16 opmodeByte = Convert.ToInt16(receive.Substring(2, 2), 16);
            XmlElement opmodeN = draft.OwnerDocument.CreateElement("OpMode");
            opmodeN = (XmlElement)draft.AppendChild(opmodeN);
            if (!Lan.bitsToElement( opmodeByte, ref opmodeN, "01"))
            {
                retValue = false;
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "OpMode Byte");
            }

            // Slot i starts at 6 + 8*i. The split is driven by the NbCounters attribute read from
            // the decoded OpMode element. If that attribute is missing or outside 1-4,
            // GetAttribute returns an empty string and no slot is written.
            long pos = 6;

            // un seul index
            if (opmodeN.GetAttribute("NbCounters") == "1")
            {
                // With one counter, all 24 slots become IndexA0 to IndexA23.
                for (long i = 0; i < 24; i++)
                {
                    string IndexA = receive.Substring((int)(pos + (8 * i)), 8);
                    long IndexAInt64 = Convert.ToInt64(IndexA, 16);
                    draft.SetAttribute("IndexA" + Convert.ToString(i, 10), Convert.ToString(IndexAInt64, 10));
                }
            }
            // deux index
            else if (opmodeN.GetAttribute("NbCounters") == "2" || opmodeN.GetAttribute("NbCounters") == "3" || opmodeN.GetAttribute("NbCounters") == "4")
            {
                // With two to four counters, slots 0-11 become IndexA0-11 and slots 12-23 become
                // IndexB0-11. For example, slot 12 starts at 6 + 96 = 102 and becomes IndexB0.
                for (long i = 0; i < 12; i++)
                {
                    string IndexA = receive.Substring((int)(pos + (8 * i)), 8);
                    long IndexAInt64 = Convert.ToInt64(IndexA, 16);
                    draft.SetAttribute("IndexA" + Convert.ToString(i, 10), Convert.ToString(IndexAInt64, 10));
                }
                for (long i = 12; i < 24; i++)
                {
                    string IndexB = receive.Substring((int)(pos + (8 * i)), 8);
                    long IndexBInt64 = Convert.ToInt64(IndexB, 16);
                    draft.SetAttribute("IndexB" + Convert.ToString(i - 12, 10), Convert.ToString(IndexBInt64, 10));
                }
            }

            // Only a reply of at least 212 characters gets its date and period decoded. A shorter
            // reply ends with COM_RadioError and false.
            if (receive.Length >= (198 + 12 + 2))
            {
                // DateTime.Now is only the starting value passed by ref to decodeDate.
                DateTime dateWeek = DateTime.Now;
                string dateA = receive.Substring(198, 12);
                Int16 num = 0;

                // recupération du coef et de l'unit du timer de mesure
                int nCoef = Convert.ToInt32(receive.Substring(210, 2), 16);

                // on decode le dateweek
                if (!dateA.ToUpper().Equals("FFFFFFFFFFFF") && Lan.decodeDate(dateA, ref dateWeek, ref num))
                {
                    // An all-F date field is treated as absent and fails the call. MeasurePeriod
                    // is the raw period byte in decimal and is written only together with a valid
                    // date.
                    draft.SetAttribute("Date", dateWeek.ToString("dd/MM/yyyy HH:mm"));
                    draft.SetAttribute("DayOfWeek", dateWeek.DayOfWeek.ToString());
                    draft.SetAttribute("DayNumber", num.ToString());
                    draft.SetAttribute("MeasurePeriod", nCoef.ToString());
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                    return false;
                }

                return retValue;
            }
            draft.SetAttribute("Error", ErrorEnum.COM_RadioError);
            return false;
        }


        /// <summary>
        /// String form of GetDatalog. The result of GetDraftFromString is ignored, so a parse error
        /// still leads to a radio call on the fresh Datalog element it made. On success the filled
        /// draft's OuterXml is returned; otherwise the Error attribute is returned.
        /// </summary>
        public bool GetDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("Datalog", draft, ref draftE);

            if (GetDatalog(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// récupére le datalog etendu du module
        /// </summary>
        public bool GetExtendedDatalog(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ExtendedDatalog" ) )
                return false;

            string error = null;

            // Request frame "07". The reply uses GetDatalog's offsets, but its 24 slots feed
            // counters C and D, and only the six date bytes follow them, so 210 characters are
            // enough.
            string send = "07";
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);
            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

            // Unlike GetDatalog, the mode byte is decoded before status here. Either failure still
            // lets parsing continue.
            bool retValue = true;

            // lecture de l'octet de OperationMode
            Int16 opmodeByte = Convert.ToInt16(receive.Substring(2, 2), 16);
            XmlElement opmodeN = draft.OwnerDocument.CreateElement("OpMode");
            opmodeN = (XmlElement)draft.AppendChild(opmodeN);
            if (!Lan.bitsToElement(opmodeByte, ref opmodeN, "01"))
            {
                retValue = false;
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "OpMode Byte");
            }

            // lecture de l'octet status
            Int16 statusByte = Convert.ToInt16(receive.Substring(4, 2), 16);
            XmlElement statusN = draft.OwnerDocument.CreateElement("Status");
            statusN = (XmlElement)draft.AppendChild(statusN);
            if (!Lan.bitsToElement( statusByte, ref statusN, "20"))
            {
                retValue = false;
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Status Byte");
            }

            long pos = 6;

            // trois compteurs : index C
            if (opmodeN.GetAttribute("NbCounters") == "3")
            {
                // With three counters, the slots become IndexC0 to IndexC23. Each slot is
                // length-checked first, and its number is passed to Lan.Error as the stage.
                for (long i = 0; i < 24; i++)
                {
                    if (receive.Length < (pos + (8 * i)) + 8)
                    {
                        return Lan.Error(ref draft, ErrorEnum.COM_RadioError, (short)i);
                    }
                    string IndexC = receive.Substring((int)(pos + (8 * i)), 8);
                    long IndexCInt64 = Convert.ToInt64(IndexC, 16);
                    draft.SetAttribute("IndexC" + Convert.ToString(i, 10), Convert.ToString(IndexCInt64, 10));
                }
            }
            // quatre compteurs : index C et D
            else if (opmodeN.GetAttribute("NbCounters") == "4")
            {
                // With four counters, slots 0-11 give IndexC0-11 and slots 12-23 give IndexD0-11
                // (slot number minus 12). Any other NbCounters value returns through Lan.Error.
                for (long i = 0; i < 12; i++)
                {
                    if (receive.Length < (pos + (8 * i)) + 8)
                    {
                        return Lan.Error(ref draft, ErrorEnum.COM_RadioError, (short)i);
                    }
                    string IndexC = receive.Substring((int)(pos + (8 * i)), 8);
                    long IndexCInt64 = Convert.ToInt64(IndexC, 16);
                    draft.SetAttribute("IndexC" + Convert.ToString(i, 10), Convert.ToString(IndexCInt64, 10));
                }
                for (long i = 12; i < 24; i++)
                {
                    if (receive.Length < (pos + (8 * i)) + 8)
                    {
                        return Lan.Error(ref draft, ErrorEnum.COM_RadioError, (short)i);
                    }
                    string IndexD = receive.Substring((int)(pos + (8 * i)), 8);
                    long IndexDInt64 = Convert.ToInt64(IndexD, 16);
                    draft.SetAttribute("IndexD" + Convert.ToString(i - 12, 10), Convert.ToString(IndexDInt64, 10));
                }
            }
            else
                return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamValue + "NbCounters");

            // No MeasurePeriod is written here; only the date, day of week and day number are
            // written.
            if (receive.Length >= (198 + 12))
            {
                DateTime dateWeek = DateTime.Now;
                string dateA = receive.Substring(198, 12);
                Int16 num = 0;
                // on decode le dateweek
                if (!dateA.ToUpper().Equals("FFFFFFFFFFFF") && Lan.decodeDate(dateA, ref dateWeek, ref num))
                {
                    draft.SetAttribute("Date", dateWeek.ToString("dd/MM/yyyy HH:mm"));
                    draft.SetAttribute("DayOfWeek", dateWeek.DayOfWeek.ToString());
                    draft.SetAttribute("DayNumber", num.ToString());
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                    return false;
                }

                return retValue;
            }
            draft.SetAttribute("Error", ErrorEnum.COM_RadioError);
            return false;
        }
        /// <summary>
        /// Récupére les index 'Exteded' d'un module WaveFlow
        /// </summary>
        public bool GetExtendedIndex(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ExtendedIndex" ) )
                return false;

            // Request frame "06". The reply is parsed only when the port's error text is null or
            // empty. A non-empty error text skips to the final Error assignment, even if a reply
            // came back.
            string send = "06";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);
            if (error == null || error == "")
            {
                // A null reply with no error text, or a reply equal to "86ff" in any case, is
                // reported as an invalid index value.
                if (receive == null || receive.ToLower().Equals("86ff"))
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Index (86ff)");
                    return false;
                }
                // Character 3 is needed below for the layout choice, so a reply of fewer than four
                // characters stops with COM_RadioError.
                if (receive.Length < 4)
                {
                    return Lan.Error(ref draft, ErrorEnum.COM_RadioError, 1);
                }
                // pos is the single hex digit at character 3, the low half of the mode byte. Its
                // two low bits give the number of counters, six values each: 0 gives A, 1 gives A
                // and B, 2 gives A to C, and 3 gives A to D.
                uint pos = Convert.ToUInt16(receive.Substring(3, 1), 16);

                // 6 index
                if (((pos & 3)  == 0) && receive.Length >= 2 + 4 + 48 + 14)
                {
                    // Each branch also requires six characters of header, eight per value and 14
                    // for date and period: 2 + 4 + 48 + 14 = 68 here, then 116, 164 and 212. Here
                    // the six values are stored in reply order as IndexA0-5.
                    string[] index8C = new string[6];
                    index8C[0] = receive.Substring(6, 8);
                    index8C[1] = receive.Substring(14, 8);
                    index8C[2] = receive.Substring(22, 8);
                    index8C[3] = receive.Substring(30, 8);
                    index8C[4] = receive.Substring(38, 8);
                    index8C[5] = receive.Substring(46, 8);
                    int i = 0;
                    foreach (string value in index8C)
                    {
                        Int64 indexInt64 = Convert.ToInt64(value, 16);
                        draft.SetAttribute("IndexA" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                        i++;
                    }
                }
                // 12 index
                else if ((1 == (pos & 3)) && receive.Length >= 2 + 4 + 96 + 14)
                {
                    // For two counters, the first two values of each counter are interleaved: A0
                    // at 6, B0 at 14, A1 at 22, B1 at 30. Then come A2-A5 at 38-62 and B2-B5 at
                    // 70-94. The array is filled in A-then-B order so the loops can index it by
                    // counter.
                    string[] index8C = new string[12];
                    index8C[0] = receive.Substring(6, 8);
                    index8C[1] = receive.Substring(22, 8);
                    index8C[2] = receive.Substring(38, 8);
                    index8C[3] = receive.Substring(46, 8);
                    index8C[4] = receive.Substring(54, 8);
                    index8C[5] = receive.Substring(62, 8);
                    index8C[6] = receive.Substring(14, 8);
                    index8C[7] = receive.Substring(30, 8);
                    index8C[8] = receive.Substring(70, 8);
                    index8C[9] = receive.Substring(78, 8);
                    index8C[10] = receive.Substring(86, 8);
                    index8C[11] = receive.Substring(94, 8);

                    // Array slots 0-5 become IndexA0-5 and slots 6-11 become IndexB0-5.
                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i], 16);
                        draft.SetAttribute("IndexA" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i + 6], 16);
                        draft.SetAttribute("IndexB" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }
                }
                // 18 index
                else if ((2 == (pos & 3)) && receive.Length >= 2 + 4 + 144 + 14)
                {
                    // Same scheme for three counters: A0 B0 C0 A1 B1 C1 at 6-46, then blocks of
                    // four for A from 54, B from 86 and C from 118.
                    string[] index8C = new string[18];
                    index8C[0] = receive.Substring(6, 8);
                    index8C[1] = receive.Substring(30, 8);
                    index8C[2] = receive.Substring(54, 8);
                    index8C[3] = receive.Substring(62, 8);
                    index8C[4] = receive.Substring(70, 8);
                    index8C[5] = receive.Substring(78, 8);
                    index8C[6] = receive.Substring(14, 8);
                    index8C[7] = receive.Substring(38, 8);
                    index8C[8] = receive.Substring(86, 8);
                    index8C[9] = receive.Substring(94, 8);
                    index8C[10] = receive.Substring(102, 8);
                    index8C[11] = receive.Substring(110, 8);
                    index8C[12] = receive.Substring(22, 8);
                    index8C[13] = receive.Substring(46, 8);
                    index8C[14] = receive.Substring(118, 8);
                    index8C[15] = receive.Substring(126, 8);
                    index8C[16] = receive.Substring(134, 8);
                    index8C[17] = receive.Substring(142, 8);

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i], 16);
                        draft.SetAttribute("IndexA" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i + 6], 16);
                        draft.SetAttribute("IndexB" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i + 12], 16);
                        draft.SetAttribute("IndexC" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }
                }
                // 24 index
                else if ((3 == (pos & 3)) && receive.Length >= 2 + 4 + 192 + 14)
                {
                    // For four counters: A0 B0 C0 D0 A1 B1 C1 D1 at 6-62, then blocks of four for
                    // A from 70, B from 102, C from 134 and D from 166. Array slots 0-5, 6-11,
                    // 12-17 and 18-23 then map to A, B, C and D.
                    string[] index8C = new string[24];
                    index8C[0] = receive.Substring(6, 8);
                    index8C[1] = receive.Substring(38, 8);
                    index8C[2] = receive.Substring(70, 8);
                    index8C[3] = receive.Substring(78, 8);
                    index8C[4] = receive.Substring(86, 8);
                    index8C[5] = receive.Substring(94, 8);
                    index8C[6] = receive.Substring(14, 8);
                    index8C[7] = receive.Substring(46, 8);
                    index8C[8] = receive.Substring(102, 8);
                    index8C[9] = receive.Substring(110, 8);
                    index8C[10] = receive.Substring(118, 8);
                    index8C[11] = receive.Substring(126, 8);
                    index8C[12] = receive.Substring(22, 8);
                    index8C[13] = receive.Substring(54, 8);
                    index8C[14] = receive.Substring(134, 8);
                    index8C[15] = receive.Substring(142, 8);
                    index8C[16] = receive.Substring(150, 8);
                    index8C[17] = receive.Substring(158, 8);
                    index8C[18] = receive.Substring(30, 8);
                    index8C[19] = receive.Substring(62, 8);
                    index8C[20] = receive.Substring(166, 8);
                    index8C[21] = receive.Substring(174, 8);
                    index8C[22] = receive.Substring(182, 8);
                    index8C[23] = receive.Substring(190, 8);

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i], 16);
                        draft.SetAttribute("IndexA" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i + 6], 16);
                        draft.SetAttribute("IndexB" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i + 12], 16);
                        draft.SetAttribute("IndexC" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        Int64 indexInt64 = Convert.ToInt64(index8C[i + 18], 16);
                        draft.SetAttribute("IndexD" + Convert.ToString(i), Convert.ToString(indexInt64, 10));
                    }
                }
                else
                {
                    // Reached when the reply is shorter than the chosen layout needs. No counter
                    // has been written yet.
                    Lan.Error(ref draft, ErrorEnum.COM_InvalidParamLength);
                    return false;
                }
                
                // The mode and status bytes are decoded after the counters, and a failure there
                // sets Error without stopping the date step.
                bool retValue = true;
                // lecture de l'octet de OperationMode
                Int16 opmodeByte = Convert.ToInt16(receive.Substring(2, 2), 16);
                XmlElement opmodeN = draft.OwnerDocument.CreateElement("OpMode");
                opmodeN = (XmlElement)draft.AppendChild(opmodeN);
                if (!Lan.bitsToElement( opmodeByte, ref opmodeN, "01"))
                {
                    retValue = false;
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "OpMode Byte");
                }

                // lecture de l'octet de status
                Int16 statusByte = Convert.ToInt16(receive.Substring(4, 2), 16);
                XmlElement statusN = draft.OwnerDocument.CreateElement("Status");
                statusN = (XmlElement)draft.AppendChild(statusN);
                if (!Lan.bitsToElement( statusByte, ref statusN, "20"))
                {
                    retValue = false;
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Status Byte");
                }
                
                // Recupere la date
                DateTime dateWeek = DateTime.Now;
                // Date and period are taken relative to the end of the reply, not at a fixed
                // offset. For a 68-character reply the date is characters 54-65 and the period
                // 66-67, just after the last counter at 46-53.
                int last = receive.Length;
                // six octets avant le dernier octet
                string dateA = receive.Substring(last - 14, 12);
                Int16 num = 0;
                // dernier octet : le MeasurePeriod
                int nCoef = Convert.ToInt32(receive.Substring(last - 2, 2), 16);
                // decodeDate convertie les valeurs contenue dans la chaine en date et numero de jours
                if (!dateA.ToUpper().Equals("FFFFFFFFFFFF") && Lan.decodeDate(dateA, ref dateWeek, ref num))
                {
                    draft.SetAttribute("Date", dateWeek.ToString("dd/MM/yyyy HH:mm"));
                    draft.SetAttribute("DayOfWeek", dateWeek.DayOfWeek.ToString());
                    draft.SetAttribute("DayNumber", num.ToString());
                    draft.SetAttribute("MeasurePeriod", nCoef.ToString());
                }
                else
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                    return false;
                }

                return retValue;
            }
            // Reached only when RadioExchange left a non-empty error text, which is copied into
            // Error.
            draft.SetAttribute("Error", error);
            return false;
        }
        /// <summary>
        /// Recupére le parametre PulseWeight du module WaveFlow autonome
        /// </summary>
        public bool GetPulseWeight(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "PulseWeight" ) )
                return false;

            // The port's generic Get is expected to fill PulseWeightA and PulseWeightB as decimal
            // text. Each is then split into an InputA or InputB child.
            bool retValue = Lan.Get(address, repeater, "PulseWeight", ref draft);

            if (retValue)
            {
                // B est contenu dans 2 elements separees
                for (int i = 0; i < 2; i++)
                {
                    string channel = "A";
                    if (i == 1)
                        channel = "B";

                    string inputSt = draft.GetAttribute("PulseWeight" + channel);
                    // A missing attribute stops the loop with an error. An InputA already appended
                    // for channel A stays on the draft.
                    if (inputSt == null || inputSt.Length == 0)
                    {
                        draft.SetAttribute("Error", ErrorEnum.XML_GetInvalid + "PulseWeight" + channel);
                        return false;
                    }

                    // The decimal text becomes a byte: the low four bits are the Value and the
                    // high four bits the Unit. "35" (0x23) gives Value 3 and Unit 2.
                    // SetPulseWeight packs the two back in the same way.
                    Int16 input = Convert.ToInt16(inputSt, 10);
                    
                    // valeur du poids de pulse
                    Int16 value = (Int16)(input & 0x0F);
                    // unit de l'index débit affiché dans le compteur
                    Int16 unit = (Int16)((input & 0xF0) >> 4);

                    // Once its Input child exists, the raw attribute is removed, so a successful
                    // draft carries only the Input elements.
                    XmlElement inputN = draft.OwnerDocument.CreateElement("Input" + channel);
                    inputN = (XmlElement)draft.AppendChild(inputN);
                    inputN.SetAttribute("Value", value.ToString());
                    inputN.SetAttribute("Unit", unit.ToString());

                    // nettoyage des attributs inutile du XMl
                    draft.RemoveAttribute("PulseWeight" + channel);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Recupére le parametre PulseWeight du module WaveFlow version 4800
        /// </summary>
        public bool GetFourInputsPulseWeight(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsPulseWeight" ) )
                return false;

            // Only addresses that IsWaveFlow accepts may read the four weights. Because IsWaveFlow
            // is virtual, a subclass can change this guard. The matching setter also accepts
            // IsWaveFlowUSA addresses.
            if (!IsWaveFlow(address))
            {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }

            bool retValue = Lan.Get(address, repeater, "FourInputsPulseWeight", ref draft);

            if (retValue)
            {
                // B est contenu dans 2 elements separees
                for (int i = 0; i < 4; i++)
                {
                    // Channels A to D are unpacked with the same nibble split as GetPulseWeight.
                    // Earlier channels stay on the draft if a later attribute is missing.
                    string channel = "A";
                    if (i == 1)
                        channel = "B";
                    else if (i == 2)
                        channel = "C";
                    else if (i == 3)
                        channel = "D";

                    string inputSt = draft.GetAttribute("PulseWeight" + channel);
                    if (inputSt == null || inputSt.Length == 0)
                    {
                        draft.SetAttribute("Error", ErrorEnum.XML_GetInvalid + "PulseWeight" + channel);
                        return false;
                    }

                    Int16 input = Convert.ToInt16(inputSt, 10);
                    
                    // valeur du poids de pulse
                    Int16 value = (Int16)(input & 0x0F);
                    // unit de l'index débit affiché dans le compteur
                    Int16 unit = (Int16)((input & 0xF0) >> 4);

                    XmlElement inputN = draft.OwnerDocument.CreateElement("Input" + channel);
                    inputN = (XmlElement)draft.AppendChild(inputN);
                    inputN.SetAttribute("Value", value.ToString());
                    inputN.SetAttribute("Unit", unit.ToString());

                    // nettoyage des attributs inutile du XMl
                    draft.RemoveAttribute("PulseWeight" + channel);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Recupére le parametre measurePeriod du module WaveFlow démontable
        /// </summary>
        public bool GetDatalogPeriod(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "DatalogPeriod" ) )
                return false;

            bool retValue = Lan.Get(address, repeater, "DatalogPeriod", ref draft);

            if (retValue)
            {
                // MeasurePeriod is written as eight binary digits: the top six form Coef and the
                // low two form Unit. For 45 the bits are 00101101, which gives Coef 11 and Unit 1.
                // SetDatalogPeriod rebuilds 45 from those two values.
                string inputSt = draft.GetAttribute("MeasurePeriod");
                if (inputSt != null && "" != inputSt)
                {
                    string inputBin = Convert.ToString(Convert.ToInt32(inputSt, 10), 2);
                    while (inputBin.Length < 8)
                        inputBin = "0" + inputBin;

                    draft.SetAttribute("Unit", Convert.ToString(Convert.ToInt32(inputBin.Substring(6), 2), 10));
                    draft.SetAttribute("Coef", Convert.ToString(Convert.ToInt32(inputBin.Substring(0, 6), 2), 10));

                    // nettoyage des attributs inutile du XMl
                    draft.RemoveAttribute("MeasurePeriod");
                }
                else
                {
                    // A successful Get that produced no MeasurePeriod is turned into a failure
                    // here.
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "MeasurePeriod");
                    return false;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Recupér champ WeeklyDatalog du compteur WaveFlow variante USA
        /// </summary>
        public bool GetWeeklyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "WeeklyDatalog" ) )
                return false;

            // Passes straight to the port's generic Get by entry name, with no local decoding;
            // GetMonthlyDatalog below does the same.
            return Lan.Get(address, repeater, "WeeklyDatalog", ref draft);
        }
        /// <summary>
        /// Recupér champ MonthlyDatalog du compteur WaveFlow variante USA
        /// </summary>
        public bool GetMonthlyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "MonthlyDatalog" ) )
                return false;

            return Lan.Get(address, repeater, "MonthlyDatalog", ref draft);
        }

        /// <summary>
        /// recupére le groupNumber d'un compteur ou module
        /// </summary>
        public bool GetGroupNumber(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "GroupNumber" ) )
                return false;

            if ((address == null) || (address.Length == 0))
            {
                draft.SetAttribute("Error", (ErrorEnum.COM_InvalidAddress));
                return false;
            }

            // The dispatcher ids GroupNumber and GroupNumberFlowmeter both arrive here. The
            // address alone chooses the entry name the port uses.
            if (IsFlowMeter(address))
                return Lan.Get(address, repeater, "GroupNumberFlowmeter", ref draft);
            return Lan.Get(address, repeater, "GroupNumber", ref draft);
        }
        /// <summary>
        /// recupere lawLeak d'un WaveFlow ou Flowmeter
        /// </summary>
        public bool GetLowLeak(string address, string repeater, ref XmlElement draft)
        {
            // The address is tested before CheckParameters, so a draft created for a null input is
            // named LowLeakFlowmeter or LowLeak to match.
            if (IsFlowMeter(address))
            {
                if (!CheckParameters( address,  ref  draft, "LowLeakFlowmeter" ) )
                    return false;

                if (Lan.Get(address, repeater, "LowLeakFlowmeter", ref draft))
                {
                    // A fixed TimeBetweenMeasures of "60" is added after the port fills the draft,
                    // and only for flowmeters.
                    draft.SetAttribute("TimeBetweenMeasures", "60");
                    return true;
                }
                return false;
            }
            if (!CheckParameters( address,  ref  draft, "LowLeak" ) )
                return false;

            return Lan.Get(address, repeater, "LowLeak", ref draft);
        }
        /// <summary>
        /// Recupére le parametre hightLeak d'un WaveFlow ou Flowmeter
        /// </summary>
        /// <param name="address">adresse maté à 10 chiffres</param>
        /// <param name="repeater">adresse du répéteur sur 8 chiffres ou NULL</param>
        /// <returns>True si succès</returns>
        public bool GetHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (IsFlowMeter(address))
            {
                if (!CheckParameters( address,  ref  draft, "HighLeakFlowmeter" ) )
                    return false;

                if (Lan.Get(address, repeater, "HighLeakFlowmeter", ref draft))
                {
                    // Same fixed value as in GetLowLeak, again only on flowmeter success.
                    draft.SetAttribute("TimeBetweenMeasures", "60");
                    return true;
                }
                return false;
            }
            if (!CheckParameters( address,  ref  draft, "HighLeak" ) )
                return false;

            return Lan.Get(address, repeater, "HighLeak", ref draft);
        }
        /// <summary>
        /// Recupére le paramètre LowLeak d'un WaveFlow version 4800
        /// </summary>
        public bool GetFourInputsLowLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsLowLeak" ) )
                return false;

            // The call reaches the port only if IsWaveFlow or IsWaveFlowUSA accepts the address.
            // Every other model is refused without traffic.
            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }
            return Lan.Get(address, repeater, "FourInputsLowLeak", ref draft);
        }
        /// <summary>
        /// recupere le paramètre HighLeak d'un WaveFlow à quatre entrées
        /// </summary>
        public bool GetFourInputsHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsHighLeak" ) )
                return false;

            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }
            return Lan.Get(address, repeater, "FourInputsHighLeak", ref draft);
        }

        /// <summary>
        /// recupére l'enregistrement des fuites d'un module WaveFlow ou d'un compteur Flowmeter
        /// </summary>
        public bool GetLeakEvents(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "LeakEvents" ) )
                return false;

            // Request frame "04". The reply holds five 9-byte records (18 hex characters each)
            // after the first byte, so 92 characters are needed for all five.
            string send = "04";
            string error=null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null || receive.Length == 0)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

            bool retValue = true;

            int first = 0x02;
            for (Int16 i = 0; i < 5; i++)
            {
                // Length is checked per record, so Event children for earlier records stay on the
                // draft when a later one is short. The stage number is the record index, 0 to 4.
                if (receive.Length < (first + 18 * i) + 18)
                {
                    return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamLength+"response", i);
                }
                string eventA = receive.Substring(first + 18 * i, 18);

                XmlElement eventN = draft.OwnerDocument.CreateElement("Event");
                eventN = (XmlElement)draft.AppendChild(eventN);

                string typeA = eventA.Substring(0, 2);
                // The record's first byte is split into bits as shown below. For example, "C3"
                // (0xC3) gives Type 1, Leak 1 and MeterNumber 3.
                int typeN = Convert.ToInt32(typeA, 16);
                // le premier bit est le LeakType
                int item = typeN & 0x01;
                eventN.SetAttribute("Type", Convert.ToString(item, 10));

                // le deuxieme bit est le Leak
                item = (typeN & 0x02) >> 1;
                eventN.SetAttribute("Leak", Convert.ToString(item, 10));

                // les deux derniers bit sont le meterNumber
                item = (typeN & 0xC0) >> 6;
                eventN.SetAttribute("MeterNumber", Convert.ToString(item, 10));

                // Record characters 2-5 hold a 16-bit flow in hex, so "01F4" gives 500.
                string flowA = eventA.Substring(2, 4);
                int flowI = Convert.ToInt32(flowA, 16);
                eventN.SetAttribute("Flow", Convert.ToString(flowI, 10));

                // Record characters 6-17 hold the date. An all-F or undecodable date does not fail
                // the call; the Event gets empty date fields, its own Error and Validity False.
                string dateA = eventA.Substring(6, 12);
                DateTime dateWeek = DateTime.Now;
                Int16 num = 0;
                // on decode le dateweek
                if (!dateA.ToUpper().Equals("FFFFFFFFFFFF") && Lan.decodeDate(dateA, ref dateWeek, ref num))
                {
                    eventN.SetAttribute("Date", dateWeek.ToString("dd/MM/yyyy HH:mm"));
                    eventN.SetAttribute("DayOfWeek", dateWeek.DayOfWeek.ToString());
                    eventN.SetAttribute("DayNumber", num.ToString());
                    eventN.SetAttribute("Validity", "True");
                }
                else
                {
                    eventN.SetAttribute("Date", "");
                    eventN.SetAttribute("DayOfWeek", "");
                    eventN.SetAttribute("DayNumber", "");
                    eventN.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                    eventN.SetAttribute("Validity", "False");
                }
            }

            // retValue is only ever set to true, so a reply long enough for all five records
            // returns true even when some events carry errors.
            return retValue;
        }
        /// <summary>
        /// recupére le regsitre de la fuite inverse d'un WaveFlow variante USA
        /// </summary>
        public bool GetReverseLeakEvents(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ReverseLeakEvents" ) )
                return false;

            // Request frame "08". Four 15-byte records (30 characters each) follow the first byte,
            // so 122 characters are needed.
            string send = "08";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null || receive.Length == 0)
            {
                draft.SetAttribute("Error", error);
                return false;
            }

            bool retValue = true;

            int first = 0x02;
            for (int i = 0; i < 4; i++)
            {
                // A short record puts the raw Receive and Send on the draft before the error, with
                // the record index as stage.
                if (receive.Length < ((first + 30 * i)) + 30)
                {
                    draft.SetAttribute("Receive", receive);
                    draft.SetAttribute("Send", send);
                    return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamLength + "response", (Int16)i);
                }
                string eventA = receive.Substring(first + 30 * i, 30);

                XmlElement eventN = draft.OwnerDocument.CreateElement("Event");
                eventN = (XmlElement)draft.AppendChild(eventN);

                // MeterNumber is the record's first byte, written in decimal.
                eventN.SetAttribute("MeterNumber", Convert.ToString(Convert.ToInt32(eventA.Substring(0, 2), 16), 10));
                string flowA = eventA.Substring(2, 4);
                int flowI = Convert.ToInt32(flowA, 16);
                eventN.SetAttribute("Flow", Convert.ToString(flowI, 10));

                // Characters 6-9 and 10-13 are read as 16-bit hex durations. Characters 14-17 are
                // parsed into reservedA, which is not written to the Event.
                string ReverseFlowDetectDuration2C = Convert.ToString(Convert.ToInt32(eventA.Substring(6, 4), 16), 10);
                string CriticalFlowDuration = Convert.ToString(Convert.ToInt32(eventA.Substring(10, 4), 16), 10);
                string reservedA = Convert.ToString(Convert.ToInt32(eventA.Substring(14, 4), 16), 10);

                eventN.SetAttribute("ReverseFlowDetectDuration", ReverseFlowDetectDuration2C);
                eventN.SetAttribute("CriticalFlowDuration", CriticalFlowDuration);

                // The start date is decoded from record characters 6-17 and the end date from
                // 18-29. An undecodable date blanks only its own three fields and sets Error on
                // the Event.
                string dateA = eventA.Substring(6, 12);
                DateTime dateWeek = DateTime.Now;
                Int16 num = 0;
                // on decode le dateweek
                if (!dateA.ToUpper().Equals("FFFFFFFFFFFF") && Lan.decodeDate(dateA, ref dateWeek, ref num))
                {
                    eventN.SetAttribute("StartDate", dateWeek.ToString("dd/MM/yyyy HH:mm"));
                    eventN.SetAttribute("StartDayOfWeek", dateWeek.DayOfWeek.ToString());
                    eventN.SetAttribute("StartDayNumber", Convert.ToString(num, 10));
                }
                else
                {
                    eventN.SetAttribute("StartDate", "");
                    eventN.SetAttribute("StartDayOfWeek", "");
                    eventN.SetAttribute("StartDayNumber", "");
                    eventN.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                }

                dateA = eventA.Substring(18, 12);
                dateWeek = DateTime.Now;
                num = 0;
                // on decode le dateweek
                if (!dateA.ToUpper().Equals("FFFFFFFFFFFF") && Lan.decodeDate(dateA, ref dateWeek, ref num))
                {
                    eventN.SetAttribute("EndDate", dateWeek.ToString("dd/MM/yyyy HH:mm"));
                    eventN.SetAttribute("EndDayOfWeek", dateWeek.DayOfWeek.ToString());
                    eventN.SetAttribute("EndDayNumber", Convert.ToString(num, 10));
                }
                else
                {
                    eventN.SetAttribute("EndDate", "");
                    eventN.SetAttribute("EndDayOfWeek", "");
                    eventN.SetAttribute("EndDayNumber", "");
                    eventN.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "Date");
                }

                // le premier byte est la validité
                string validityA = eventA.Substring(6, 2);
                // Validity is "True" only when record characters 6-7 are "FF" in any case.
                bool validity = validityA.ToUpper().Equals("FF");
                eventN.SetAttribute("Validity", validity.ToString());
            }
            return retValue;
        }
        /// <summary>
        /// recupére le compteur durée de vie d'un WaveFlow variante USA
        /// </summary>
        public bool GetBatteryLifeCounter(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "BatteryLifeCounter" ) )
                return false;

            // No local decoding; the port's BatteryLifeCounter entry fills the draft.
            return Lan.Get(address, repeater, "BatteryLifeCounter", ref draft);
        }
        /// <summary>
        /// recupére les wakeUp (heure de réveil d'un Flowmeter)
        /// </summary>
        public bool GetWakeUp(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "WakeUp" ) )
                return false;
            // Flowmeters are read directly with request frame "1001010A". Every other module goes
            // through the port's generic Get with the WakeUp entry.
            if (IsFlowMeter(address))
            {
                string send = "1001010A";
                string error=null;
                string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

                if (receive == null || receive.Length == 0)
                {
                    draft.SetAttribute("Error", error);
                    return false;
                }
                // The reply holds a status byte at characters 12-13, five schedule bytes at 14-23,
                // a slice-time byte at 24-25 and a day-period byte at 26-27, so 28 characters are
                // needed.
                int pos = 12;
                if (receive.Length < (pos + 2))
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "response1");
                    return false;
                }
                string statusA = receive.Substring(pos, 2);

                // Status is stored as the raw two hex characters, not converted to a number.
                draft.SetAttribute("status", statusA);

                pos += 2;
                for (int i = 0; i < 5; i++)
                {
                    if (receive.Length < (pos + 2))
                    {
                        draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "response2");
                        return false;
                    }
                    string valueA = receive.Substring(pos, 2);
                    Int16 value = Convert.ToInt16(valueA, 16);
                    // Each schedule byte goes in a schedule element of its own, in reply order.
                    XmlElement scheduleN = draft.OwnerDocument.CreateElement("schedule");
                    scheduleN = (XmlElement)draft.AppendChild(scheduleN);
                    scheduleN.InnerText =  value.ToString();
                    pos += 2;
                }
                // SliceTime
                if (receive.Length < 26)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "response3");
                    return false;
                }

                string sliceTimeA = receive.Substring(24, 2);
                XmlElement daySliceTimeN = draft.OwnerDocument.CreateElement("daySliceTime");
                daySliceTimeN = (XmlElement)draft.AppendChild(daySliceTimeN);
                // decodeWeek fills the daySliceTime element from one byte. The day-period byte
                // below is decoded into its own element in the same way.
                Lan.decodeWeek(sliceTimeA, ref daySliceTimeN);

                // DayPeriod
                if (receive.Length < 28)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "response2");
                    return false;
                }

                string dayPeriodA = receive.Substring(26, 2);
                XmlElement dayPeriodN = draft.OwnerDocument.CreateElement("dayPeriod");
                dayPeriodN = (XmlElement)draft.AppendChild(dayPeriodN);
                Lan.decodeWeek(dayPeriodA, ref dayPeriodN);
                return true;
            }
            return Lan.Get(address, repeater, "WakeUp", ref draft);
        }
        /// <summary>
        /// recupère le champ OperationModes d'un compteur ou module
        /// </summary>
        public bool GetOperationModes(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "OperationModes" ) )
                return false;

            // Pure pass-through to the port's OperationModes entry. The dispatcher strips nothing
            // further.
            return Lan.Get(address, repeater, "OperationModes", ref draft);
        }
        /// <summary>
        /// recupère le champ ExtendedOperationModes d'un compteur ou module
        /// </summary>
        public bool GetExtendedOperationModes(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ExtendedOperationModes" ) )
                return false;
            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }
            // Reaches the port only for addresses that IsWaveFlow or IsWaveFlowUSA accepts.
            return Lan.Get(address, repeater, "ExtendedOperationModes", ref draft);
        }
        /// <summary>
        /// recupère le champ Status d'un compteur ou module
        /// </summary>
        public bool GetStatus(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "Status" ) )
                return false;

            return Lan.Get(address, repeater, "Status", ref draft);
        }
        /// <summary>
        /// recuperation de la Date de la battery du module WaveFlow variante USA
        /// </summary>
        public bool GetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "BatteryLifeDate" ) )
                return false;

            return Lan.Get(address, repeater, "BatteryLifeDate", ref draft);
        }

        /// <summary>
        /// recuperation de la Date du de coupure de fil
        /// </summary>
        public bool GetWireCutDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "WireCutDate" ) )
                return false;

            return Lan.Get(address, repeater, "WireCutDate", ref draft);
        }
        /// <summary>
        /// recuperation de la Date du de coupure de fil
        /// </summary>
        public bool GetFourInputsWireCutDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsWireCutDate" ) )
                return false;

            // Only flowmeters are refused. Every other address, including models that no predicate
            // recognises, goes to the port.
            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            return Lan.Get(address, repeater, "FourInputsWireCutDate", ref draft);
        }
        /// <summary>
        /// recuperation de la Date des fins de course du reed
        /// </summary>
        public bool GetReedDefaultDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ReedDefaultDate" ) )
                return false;

            // Same flowmeter-only refusal as GetFourInputsWireCutDate.
            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            return Lan.Get(address, repeater, "ReedDefaultDate", ref draft);
        }


        /// <summary>
        /// recuperation du champ ReverseHighLeak du module WaveFlow variante USA
        /// </summary>
        public bool GetReverseHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ReverseHighLeak" ) )
                return false;

            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            return Lan.Get(address, repeater, "ReverseHighLeak", ref draft);
        }
        /// <summary>
        /// recuperation du champ SpecialReverseHighLeak du module WaveFlow variante USA modèle 2C
        /// </summary>
        public bool GetSpecialReverseHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "SpecialReverseHighLeak" ) )
                return false;

            // Only flowmeter addresses are refused. Unlike GetReverseHighLeak, no positive family
            // test is made.
            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            return Lan.Get(address, repeater, "SpecialReverseHighLeak", ref draft);
        }
        /// <summary>
        /// recuperation du champ AlarmConfiguration d'un module WaveFlow variante USA
        /// </summary>
        public bool GetAlarmConfiguration(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "AlarmConfiguration" ) )
                return false;

            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            if (!Lan.Get(address, repeater, "AlarmConfiguration", ref draft))
                return false;

            // After a successful read, fixed NbCall "3" and NbLag "60" are added to whatever the
            // port returned, overwriting any attributes with the same names.
            draft.SetAttribute("NbCall", "3");
            draft.SetAttribute("NbLag", "60");
            return true;
        }

        /// <summary>
        /// recuperation du State d'un SV actionneur (VC5/VC8)
        /// </summary>
        public bool GetSVState(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters(address, ref draft, "SVState"))
                return false;

            string error = null;
            // Request frame "31". A valid reply is exactly two bytes, and only its second byte is
            // examined.
            string send = "31";
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null)
            {
                draft.SetAttribute("Error", error);
                draft.SetAttribute("Send", send);
                draft.SetAttribute("Receive", receive);
                return false;
            }
            else if (4 == receive.Length)
            {
                // A second byte of "00" or "01" is copied into SVState. Any other value, including
                // lowercase hex, becomes "FF". C# string == compares by value.
                if ("00" == receive.Substring(2,2))
                    draft.SetAttribute("SVState", "00");
                else if ("01" == receive.Substring(2, 2))
                    draft.SetAttribute("SVState", "01");
                else draft.SetAttribute("SVState", "FF");
                return true;
            }
            // A non-null reply of any length other than four characters fails with this message.
            draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamLength + "response");
            return false;
        }

        /// <summary>
        /// String form of GetSVState, following the same steps as the other string getters: parse
        /// the text into the shared document, run the typed method, then return OuterXml or the
        /// Error attribute.
        /// </summary>
        public bool GetSVState(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("SVState", draft, ref draftE);

            if (GetSVState(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// Definition des paramètre dans un module ou un compteur
        /// </summary>
        public bool Set(string address, string repeater, string id, ref XmlElement draft)
        {
            // The "set" prefix is stripped as in Get, so "SetDate" and "setDate" both reach
            // SetDate. The Reset ids keep their name because "reset" contains "set" at position 2,
            // not 0. For example, "ResetWireCutDate" is compared unchanged.
            string shortId = id.ToLower();
            int i = shortId.IndexOf("set");
            if (i == 0)
                shortId = id.Substring(3);
            else
                shortId = id;

            // Every branch, including the generic Lan.Set fallback with the original id, reaches
            // the shared cleanup below. Of the flowmeter aliases, only LowLeakFlowmeter and
            // GroupNumberFlowmeter have branches; "HighLeakFlowmeter" goes to Lan.Set as given.
            bool retValue = false;

            // Unlike Get, the draft is created up front, so every typed setter receives an element
            // and the address check below can write into it.
            if (draft == null)
                draft = draftdocument.CreateElement(shortId);

            // An empty address is rejected before dispatch, with stage number 1 and the text
            // "invalid argument".
            if (address == null || address.Length==0)
                retValue = Lan.Error(ref draft, "invalid argument",1);

            else if (shortId.Equals("FourInputsHighLeak"))
                retValue = SetFourInputsHighLeak(address, repeater, ref draft);

            else if (shortId.Equals("FourInputsLowLeak"))
                retValue = SetFourInputsLowLeak(address, repeater, ref draft);

            else if (shortId.Equals("FourInputsPulseWeight"))
                retValue = SetFourInputsPulseWeight(address, repeater, ref draft);

            else if (shortId.Equals("AlarmConfiguration"))
                retValue = SetAlarmConfiguration(address, repeater, ref draft);

            else if (shortId.Equals("DatalogPeriod"))
                retValue = SetDatalogPeriod(address, repeater, ref draft);

            else if (shortId.Equals("Date"))
                retValue = SetDate(address, repeater, ref draft);

            else if (shortId.Equals("ExtendedOperationModes"))
                retValue = SetExtendedOperationModes(address, repeater, ref draft);

            else if (shortId.Equals("GroupNumberFlowmeter") || shortId.Equals("GroupNumber"))
                retValue = SetGroupNumber(address, repeater, ref draft);

            else if (shortId.Equals("HighLeak"))
                retValue = SetHighLeak(address, repeater, ref draft);

            else if (shortId.Equals("Index"))
                retValue = SetIndex(address, repeater, ref draft);

            else if (shortId.Equals("LowLeakFlowmeter") || shortId.Equals("LowLeak"))
                retValue = SetLowLeak(address, repeater, ref draft);

            else if (shortId.Equals("MonthlyDatalog"))
                retValue = SetMonthlyDatalog(address, repeater, ref draft);

            else if (shortId.Equals("OperationModes"))
                retValue = SetOperationModes(address, repeater, ref draft);

            else if (shortId.Equals("PulseWeight"))
                retValue = SetPulseWeight(address, repeater, ref draft);

            else if (shortId.Equals("ReverseHighLeak"))
                retValue = SetReverseHighLeak(address, repeater, ref draft);

            else if (shortId.Equals("SpecialReverseHighLeak"))
                retValue = SetSpecialReverseHighLeak(address, repeater, ref draft);

            else if (shortId.Equals("Status"))
                retValue = SetStatus(address, repeater, ref draft);

            else if (shortId.Equals("WakeUp"))
                retValue = SetWakeUp(address, repeater, ref draft);

            else if (shortId.Equals("WeeklyDatalog"))
                retValue = SetWeeklyDatalog(address, repeater, ref draft);

            else if (shortId.Equals("ResetBatteryLifeDate"))
                retValue = ResetBatteryLifeDate(address, repeater, ref draft);

            else if (shortId.Equals("ResetWireCutDate"))
                retValue = ResetWireCutDate(address, repeater, ref draft);

            else if (shortId.Equals("ResetFourInputsWireCutDate"))
                retValue = ResetFourInputsWireCutDate(address, repeater, ref draft);

            else if (shortId.Equals("ResetReedDefaultDate"))
                retValue = ResetReedDefaultDate(address, repeater, ref draft);

            else if (shortId.Equals("SVOpen"))
                retValue = SetSVOpen(address, repeater, ref draft);

            else if (shortId.Equals("SVClose"))
                retValue = SetSVClose(address, repeater, ref draft);

            else if (shortId.Equals("SVClean"))
                retValue = SetSVClean(address, repeater, ref draft);

            else
                retValue = Lan.Set(address, repeater, id, ref draft);

            // On success, the same cleanup as in Get removes Address, Send, Receive and the data
            // children.
            if (retValue)
            {
                draft.RemoveAttribute("Address");
                draft.RemoveAttribute("Send");
                draft.RemoveAttribute("Receive");

                // effacer les noeuds <data />

                for (XmlElement node = (XmlElement)Serial.SelectSingleNode(draft, "//data"); node != null; node = (XmlElement)Serial.SelectSingleNode(draft, "//data"))
                {
                    draft.RemoveChild(node);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Définition de la date dans le module 
        /// </summary>
        public bool SetDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "Date" ) )
                return false;

            // A missing Date is not sent. The current time is written into Date in the expected
            // format, together with an Error, and false is returned.
            string attribute = draft.GetAttribute("Date");
            if (attribute == null || attribute.Length == 0)
            {
                attribute = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                draft.SetAttribute("Date", attribute);
                draft.SetAttribute("Error",(ErrorEnum.COM_InvalidParamValue +"Date"));
                return false;
            }

            // The form GetDate gives ("dd/MM/yyyy HH:mm") is read as such; any other is parsed with
            // the current culture, which throws FormatException on text it cannot read.
            DateTime d;
            if (!DateTime.TryParseExact(attribute, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out d))
                d = DateTime.Parse(attribute);

            // The request is "13" followed by the date as Lan.encodeDate renders it.
            string send = "13" + Lan.encodeDate(d);
            string error = null;
            string receive = Lan.RadioExchange(address, send,repeater, m_timeoutFrame, ref error);

            // Success needs the reply's second byte to be "00"; otherwise the result of Lan.Error
            // is returned. A null reply passes the port's error text to Lan.Error.
            if (receive != null)
                return receive.Substring(2, 2).Equals("00") || Lan.Error(ref draft, ErrorEnum.COM_InvalidParamValue + "response (93ff)");

            return Lan.Error( ref draft, error);
        }

        /// <summary>
        /// definition des index dans le module
        /// </summary>
        public bool SetIndex(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "Index" ) )
                return false;

            // The request frame starts with "02", followed by a mask byte of the counters given
            // and then their 8-character hex values.
            string send = "02";

            if (address == null || address.Length == 0)
            {
                return Lan.Error( ref draft, "invalid argument",1);
            }

            if (draft == null || ((draft).NodeType != XmlNodeType.Element))
            {
                return Lan.Error(ref draft, (ErrorEnum.COM_InvalidParamValue + "Draft null or not XmlElement"), 3);
            }
            bool retValue = true;
            int opmode = 0;

            // IndexA and IndexB are both required. A missing one is filled with "0000" plus an
            // Error, and the call returns false once the frame is built, before any radio
            // exchange.
            string a = draft.GetAttribute("IndexA");
            if (a == null || a.Length == 0)
            {
                draft.SetAttribute("IndexA", "0000");
                draft.SetAttribute("Error", (ErrorEnum.COM_InvalidParamValue + "IndexA"));
                retValue = false;
            }


            string b = draft.GetAttribute("IndexB");
            if (b == null || b.Length == 0)
            {
                draft.SetAttribute("IndexB", "0000");
                draft.SetAttribute("Error", (ErrorEnum.COM_InvalidParamValue + "IndexB"));
                retValue = false;
            }

            string c = draft.GetAttribute("IndexC");
            string d = draft.GetAttribute("IndexD");

            string A = null;
            string B = null;
            string C = null;
            string D = null;

            // Each counter present sets its bit in opmode (A 1, B 2, C 4, D 8). Its decimal text
            // is converted to lowercase hex and left-padded to eight characters, so 1000 becomes
            // "000003e8".
            Int64 value;
            if (a != null && a.Length > 0)
            {
                opmode |= 1;
                value = Convert.ToInt64(a, 10);
                A = Convert.ToString(value, 16);
                while (A.Length < string8F.Length)
                    A = "0" + A;
            }
            else
                A = string8F;

            if (b != null && b.Length > 0)
            {
                opmode |= 2;
                value = Convert.ToInt64(b, 10);
                B = Convert.ToString(value, 16);
                while (B.Length < string8F.Length)
                    B = "0" + B;
            }
            else
                B = string8F;

            // Counters C and D are refused for flowmeter addresses, and the call returns at once
            // with XML_InvalidForModule.
            if (c != null && c.Length > 0)
            {
                if (IsFlowMeter( address))
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                    return false;
                }

                opmode |= 4;
                value = Convert.ToInt64(c, 10);
                C = Convert.ToString(value, 16);
                while (C.Length < string8F.Length)
                    C = "0" + C;
            }
            else
                C = null;

            if (d != null && d.Length > 0)
            {
                if (IsFlowMeter(address))
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                    return false;
                }

                opmode |= 8;
                value = Convert.ToInt64(d, 10);
                D = Convert.ToString(value, 16);
                while (D.Length < string8F.Length)
                    D = "0" + D;
            }
            else
                D = null;

            // The mask is written as two hex digits. For example, A 1000 and B 5 with no C or D
            // give opmode 3 and the frame "0203000003e800000005".
            string opmodeH = Convert.ToString(opmode, 16);
            if (opmodeH.Length < 2)
                opmodeH = "0" + opmodeH;

            send = send + opmodeH + A;
            // B is appended whenever any bit above A is set, C only when it was given, and D only
            // when C was also given.
            if (opmode > 1)
            {
                send = send + B;
                if (C != null)
                {
                    send = send + C;
                    if (D != null)
                        send = send + D;
                }
            }
            // The missing-counter failure from above takes effect only here, after the frame has
            // been assembled.
            if (!retValue)
                return false;
            string error = null;

            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null || receive.Length == 0)
            {
                draft.SetAttribute("Error", error);
                return false;
            }
            // Success needs the second reply byte to be "00". Otherwise the whole reply is quoted
            // in the Error text.
            if (receive.Substring(2, 2).Equals("00"))
            {
                return true;
            }
            draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "response (" + receive + ")");
            return false;
        }

        /// <summary>
        /// definition de l'option PulseWeight dans un module WaveFlow indépendant
        /// </summary>
        public bool SetPulseWeight(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "PulseWeight" ) )
                return false;

            for (int i = 0; i < 2; i++)
            {
                string channel = "A";
                if (i == 1)
                    channel = "B";

                // Each channel needs an InputA or InputB child carrying Unit and Value, found
                // through Serial.SelectSingleNode relative to the draft.
                XmlElement inputElement = (XmlElement)Serial.SelectSingleNode(draft, "Input" + channel);
                if (inputElement == null)
                {
                    draft.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "draft element");
                    return false;
                }

                string unitA = inputElement.GetAttribute("Unit");
                if (unitA == null || unitA.Length == 0)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_SetInvalid + channel);
                    return false;
                }
                string valueA = inputElement.GetAttribute("Value");
                if (valueA == null || valueA.Length == 0)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_SetInvalid + channel);
                    return false;
                }

                short  unit = Convert.ToInt16(unitA);
                short  value = Convert.ToInt16(valueA);

                // Both numbers are masked to four bits and packed, Unit high and Value low. Unit 2
                // and Value 3 give 35. A Value of 18 keeps only its low bits and becomes 2.
                short input = (short)(((unit & 0x0F) << 4) + (value & 0x0F));

                draft.SetAttribute("PulseWeight" + channel, input.ToString());
            }

            // The port reads the packed PulseWeightA and PulseWeightB attributes. They are removed
            // afterwards whatever the result, leaving the Input children as the caller supplied
            // them.
            bool retValue = Lan.Set(address, repeater, "PulseWeight", ref draft);

            // nettoyage des attributs inutile du XMl
            draft.RemoveAttribute("PulseWeightA");
            draft.RemoveAttribute("PulseWeightB");

            return retValue;
        }

        /// <summary>
        /// definition de l'option PulseWeight dans un module WaveFlow version 4800
        /// </summary>
        public bool SetFourInputsPulseWeight(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsPulseWeight" ) )
                return false;

            // Unlike GetFourInputsPulseWeight, this setter also accepts IsWaveFlowUSA addresses.
            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }
            for (int i = 0; i < 4; i++)
            {
                string channel = "A";
                if (i == 1)
                    channel = "B";
                else if (i == 2)
                    channel = "C";
                else if (i == 3)
                    channel = "D";

                // A missing child is reported with the expected element name, for example "Missing
                // childnode <InputC/>".
                XmlElement inputElement = (XmlElement)Serial.SelectSingleNode(draft, "Input" + channel);
                if (inputElement == null)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamInvalid + "Missing childnode <Input" + channel + "/>");
                    return false;
                }

                string unitA = inputElement.GetAttribute("Unit");
                if (unitA == null || unitA.Length == 0)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_SetInvalid + channel);
                    return false;
                }
                string valueA = inputElement.GetAttribute("Value");
                if (valueA == null || valueA.Length == 0)
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_SetInvalid + channel);
                    return false;
                }

                short unit = Convert.ToInt16(unitA);
                short value = Convert.ToInt16(valueA);

                short input = (short)(((unit & 0x0F) << 4) + (value & 0x0F));

                draft.SetAttribute("PulseWeight" + channel, input.ToString());
            }

            bool retValue = Lan.Set(address, repeater, "FourInputsPulseWeight", ref draft);

            // nettoyage des attributs inutile du XMl
            draft.RemoveAttribute("PulseWeightA");
            draft.RemoveAttribute("PulseWeightB");
            draft.RemoveAttribute("PulseWeightC");
            draft.RemoveAttribute("PulseWeightD");

            return retValue;
        }

        /// <summary>
        /// Définition du parametre MeasurePeriod dans un module WaveFlow démontable
        /// </summary>
        public bool SetDatalogPeriod(string address, string repeater, ref XmlElement draft)
        {
            // The Coef and Unit checks run only on a supplied draft, before CheckParameters.
            // MeasurePeriod gets a placeholder "0" if absent; the computation below overwrites it.
            if (draft != null)
            {
                if (draft.GetAttribute("Coef") == null || "" == draft.GetAttribute("Coef"))
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Coef");
                    return false;
                }
                if (draft.GetAttribute("Unit") == null || "" == draft.GetAttribute("Unit"))
                {
                    draft.SetAttribute("Error", ErrorEnum.XML_ParamUndefined + "Unit");
                    return false;
                }
                if (draft.GetAttribute("MeasurePeriod") == null || "" == draft.GetAttribute("MeasurePeriod"))
                    draft.SetAttribute("MeasurePeriod", "0");

            }

            if (!CheckParameters( address,  ref  draft, "DatalogPeriod" ) )
                return false;

            // Coef becomes six binary digits and Unit two, and the two are joined and read as one
            // number. Coef 11 ("001011") and Unit 1 ("01") give "00101101", so MeasurePeriod is
            // 45.
            string Coef = Convert.ToString(Convert.ToInt32(draft.GetAttribute("Coef"), 10), 2);
            while (Coef.Length < 6)
                Coef = "0" + Coef;
            string unit = Convert.ToString(Convert.ToInt32(draft.GetAttribute("Unit"), 10), 2);
            while (unit.Length < 2)
                unit = "0" + unit;
            string inputBin = Coef + unit;

            draft.SetAttribute("MeasurePeriod", Convert.ToString(Convert.ToInt32(inputBin, 2), 10));

            // After a successful Set, the MeasurePeriod left on the draft is split back into Unit
            // and Coef and removed. The caller gets the same shape that GetDatalogPeriod returns.
            if (Lan.Set(address, repeater, "DatalogPeriod", ref draft))
            {
                string inputSt = draft.GetAttribute("MeasurePeriod");
                if (inputSt != null && "" != inputSt)
                {
                    inputBin = Convert.ToString(Convert.ToInt32(inputSt, 10), 2);
                    while (inputBin.Length < 8)
                        inputBin = "0" + inputBin;

                    draft.SetAttribute("Unit", Convert.ToString(Convert.ToInt32(inputBin.Substring(6), 2), 10));
                    draft.SetAttribute("Coef", Convert.ToString(Convert.ToInt32(inputBin.Substring(0, 6), 2), 10));

                    // nettoyage des attributs inutile du XMl
                    draft.RemoveAttribute("MeasurePeriod");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// enregistre la configuration du param WeekProgramming d'un compteur WaveFlow variante USA
        /// </summary>
        public bool SetWeeklyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "WeeklyDatalog" ) )
                return false;

            return Lan.Set(address, repeater, "WeeklyDatalog", ref draft);
        }
        /// <summary>
        /// enregistre la configuration du param MonthlyDatalog d'un compteur WaveFlow variante USA
        /// </summary>
        public bool SetMonthlyDatalog(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "MonthlyDatalog" ) )
                return false;

            return Lan.Set(address, repeater, "MonthlyDatalog", ref draft);
        }

        /// <summary>
        /// définition du parametre groupNumber d'un compteur ou module
        /// </summary>
        public bool SetGroupNumber(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "GroupNumber" ) )
                return false;

            // As in GetGroupNumber, the address alone picks the entry name passed to the port.
            if (IsFlowMeter(address))
                return Lan.Set(address, repeater, "GroupNumberFlowmeter", ref draft);
            return Lan.Set(address, repeater, "GroupNumber", ref draft);
        }
        /// <summary>
        /// Définition du parametre LowLeak d'un WaveFlow ou Flowmeter
        /// Régle la valeur du seuil de détection des fuite d'eau du compteur
        /// </summary>
        public bool SetLowLeak(string address, string repeater, ref XmlElement draft)
        {
            // The address picks LowLeakFlowmeter or LowLeak before CheckParameters, so a created
            // draft gets the matching name.
            if (IsFlowMeter(address))
            {
                if (!CheckParameters( address,  ref  draft, "LowLeakFlowmeter" ) )
                    return false;

                return Lan.Set(address, repeater, "LowLeakFlowmeter", ref draft);
            }
            if (!CheckParameters( address,  ref  draft, "LowLeak" ) )
                return false;
            return Lan.Set(address, repeater, "LowLeak", ref draft);
        }
        /// <summary>
        /// Régle la valeur du seuil supérieur de détection des fuites du compteur
        /// </summary>
        /// <param name="address">adresse sur 10 caracteres du compteur</param>
        /// <param name="repeater">adresse du répeter</param>
        public bool SetHighLeak(string address, string repeater, ref XmlElement draft)
        {
            // The dispatcher sends only "HighLeak" here, but a flowmeter address still switches to
            // the HighLeakFlowmeter entry.
            if (IsFlowMeter(address))
            {
                if (!CheckParameters( address,  ref  draft, "HighLeakFlowmeter" ) )
                    return false;
                return Lan.Set(address, repeater, "HighLeakFlowmeter", ref draft);
            }
            if (!CheckParameters( address,  ref  draft, "HighLeak" ) )
                return false;

            return Lan.Set(address, repeater, "HighLeak", ref draft);
        }
        /// <summary>
        /// définition du paramètre LowLeak d'un WaveFlow démontable version 4800
        /// </summary>
        public bool SetFourInputsLowLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsLowLeak" ) )
                return false;

            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }
            return Lan.Set(address, repeater, "FourInputsLowLeak", ref draft);
        }
        /// <summary>
        /// Régle la valeur du seuil supérieur de détection des fuites du compteur
        /// </summary>
        /// <param name="address">adresse sur 10 caracteres du compteur</param>
        /// <param name="repeater">adresse du répeter</param>
        public bool SetFourInputsHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "FourInputsHighLeak" ) )
                return false;

            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }
            return Lan.Set(address, repeater, "FourInputsHighLeak", ref draft);
        }

        /// <summary>
        /// Régle les heures de réveil d'un Flowmeter
        /// </summary>
        public bool SetWakeUp(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "WakeUp" ) )
                return false;

            // Writing goes through the generic port Set for all modules, flowmeters included,
            // although GetWakeUp reads flowmeters directly over radio.
            return Lan.Set(address, repeater, "WakeUp", ref draft);
        }
        /// <summary>
        /// enregistre la configuration du champ OperationModes dans un compteur ou module
        /// </summary>
        public bool SetOperationModes(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "OperationModes" ) )
                return false;

            return Lan.Set(address, repeater, "OperationModes", ref draft);
        }
        /// <summary>
        /// enregistre la configuration du champ ExtendedOperationModes dans un compteur ou module
        /// </summary>
        public bool SetExtendedOperationModes(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ExtendedOperationModes" ) )
                return false;

            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            return Lan.Set(address, repeater, "ExtendedOperationModes", ref draft);
        }
        /// <summary>
        /// enregistre la configuration du champ status dans un compteur ou module
        /// </summary>
        public bool SetStatus(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "Status" ) )
                return false;

            return Lan.Set(address, repeater, "Status", ref draft);
        }
        /// <summary>
        /// enregistre la configuration du champ ReverseHighLeak d'un module WaveFlow variante USA
        /// </summary>
        public bool SetReverseHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ReverseHighLeak" ) )
                return false;

            if ((!IsWaveFlow(address)) && (!IsWaveFlowUSA(address)))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            return Lan.Set(address, repeater, "ReverseHighLeak", ref draft);
        }
        /// <summary>
        /// enregistre la configuration du champ SpecialReverseHighLeak d'un module WaveFlow variante USA modèle 2C
        /// </summary>
        public bool SetSpecialReverseHighLeak(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "SpecialReverseHighLeak" ) )
                return false;

            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            return Lan.Set(address, repeater, "SpecialReverseHighLeak", ref draft);
        }

        /// <summary>
        /// enregistre la configuration du champ AlarmConfiguration d'un module WaveFlow variante USA
        /// </summary>
        public bool SetAlarmConfiguration(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "AlarmConfiguration" ) )
                return false;

            if (IsFlowMeter(address))
            {
                draft.SetAttribute("Error", (ErrorEnum.XML_InvalidForModule));
                return false;
            }

            // The draft goes to the port with whatever attributes it carries, including NbCall and
            // NbLag if it came from GetAlarmConfiguration.
            return Lan.Set(address, repeater, "AlarmConfiguration", ref draft);
        }

        /// <summary>
        /// reset de la Date de la battery d'un module WaveFlow variante USA
        /// </summary>
        internal bool ResetBatteryLifeDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ResetBatteryLifeDate" ) )
                return false;

            // The reply is accepted only in one of the exact forms below. Anything else keeps
            // Send and Receive on the draft.
            string send = "11019006000000000000";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (draft == null)
                draft = draftdocument.CreateElement("ResetBatteryLifeDate");

            // A null or empty reply records Send next to the port's error text.
            if (receive == null || receive.Length == 0)
            {
                draft.SetAttribute("Send", send);
                draft.SetAttribute("Error", error);
                return false;
            }
            if (receive.Equals("9101900600") || receive.Equals("91019000") || receive.Equals("9100"))
            {
                return true;
            }
            else
            {
                draft.SetAttribute("Receive", receive);
                draft.SetAttribute("Send", send);
                return false;
            }
        }
        /// <summary>
        /// reset de la Date de la battery d'un module WaveFlow variante USA
        /// </summary>
        internal bool ResetBatteryLifeDate(string address, string repeater, ref string error)
        {
            // Passes a null draft, so CheckParameters creates one. On failure, that element's
            // Error attribute becomes the returned text.
            XmlElement draftE = null;

            if (ResetBatteryLifeDate(address, repeater, ref draftE))
            {
                error = null;
                return true;
            }
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// reset de la Date du de coupure de fil
        /// </summary>
        internal bool ResetWireCutDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ResetWireCutDate" ) )
                return false;

            // The fixed frame is sent unchanged. The reply carries one result byte per reset item,
            // at characters 6-7 and 10-11, four characters apart.
            string send = "110291060000000000009206000000000000";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive == null || receive.Length == 0)
            {
                if (draft == null)
                    draft = draftdocument.CreateElement("ResetWireCutDate");
                draft.SetAttribute("Error", error);
                return false;
            }

            bool retValue = true;
            
            // Both result bytes are checked even after the first one fails. retValue takes the
            // result of each Lan.Error call and is not reset by a later item that passes.
            for (Int16 i = 0; i < 2; i++)
            {
                if (receive.Length < (6 + (i * 4)) + 2)
                {
                    if (draft == null)
                        draft = draftdocument.CreateElement("ResetWireCutDate");
                    retValue = Lan.Error(ref draft, ErrorEnum.COM_RadioError, i);
                }
                else
                {
                    // error is reused here to hold the two-character result byte. It is not text
                    // returned to the caller.
                    error = receive.Substring(6 + (i * 4), 2);
                    if (!error.Equals("00"))
                    {
                        if (draft == null)
                            draft = draftdocument.CreateElement("ResetWireCutDate");
                        retValue = Lan.Error(ref draft, "invalid radio parameter", i);
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// reset de la Date du de coupure de fil
        /// </summary>
        internal bool ResetWireCutDate(string address, string repeater, ref string error)
        {
            XmlElement draftE = null;

            if (ResetWireCutDate(address, repeater, ref draftE))
            {
                error = null;
                return true;
            }
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// reset de la Date du de coupure de fil
        /// </summary>
        internal bool ResetFourInputsWireCutDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ResetFourInputsWireCutDate" ) )
                return false;
            
            if (IsFlowMeter(address))
            {
                if (draft == null)
                    draft = draftdocument.CreateElement("ResetFourInputsWireCutDate");
                
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            // Fixed frame for four reset items. Their result bytes are read at characters 6, 10,
            // 14 and 18.
            string send = "11049106000000000000920600000000000095060000000000009606000000000000";

            bool retValue = true;
            // Starts empty and is passed to RadioExchange, so any port error text leads the
            // accumulated message.
            string errorId="";
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref errorId);

            if (receive == null)
            {
                if (draft == null)
                    draft = draftdocument.CreateElement("ResetFourInputsWireCutDate");
                
                draft.SetAttribute("Error", errorId);
                return false;
            }

            int length = 6;
            for (int i = 0; i < 4; i++ )
            {
                // A short reply or a byte other than "00" appends COM_InvalidParamValue and the
                // item number to errorId. Several failures therefore build one text; with empty
                // starting text, items 1 and 3 give "invalid parameter value : 1invalid parameter
                // value : 3".
                if (receive.Length < (length + 2) || !receive.Substring(length,2).Equals("00") )
                {
                    if (draft == null)
                        draft = draftdocument.CreateElement("ResetFourInputsWireCutDate");
                    
                    errorId = errorId + ErrorEnum.COM_InvalidParamValue + i.ToString();
                    retValue = false;
                }
                length += 4;
            }
            // The draft receives the accumulated text only when at least one item failed.
            if (!retValue)
                draft.SetAttribute("Error", errorId);
            return retValue;
        }
        /// <summary>
        /// reset de la Date du de coupure de fil
        /// </summary>
        internal bool ResetFourInputsWireCutDate(string address, string repeater, ref string error)
        {
            XmlElement draftE = null;

            if (ResetFourInputsWireCutDate(address, repeater, ref draftE))
            {
                error = null;
                return true;
            }
            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// reset de la Date des fins de course du reed
        /// </summary>
        internal bool ResetReedDefaultDate(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters( address,  ref  draft, "ResetReedDefaultDate" ) )
                return false;
            
            if (IsFlowMeter(address))
            {
                if (draft == null)
                    draft = draftdocument.CreateElement("ResetReedDefaultDate");
                
                draft.SetAttribute("Error", ErrorEnum.XML_InvalidForModule);
                return false;
            }
            if (address == null || address.Length == 0)
            {
                if (draft == null)
                    draft = draftdocument.CreateElement("ResetReedDefaultDate");
                
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidAddress);
                return false;
            }
            // Same two-item result check as ResetWireCutDate, with its own fixed frame.
            string send = "110293060000000000009406000000000000";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);
            if (receive == null || receive.Length == 0)
            {
                if (draft == null)
                    draft = draftdocument.CreateElement("ResetReedDefaultDate");
                
                draft.SetAttribute("Error", error);
                return false;
            }
            bool retValue = true;
            
            // As in ResetWireCutDate, a short reply gives COM_RadioError and a non-"00" byte gives
            // "invalid radio parameter", each with the item index 0 or 1.
            for (Int16 i = 0; i < 2; i++)
            {
                if (receive.Length < (6 + (i * 4)) + 2)
                {
                    if (draft == null)
                        draft = draftdocument.CreateElement("ResetReedDefaultDate");
                    retValue = Lan.Error(ref draft, ErrorEnum.COM_RadioError, i);
                }
                else
                {
                    error = receive.Substring(6 + (i * 4), 2);
                    if (!error.Equals("00"))
                    {
                        if (draft == null)
                            draft = draftdocument.CreateElement("ResetReedDefaultDate");
                        retValue = Lan.Error(ref draft, "invalid radio parameter", i);
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// reset de la Date des fins de course du reed
        /// </summary>
        internal bool ResetReedDefaultDate(string address, string repeater, ref string error)
        {
            XmlElement draftE = null;

            if (ResetReedDefaultDate(address, repeater, ref draftE))
            {
                error = null;
                return true;
            }
            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// ouvre l'actionneur du SV
        /// </summary>
        public bool SetSVOpen(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters(address, ref draft, "SVOpen"))
                return false;

            // Request "3000". The draft gets SVOpen "true" when the second reply byte is "00";
            // otherwise it gets "false" plus an error that quotes the reply.
            string send = "3000";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive != null)
            {
                if (!receive.Substring(2, 2).Equals("00"))
                {
                    draft.SetAttribute("SVOpen", "false");
                    return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamValue + "response (" + receive + ")");
                }
                draft.SetAttribute("SVOpen", "true");
                return true;
            }

            return Lan.Error(ref draft, error);
            
        }

        /// <summary>
        /// ouvre l'actionneur du SV
        /// </summary>
        public bool SetSVOpen(string address, string repeater, string draft, ref string error)
        {
            // The typed call runs only if the text parsed. On either failure draft becomes null,
            // and Error is read from the element that GetDraftFromString or SetSVOpen wrote.
            XmlElement draftE = null;

            if (GetDraftFromString("SVOpen", draft, ref draftE))
            if (SetSVOpen(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }
            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// ferme l'actionneur SV
        /// </summary>
        public bool SetSVClose(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters(address, ref draft, "SVClose"))
                return false;

            // Request "3001", checked the same way as SetSVOpen, with the outcome recorded in
            // SVClose.
            string send = "3001";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);
            if (receive != null)
            {
                if (!receive.Substring(2, 2).Equals("00"))
                {
                    draft.SetAttribute("SVClose", "false");
                    return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamValue + "response (" + receive + ")");
                }
                draft.SetAttribute("SVClose", "true");
                return true;
            }
            return Lan.Error(ref draft, error);
        }

        /// <summary>
        /// ferme l'actionneur SV
        /// </summary>
        public bool SetSVClose(string address, string repeater, string draft, ref string error)
        {
            // Same parse-then-set sequence as the SetSVOpen string form.
            XmlElement draftE = null;

            if (GetDraftFromString("SVClose", draft, ref draftE))
            if (SetSVClose(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }
            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }

         /// <summary>
        /// Nettoyer l'actionneur SV
        /// </summary>
        public bool SetSVClean(string address, string repeater, ref XmlElement draft)
        {
            if (!CheckParameters(address, ref draft, "SVClean"))
                return false;

            // Request "3002", checked the same way as SetSVOpen, with the outcome recorded in
            // SVClean.
            string send = "3002";
            string error = null;
            string receive = Lan.RadioExchange(address, send, repeater, m_timeoutFrame, ref error);

            if (receive != null)
            {
                if (!receive.Substring(2, 2).Equals("00"))
                {
                    draft.SetAttribute("SVClean", "false");
                    return Lan.Error(ref draft, ErrorEnum.COM_InvalidParamValue + "response (" + receive + ")");
                }
                draft.SetAttribute("SVClean", "true");
                return true;
            }

            return Lan.Error(ref draft, error);
        }

        /// <summary>
        /// Nettoyer l'actionneur SV
        /// </summary>
        public bool SetSVClean(string address, string repeater, string draft, ref string error)
        {
            // Same parse-then-set sequence as the SetSVOpen string form.
            XmlElement draftE = null;

            if (GetDraftFromString("SVClean", draft, ref draftE))
            if (SetSVClean(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }
            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        public bool IsFlowMeter(string address)
        {
            // The model number comes from the address prefix. A 15-character address reads its
            // first five characters as decimal, a 12-character one reads its first four as hex,
            // and any other length leaves 0, which matches no family. Only the low byte is
            // compared, so a prefix of "00005" or "0005" marks a flowmeter. A decimal prefix above
            // 65535 makes Convert.ToUInt16 throw OverflowException.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 5)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        public virtual bool IsWaveFlow(string address)
        {
            // Accepts low bytes 0x16, 0x30 and 0x60. For example, a 15-character address starting
            // "00022" gives 22, which is 0x16. As the only virtual predicate, it is the one a
            // subclass can change, and the four-input, extended-mode and reverse-leak guards use
            // it.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 0x16 || (model & 0xFF) == 0x30 || (model & 0xFF) == 0x60)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        public bool IsWaveFlow4800(string address)
        {
            // Same prefix rule as IsFlowMeter, accepting only low byte 0x34.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 0x34)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        public bool IsWaveFlowUSA(string address)
        {
            // Accepts only low byte 0x30, a value IsWaveFlow also accepts, so such addresses pass
            // both tests.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 0x30)
            {
                return true;
            }
            return false;
        }

        // ==================================
        //            INTERNES
        // ==================================

        /// <summary>
        /// vérifie si les parametres sont valides, crée un draft si nécessaire
        /// </summary>
        private bool CheckParameters(string address, ref XmlElement draft, string id)
        {
            // Every typed method starts here. A null draft becomes a new, unattached element named
            // after id in draftdocument. A draft whose NodeType is not Element returns false
            // without writing any Error.
            if (draft == null)
                draft = draftdocument.CreateElement(id);
            else if (draft.NodeType != XmlNodeType.Element)
                return false;

            // An empty address sets Error to COM_InvalidAddress, "invalid address : ", with
            // nothing appended.
            if (address == null || address.Length == 0)
            {
                draft.SetAttribute("Error", ErrorEnum.COM_InvalidAddress);
                return false;
            }
            return true;
        }

        /// <summary>
        /// accés en format String à GetRSSI()
        /// </summary>
        public bool GetRSSI(string address, string repeater, ref string draft, ref string error)
        {
            // Unlike the other string getters, this one never parses the caller's draft text. It
            // starts from null, so CheckParameters builds a fresh RSSI element, and the incoming
            // draft value is only overwritten.
            XmlElement draftE = null;

            if (GetRSSI(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// String form of GetAlarmConfiguration. The returned XML includes the fixed NbCall and
        /// NbLag values.
        /// </summary>
        public bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("AlarmConfiguration", draft, ref draftE);

            if (GetAlarmConfiguration(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// String form of GetBatteryLifeCounter. The parse result is ignored, as in the other
        /// string getters.
        /// </summary>
        public bool GetBatteryLifeCounter(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("BatteryLifeCounter", draft, ref draftE);

            if (GetBatteryLifeCounter(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// String form of GetBatteryLifeDate, built like the other string getters.
        /// </summary>
        public bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("BatteryLifeDate", draft, ref draftE);

            if (GetBatteryLifeDate(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// String form of GetDatalogPeriod. On success the returned XML carries Unit and Coef
        /// instead of MeasurePeriod.
        /// </summary>
        public bool GetDatalogPeriod(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("DatalogPeriod", draft, ref draftE);

            if (GetDatalogPeriod(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetDate()
        /// </summary>
        public bool GetDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("Date", draft, ref draftE);

            if (GetDate(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetExtendedDatalog()
        /// </summary>
        public bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("ExtendedDatalog", draft, ref draftE);

            if (GetExtendedDatalog(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetExtendedIndex()
        /// </summary>
        public bool GetExtendedIndex(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("ExtendedIndex", draft, ref draftE);

            if (GetExtendedIndex(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetExtendedOperationModes()
        /// </summary>
        public bool GetExtendedOperationModes(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("ExtendedOperationModes", draft, ref draftE);

            if (GetExtendedOperationModes(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetFirmware()
        /// </summary>
        public bool GetFirmware(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("Firmware", draft, ref draftE);

            if (GetFirmware(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetGlobalIndex()
        /// </summary>
        public bool GetGlobalIndex(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("GlobalIndex", draft, ref draftE);

            if (GetGlobalIndex(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetGroupNumber()
        /// </summary>
        public bool GetGroupNumber(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("GroupNumber", draft, ref draftE);

            if (GetGroupNumber(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetHighLeak()
        /// </summary>
        public bool GetHighLeak(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("HighLeak", draft, ref draftE);

            if (GetHighLeak(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetIndex()
        /// </summary>
        public bool GetIndex(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("Index", draft, ref draftE);

            if (GetIndex(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetFourInputsHighLeak()
        /// </summary>
        public bool GetFourInputsHighLeak(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("FourInputsHighLeak", draft, ref draftE);

            if (GetFourInputsHighLeak(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetFourInputsLowLeak()
        /// </summary>
        public bool GetFourInputsLowLeak(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("FourInputsLowLeak", draft, ref draftE);

            if (GetFourInputsLowLeak(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetFourInputsPulseWeight()
        /// </summary>
        public bool GetFourInputsPulseWeight(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("FourInputsPulseWeight", draft, ref draftE);

            if (GetFourInputsPulseWeight(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetFourInputsWireCutDate()
        /// </summary>
        public bool GetFourInputsWireCutDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("FourInputsWireCutDate", draft, ref draftE);

            if (GetFourInputsWireCutDate(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// String form of GetInternalRSSI. For a non-flowmeter address the returned error is
        /// XML_InvalidForModule.
        /// </summary>
        public bool GetInternalRSSI(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("InternalRSSI", draft, ref draftE);

            if (GetInternalRSSI(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetLeakEvents()
        /// </summary>
        public bool GetLeakEvents(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("LeakEvents", draft, ref draftE);

            if (GetLeakEvents(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetLowLeak()
        /// </summary>
        public bool GetLowLeak(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("LowLeak", draft, ref draftE);

            if (GetLowLeak(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetMonthlyDatalog()
        /// </summary>
        public bool GetMonthlyDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("MonthlyDatalog", draft, ref draftE);

            if (GetMonthlyDatalog(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;

        }
        /// <summary>
        /// accés en format String à GetOperationModes()
        /// </summary>
        public bool GetOperationModes(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("OperationModes", draft, ref draftE);

            if (GetOperationModes(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetPulseWeight()
        /// </summary>
        public bool GetPulseWeight(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("PulseWeight", draft, ref draftE);

            if (GetPulseWeight(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetReedDefaultDate()
        /// </summary>
        public bool GetReedDefaultDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("ReedDefaultDate", draft, ref draftE);

            if (GetReedDefaultDate(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetReverseHighLeak()
        /// </summary>
        public bool GetReverseHighLeak(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("ReverseHighLeak", draft, ref draftE);

            if (GetReverseHighLeak(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetReverseLeakEvents()
        /// </summary>
        public bool GetReverseLeakEvents(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("ReverseLeakEvents", draft, ref draftE);

            if (GetReverseLeakEvents(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetSpecialReverseHighLeak()
        /// </summary>
        public bool GetSpecialReverseHighLeak(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;
            GetDraftFromString("SpecialReverseHighLeak", draft, ref draftE);

            if (GetSpecialReverseHighLeak(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;

        }
        /// <summary>
        /// accés en format String à GetStatus()
        /// </summary>
        public bool GetStatus(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("Status", draft, ref draftE);

            if (GetStatus(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetWakeUp()
        /// </summary>
        public bool GetWakeUp(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("WakeUp", draft, ref draftE);

            if (GetWakeUp(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetWeeklyDatalog()
        /// </summary>
        public bool GetWeeklyDatalog(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("WeeklyDatalog", draft, ref draftE);

            if (GetWeeklyDatalog(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à GetWireCutDate()
        /// </summary>
        public bool GetWireCutDate(string address, string repeater, ref string draft, ref string error)
        {
            XmlElement draftE = null;

            GetDraftFromString("WireCutDate", draft, ref draftE);

            if (GetWireCutDate(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }


        /// <summary>
        /// crée un element XML à partir d'une chaine
        /// </summary>
        private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem)
        {
            // Empty text replaces the whole shared document with one empty element named id,
            // dropping the processing instruction and the Waveflow root. Later non-empty text is
            // then parsed inside that element.
            if (draft == null || draft.Length == 0)
            {
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (XmlElement)draftdocument.FirstChild;
                return true;
            }

            try
            {
                // Non-empty text becomes the content of the current document element, replacing
                // any drafts already there, and the first child becomes the draft. Text before the
                // first tag would make FirstChild a text node and the cast would throw.
                draftdocument.DocumentElement.InnerXml = draft;
                draftElem = (XmlElement)draftdocument.DocumentElement.FirstChild;
                return true;
            }
            catch
            {
                // Any exception, from parsing or from the cast, resets the document to a bare id
                // element carrying the Error. The false result lets the string setters skip the
                // device call.
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (XmlElement)draftdocument.FirstChild;
                draftElem.SetAttribute("Error", ErrorEnum.COM_InvalidParamValue + "draft element parse error");
            }
            return false;
        }

        /// <summary>
        /// accés en format String à SetAlarmConfiguration()
        /// </summary>
        public bool SetAlarmConfiguration(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            // The nested ifs make the device call depend on a successful parse. On either failure,
            // the Error attribute on draftE, written by the parse or by the setter, is returned.
            if (GetDraftFromString("AlarmConfiguration", draft, ref draftE))
            if (SetAlarmConfiguration(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetDatalogPeriod()
        /// </summary>
        public bool SetDatalogPeriod(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            // Same two-step check as SetAlarmConfiguration. A parse failure returns the "draft
            // element parse error" text without any radio traffic.
            if (GetDraftFromString("DatalogPeriod", draft, ref draftE))
            if (SetDatalogPeriod(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetDate()
        /// </summary>
        public bool SetDate(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("Date", draft, ref draftE))
            if (SetDate(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetExtendedOperationModes()
        /// </summary>
        public bool SetExtendedOperationModes(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            // Same parse-then-set pattern; on failure draft is set to null before the Error text
            // is read.
            if (GetDraftFromString("ExtendedOperationModes", draft, ref draftE))
            if (SetExtendedOperationModes(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetGroupNumber()
        /// </summary>
        public bool SetGroupNumber(string address, string repeater, ref string draft, ref string error)
        {
            // The only Set string form here that takes draft by ref, so its caller receives the
            // updated XML on success.
            XmlElement draftE = null;

            if (GetDraftFromString("GroupNumber", draft, ref draftE))
            if (SetGroupNumber(address, repeater, ref draftE))
            {
                draft = draftE.OuterXml;
                error = null;
                return true;
            }

            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetHighLeak()
        /// </summary>
        public bool SetHighLeak(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("HighLeak", draft, ref draftE))
            if (SetHighLeak(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetIndex()
        /// </summary>
        public bool SetIndex(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            // A parse failure skips SetIndex entirely. Otherwise SetIndex's own Error, such as a
            // missing IndexA, is returned.
            if (GetDraftFromString("Index", draft, ref draftE))
            if (SetIndex(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }
            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetFourInputsHighLeak()
        /// </summary>
        public bool SetFourInputsHighLeak(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("FourInputsHighLeak", draft, ref draftE))
            if (SetFourInputsHighLeak(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetFourInputsLowLeak()
        /// </summary>
        public bool SetFourInputsLowLeak(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("FourInputsLowLeak", draft, ref draftE))
            if (SetFourInputsLowLeak(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetFourInputsPulseWeight()
        /// </summary>
        public bool SetFourInputsPulseWeight(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("FourInputsPulseWeight", draft, ref draftE))
            if (SetFourInputsPulseWeight(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetLowLeak()
        /// </summary>
        public bool SetLowLeak(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("LowLeak", draft, ref draftE))
            if (SetLowLeak(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetMonthlyDatalog()
        /// </summary>
        public bool SetMonthlyDatalog(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("MonthlyDatalog", draft, ref draftE))
            if (SetMonthlyDatalog(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;

        }
        /// <summary>
        /// accés en format String à SetOperationModes()
        /// </summary>
        public bool SetOperationModes(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("OperationModes", draft, ref draftE))
            if (SetOperationModes(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetPulseWeight()
        /// </summary>
        public bool SetPulseWeight(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("PulseWeight", draft, ref draftE))
            if (SetPulseWeight(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetReverseHighLeak()
        /// </summary>
        public bool SetReverseHighLeak(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("ReverseHighLeak", draft, ref draftE))
            if (SetReverseHighLeak(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetSpecialReverseHighLeak()
        /// </summary>
        public bool SetSpecialReverseHighLeak(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("SpecialReverseHighLeak", draft, ref draftE))
            if (SetSpecialReverseHighLeak(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetStatus()
        /// </summary>
        public bool SetStatus(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("Status", draft, ref draftE))
            if (SetStatus(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetWakeUp()
        /// </summary>
        public bool SetWakeUp(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;
            if (GetDraftFromString("WakeUp", draft, ref draftE))
            if (SetWakeUp(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }
        /// <summary>
        /// accés en format String à SetWeeklyDatalog()
        /// </summary>
        public bool SetWeeklyDatalog(string address, string repeater, string draft, ref string error)
        {
            XmlElement draftE = null;

            if (GetDraftFromString("WeeklyDatalog", draft, ref draftE))
            if (SetWeeklyDatalog(address, repeater, ref draftE))
            {
                error = null;
                draft = draftE.OuterXml;
                return true;
            }

            draft = null;
            error = draftE.GetAttribute("Error");
            return false;
        }

        /// <summary>
        /// renvoie la famille de module ou compteur à partir de l'adresse passé en paramètre
        /// </summary>
        /// <param name="address">addresse du compteur / module</param>
        /// <returns>famille</returns>
        public static string Family( string address)
		{
            // The checks run in this order and the first match wins. FamilyWaveFlow also accepts
            // 0x30, so a 0x30 address is reported as "WaveFlow". Unknown models, and lengths other
            // than 12 and 15, give null.
            if ( FamilyFlowMeter(address))
                return "FlowMeter";

            if ( FamilyWaveFlow(address) )
			    return "WaveFlow";

            if (FamilyWaveFlow4800(address))
                return "WaveFlow4800";

            if ( FamilyWaveFlowUSA(address) )
                return "WaveFlowUSA";

		    return null;
		}

        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        static bool FamilyFlowMeter(string address)
        {
            // Static copy of IsFlowMeter's test, so Family can run without an instance.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 5)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        static bool FamilyWaveFlow(string address)
        {
            // Unlike IsWaveFlow, model is an int here and 0x60 is not accepted, so Family and
            // IsWaveFlow give different answers for that model.
            int model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 0x16 || (model & 0xFF) == 0x30) // 0x60 = 96 is excluded 
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        static bool FamilyWaveFlow4800(string address)
        {
            // Static copy of IsWaveFlow4800's test for low byte 0x34.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 0x34)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// filtre de la variante WaveFlow du module Lan
        /// </summary>
        static bool FamilyWaveFlowUSA(string address)
        {
            // Static copy of IsWaveFlowUSA's test for low byte 0x30.
            ushort model = 0;

            if (15 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 5), 10);
            }
            else if (12 == address.Length)
            {
                model = Convert.ToUInt16(address.Substring(0, 4), 16);
            }
            if ((model & 0xFF) == 0x30)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// desciption des codes d'erreurs
        /// </summary>
        public class ErrorEnum
        {
            /// <summary>
            /// method is not protocol compatible
            /// </summary>
            public static string XML_InvalidForModule = "invalid method for current module";

            /// <summary>
            /// in case of XML stuff
            /// </summary>
            public static string XML_GetInvalid = "invalid Get method in the XML configuration file : ";
            /// <summary>
            /// The messages are public static fields, not constants, and most callers append a
            /// field name. For example, COM_InvalidParamValue + "Date" reads "invalid parameter
            /// value : Date", and SetPulseWeight appends the channel letter to XML_SetInvalid.
            /// </summary>
            public static string XML_SetInvalid = "invalid Set method in the XML configuration file : ";

            public static string XML_ParamInvalid = "invalid parameter in the XML configuration file : ";
            public static string XML_ParamLengthInvalid = "invalid parameter length in the XML configuration file : ";

            public static string XML_GetUndefined = "Get method not defined in the XML configuration file : ";
            public static string XML_SetUndefined = "Set method not defined in the XML configuration file : ";

            public static string XML_ParamUndefined = "parameter not defined in the XML configuration file : ";
            public static string XML_ParamLengthUndefined = "parameter length not defined in the XML configuration file : ";

            /// <summary>
            /// COM_RadioError has no trailing " : " separator, and the code here sets it as the
            /// whole Error text without a suffix.
            /// </summary>
            public static string COM_RadioError = "radio communication error";
            public static string COM_RS232Error = "rs232 communication error";
            public static string COM_InvalidParamLength = "invalid parameter length : ";
            public static string COM_InvalidParamValue = "invalid parameter value : ";
            /// <summary>
            /// CheckParameters and GetGroupNumber write this message with nothing appended.
            /// </summary>
            public static string COM_InvalidAddress = "invalid address : ";
            public static string COM_InvalidBufferSize = "invalid buffer size : ";
        }
	}
}
