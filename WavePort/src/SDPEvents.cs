/*
 * Turns raw SDP frames into event objects. Three internal factories test fixed byte positions in a
 * frame to pick a subclass (change, error, init, pairing, search or unpairing), and each subclass
 * constructor parses its fields. Every object keeps the whole frame as hex text in m_data, made by
 * Serial.binToString. The parsers read it with string offsets that are twice the byte offsets, so
 * they rely on two characters per byte. InnerXml is overridden by each subclass to give one XML
 * element, and GetData returns the hex text together with that XML.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// Also used directly as the generic event when a frame is not recognised. In that case it
    /// carries only the hex text and a timestamp.
    /// </summary>
    [Guid("CF92E041-CA1E-4c3e-A18D-4E9B769608F2")]
    public class SDPEvent : EventArgs, ISDPEvent
    {
        /// <summary>
        /// Six device bytes as 12 hex characters, filled only by subclasses that parse a device;
        /// null otherwise.
        /// </summary>
        protected string    m_device;
        /// <summary>
        /// Stays zero unless a subclass parses a transaction ID.
        /// </summary>
        protected int       m_transactionID;
        protected DateTime  m_time;

        public int TransactionID
        {
            get{ return m_transactionID;}
        }
      

        public int GetTransactionID()
        {
            return(m_transactionID);
        }
        /// <summary>
        /// Local clock time taken when the object was constructed.
        /// </summary>
        internal DateTime time
        {
            get{ return m_time;}
        }
        /// <summary>
        /// Whole frame as hex text. For example, bytes 6–7 are characters 12–15.
        /// </summary>
        protected string    m_data = null;

        /// <summary>
        /// Called implicitly by the subclass constructors, which gives them their timestamp. They
        /// then fill m_data themselves.
        /// </summary>
        protected SDPEvent()
        {
            m_time = DateTime.Now;
            
        }
        
        public SDPEvent( string str)
        {
            m_data = str;
            m_time = DateTime.Now;
        }

        /// <summary>
        /// Converts sLen bytes starting at index 0 into the stored hex text.
        /// </summary>
        public SDPEvent( byte[] byData, ushort sLen)
        {
            m_data = Serial.binToString( byData, sLen, 0);
            m_time = DateTime.Now;
        }

        /// <summary>
        /// Maps reason codes 0 to 10 to text and is used for both change and unpairing reasons. Any
        /// other value, including a negative one, gives "Unknown error".
        /// </summary>
        public static string GetText(short code)
        {
            if (0 == code)
            {
                return "Pairing accepted";
            }
            else if (1 == code)
            {
                return "Host pairing ended";
            }
            else if (2 == code)
            {
                return "No pairing";
            }
            else if (3 == code)
            {
                return "Hardware failure";
            }
            else if (4 == code)
            {
                return "Host rejected due to limited resources";
            }
            else if (5 == code)
            {
                return "Host rejected due to security reasons";
            }
            else if (6 == code)
            {
                return "Memory full";
            }
            else if (7 == code)
            {
                return "Max number of connections";
            }
            else if (8 == code)
            {
                return "Pairing not allowed";
            }
            else if (9 == code)
            {
                return "Unspecified error";
            }
            else if( 10 == code)
            {
                return "QoS is not supported";
            }
            return "Unknown error";
        }

        public virtual string InnerXml
        {
            get
            {
                return m_data;
            }
        }
        
        /// <summary>
        /// Returns the raw hex text. xml comes from the virtual InnerXml, so a subclass returns its
        /// element while the base class repeats the hex text.
        /// </summary>
        public string GetData( out string xml)
        {
            xml = InnerXml;
            return m_data;
        }

        /// <summary>
        /// Needs a frame of at least 6 bytes: byte 2 is 121 or 52 and bytes 3–4 are 0 and 4, and
        /// then byte 5 picks the subclass. For example, byte 5 = 6 gives an SDPPairing. Every other
        /// frame becomes a generic SDPEvent, so the result is never null.
        /// </summary>
        internal static SDPEvent CreateLocalEvent( byte[] byData, ushort sLen)
        {
            SDPEvent oRes = null;

            if (121 == byData[2] || 52 == byData[2])
            { // file transfer or data event Announce
                if (0 == byData[3] && 4 == byData[4])
                {
                    if (5 == byData[5])
                    {	// search local
                        oRes = new SDPSearch( byData, sLen);
                    }
                    else if (11 == byData[5])
                    { // change local
                        oRes = new SDPChange( byData, sLen);
                    }
                    else if (6 == byData[5])
                    { // pairing local
                        oRes = new SDPPairing( byData, sLen);
                    }
                    else if (8 == byData[5])
                    {	// unpairing local
                        oRes = new SDPUnpairing( byData, sLen);
                    }
                }        
            }
            
            if( null == oRes) {
                oRes = new SDPEvent( byData, sLen);
            }

            return oRes;

        }

        /// <summary>
        /// Unlike the other two factories, this returns null when nothing matches, so callers must
        /// check the result. It reads up to byte 12, so a frame that reaches this test must have at
        /// least 13 bytes.
        /// </summary>
        internal static SDPEvent CreateRemoteEvent( byte[] byData, ushort sLen)
        {
            SDPEvent oRes = null;

            if (130 == byData[2] && 243 == byData[9])
            {
                if (0 == byData[10])
                {
                    // This unbraced if governs the whole else-if chain, so byte 12 is tested only
                    // when byte 11 is 4.
                    if (4 == byData[11])
                        if (3 == byData[12])
                        { // init response
                            oRes = new SDPInit( byData, sLen);
                        }
                        else if (5 == byData[12])
                        {	// search remote
                            oRes = new SDPSearch( byData, sLen);
                        }
                        else if (11 == byData[12])
                        { // change remote
                            oRes = new SDPChange( byData, sLen);
                        }
                        else if (1 == byData[12])
                        {	// error remote
                            oRes = new SDPError( byData, sLen);
                        }
                }
                else if (255 == byData[10])
                {	// error remote
                    oRes = new SDPError( byData, sLen);
                }
            }
           
            return oRes;
        }

        /// <summary>
        /// Only byte 2 and byte 5 are tested here. Pairing and unpairing frames with other
        /// sub-types fall back to a generic SDPEvent.
        /// </summary>
        internal static SDPEvent CreateRoutingEvent( byte[] byData, ushort sLen)
        {
            SDPEvent oRes = null;

            if (58 == byData[2])
            { // file transfer or data event Announce
                if (6 == byData[5])
                { // pairing routing
                    oRes = new SDPPairing( byData, sLen);
                }
                else if (8 == byData[5])
                {	// unpairing routing
                    oRes = new SDPUnpairing( byData, sLen);
                }
            }

            if (oRes == null)
            {
                oRes = new SDPEvent(byData, sLen);
            }

            return oRes;
        }
    };




    /// <summary>
    /// The change counts as accepted when the stored reason is zero.
    /// </summary>
    public class SDPChange : SDPEvent, ISDPChange
    {
        private short m_reason;

        public bool ChangeAccepted
        {
            get{ return(0 == m_reason);}
        }

        public bool GetChangeAccepted()
        {
            return(0 == m_reason);
        }

        public short Reason
        {
            get{return m_reason;}
        }

        public short GetChangeReason(out string text)
        {   text = SDPEvent.GetText(m_reason);
            return m_reason;
        }

        public string GetReason
        {
            get{return SDPEvent.GetText(m_reason);}
		}

		/// <summary>
		/// In the local layout, the transaction ID is bytes 6–7, the status is byte 11 and the
		/// reason is byte 12. A remote frame shifts all of these by 7, so the transaction ID is
		/// read from characters 26–29 and the status from byte 18.
		/// </summary>
		public SDPChange( byte[]  byData, ushort sLen)
		{
			m_data = Serial.binToString( byData, sLen, 0);
			int offset = (130 == byData[2]) ? 7 : 0;	// remote: the F3 payload follows the 6-byte address
			m_transactionID = Convert.ToInt16(m_data.Substring(12 + 2 * offset, 4),16);
			short chngCode = Convert.ToInt16(byData[10 + offset]);

			// A zero status forces reason 0 whatever byte 12 + offset holds. A nonzero status
			// takes that byte, and if it is also 0 the change still counts as accepted.
			if(byData[11 + offset] == 0)
			{
				m_reason = 0;
			}
			else
			{
				m_reason = Convert.ToInt16(byData[12 + offset]);
			}

		}

        public override string InnerXml
        {
            get
            {
                // The reason text is added only when the change was rejected.
                string str = "<SDPChange ChangeAccepted=\"";
                
                if( 0 == m_reason) {
                    str = str + true.ToString() + "\"/>";
                }else {
                    str = str + false.ToString() + "\" Reason=\"" + SDPEvent.GetText(m_reason) + "\" />";
                }
                return str;
            }
        }
    }

    /// <summary>
    /// Keeps the whole frame as hex text without parsing it. GetError and ErrorInfo both hand that
    /// text out.
    /// </summary>
    public class SDPError : SDPEvent, ISDPError
    {
        private int m_errCode = 0;

        public int ErrorCode
        {
            get{return m_errCode;}
        }

        public int GetError(out string text) 
        {
            text = m_data;
            return m_errCode;
        }

        public string ErrorInfo
        {
            get{return m_data;}
        }

        public SDPError( string address, string data)
        {
            // Stores data exactly as given.
            m_data= data;
            m_time = DateTime.Now;
        }

        public SDPError( byte[] byData, ushort sLen)
        {
            m_data = Serial.binToString( byData, sLen, 0);
            m_time = DateTime.Now;
        }

        public override string InnerXml
        {
            get
            {
                return("<SDPError>" + m_data + "</SDPError>");
            }
        }
    }

    public class SDPInit:  SDPEvent, ISDPInit
    {
        private bool m_response = false;

        public bool Response
        {
            get{return m_response;}
        }

        /// <summary>
        /// data is hex text of at least 20 characters, and anything shorter throws. The transaction
        /// ID is characters 12–15, and the response is true when characters 16–17 read "02".
        /// </summary>
        internal SDPInit( string address, string data)
        {
            m_device = address;
            if( data.Length < 20) { // 16+2+2 with nullptr terminator
                throw new Exception( "SDPInit buffer length with a wrong size");
            }

            m_data = data;
            m_transactionID = Convert.ToInt32( data.Substring( 12, 4), 16);
            m_response = m_data.Substring(16, 2).Equals("02");            
        }
        /// <summary>
        /// Accepts only the remote init signature that CreateRemoteEvent tests and throws for
        /// anything else. The device is bytes 3–8, the transaction ID is bytes 13–14, and the
        /// response is true when byte 16 is 1.
        /// </summary>
        public SDPInit( byte[]  byData, ushort sLen)
        {
            m_data = Serial.binToString(byData, sLen, 0);
            if( 130 == byData[2] && 243 == byData[9] && 0 == byData[10] && 4 == byData[11] && 3 == byData[12])
            {   // 286 event
                m_device = m_data.Substring(6, 12);
                m_transactionID = Convert.ToInt16(m_data.Substring(26, 4),16);
                m_response = m_data.Substring(32, 2).Equals("01");
            }else {
                throw new Exception("SDPInit buffer mismatch");
            }
        }
        public override string InnerXml
        {
            get
            {
                return "<SDPInit Device=\"" + m_device + "\" Response=\"" + m_response.ToString() + "\" TransactionID=\"" + m_transactionID + "\" />";
            }
        }

        public bool GetResponse()
        {
            return m_response ;
        }
    }

    public class SDPPairing : SDPEvent, ISDPPairing
    {
        private string m_pairingDevice;
        private string m_cod;
        /// <summary>
        /// null rather than an empty array when the frame lists no route entries.
        /// </summary>
        private string[] m_route = null;
        private short m_linkQoSRssi;
        private short m_linkQoSBi;
        private short m_linkQoSCount;

        public string TerminalDevice
        {
            get{return m_device;}
        }

        public string PairingDevice
        {
            get{return m_pairingDevice;}
        }

        public string TerminalClassOfDevice
        {
            get{return m_cod;}
        }

        /// <summary>
        /// The first of the nine class bytes, read as hex. It returns -1 when the class text is
        /// missing or is not 18 characters. For example, class text starting "0A" gives 10.
        /// </summary>
        public short ProductCode
        {
            get
            {
                if( null == m_cod || 18 != m_cod.Length) {
                    return -1;
                }
                return Convert.ToInt16( m_cod.Substring(0, 2), 16);
            }
        }

        /// <summary>
        /// The 16 characters after the first byte of the class text, under the same length rule as
        /// ProductCode.
        /// </summary>
        public string UserFriendlyProductCode
        {
            get
            {
                if( null == m_cod ||18 != m_cod.Length) {
                    return null;
                }

                return m_cod.Substring(2);
            }
        }

        public short LinkQoSRssi
        {
            get
            { 
                return m_linkQoSRssi;
            }
        }

        public short LinkQoSBi
        {
            get
            { 
                return m_linkQoSBi;
            }

        }

        public short LinkQoSCount
        {
            get
            { 
                return m_linkQoSCount;
            }

        }

        public  string[] Route
        {
            get
            { 
                return m_route;
            }

        }

        /// <summary>
        /// Joins the entries with commas and no spaces, so two entries x and y give "x,y". It
        /// returns null when there are no routes.
        /// </summary>
        public string CSVRoute
        {
            get
            {
                if( null == m_route) {
                    return null;
                }

                string csvRoute = "";

                foreach( string address in m_route) {
                    if( 0 < csvRoute.Length) {
                        csvRoute += ("," + address);
                    }else {
                        csvRoute += address;
                    }
                }

                return csvRoute;
            }
        }

        /// <summary>
        /// For local or routing frames, the transaction ID is bytes 6–7, the device is bytes 9–14,
        /// the pairing device is bytes 15–20, the class is bytes 21–29, RSSI is byte 30, Bi is byte
        /// 31 and the count is bytes 32–33. Any other frame type leaves everything except m_data
        /// unset.
        /// </summary>
        public SDPPairing( byte[]  byData, ushort sLen)
        {
            m_data = Serial.binToString(byData, sLen ,0);
            if( 52 == byData[2] || 121 == byData[2] || 58 == byData[2])
            {   // SDP local or routing
                m_transactionID = Convert.ToInt16(m_data.Substring(12, 4), 16);
                short transactionID = Convert.ToInt16(byData[8]);
                m_device = m_data.Substring(18, 12);
                m_pairingDevice = m_data.Substring(30, 12);
                m_cod = m_data.Substring(42, 18);
                m_linkQoSRssi = Convert.ToInt16(byData[30]);
                m_linkQoSBi = Convert.ToInt16(byData[31]);
                m_linkQoSCount = Convert.ToInt16(m_data.Substring(64, 4),16);

                // Byte 34 gives the number of entries, each 6 bytes long starting at byte 35. For
                // example, 2 entries are characters 70–81 and 82–93. The frame must be long enough
                // to hold them, or Substring throws.
                int nbRoute = Convert.ToInt32(byData[34]);
                if( 0 == nbRoute) {
                    m_route = null;
                }else {
                    m_route = new string[nbRoute];
                    for( int i = 0; i < nbRoute; i++) {
                        m_route[i] = m_data.Substring(70 + i * 12, 12);
                    }
                }
            }
        }

        public override string InnerXml
        {
		    get
		    {
                // The route elements come after LinkQoS here, while SDPSearch puts them before it.
                String str = "<SDPPairing TransactionID=\"" + m_transactionID.ToString() +
                    "\" TerminalDevice=\"" + TerminalDevice.ToString() +
                    "\" PairingDevice=\"" + PairingDevice.ToString() +
                    "\" TerminalClassOfDevice=\"" + m_cod +
                    "\">";

                str = str + "<LinkQoS RSSI=\"" + m_linkQoSRssi.ToString() + "\" Bi=\"" + m_linkQoSBi.ToString() +
                    "\" Count=\"" + m_linkQoSCount.ToString() + "\"></LinkQoS>";

                if( null != m_route && 0 < m_route.Length) {
                    foreach( string route in m_route) {
                        str = str + "<route>" + route + "</route>";
                    }
                }

            str += "</SDPPairing>";

            return str;
            }
        }
        /// <summary>
        /// Copies the stored fields. productCode and userFriendlyProductCode follow the same length
        /// rule as their properties.
        /// </summary>
        public void GetParameters(out string terminalDevice, out string pairingDevice, out string terminalClassOfDevice,
            out short productCode, out string userFriendlyProductCode, out short linkQoSRssi, 
            out short linkQoSBi, out short linkQoSCount)
        {
            terminalDevice = m_device;
            pairingDevice = m_pairingDevice;
            terminalClassOfDevice = m_cod;
            productCode = ProductCode;
            userFriendlyProductCode = UserFriendlyProductCode;
            linkQoSRssi = m_linkQoSRssi;
            linkQoSBi = m_linkQoSBi;
            linkQoSCount= m_linkQoSCount;
        }

        public string GetRoute()
        {
            return CSVRoute;
 
        }
    }

    public class SDPSearch : SDPEvent, ISDPSearch
    {
        /// <summary>
        /// True when the status byte or status text is nonzero. SearchStatus and the status out
        /// value both return this flag, so true means the search failed.
        /// </summary>
        private bool m_searchFailure;
        private string m_rootdevice;
        private string m_cod;
        private string[] m_route = null;
        private short m_linkQoSRssi;
        private short m_linkQoSBi;
        private short m_linkQoSCount;


        public string Device
        {
            get{return m_device;}
        }
        public bool SearchStatus
        {
            get {return m_searchFailure;}
        }

        public string RootDevice
        {
            get{return m_rootdevice;}
        }

        public string ClassOfRootDevice
        {
            get{return m_cod;}
        }

        public short ProductCode
        {
            get{
                if( null == m_cod || 18 != m_cod.Length) {
                    return -1;
                }
                return Convert.ToInt16( m_cod.Substring(0, 2), 16);
            }
        }

        public string UserFriendlyProductCode
        {
            get
            {
                if( null == m_cod ||18 != m_cod.Length) {
                    return null;
                }

                return m_cod.Substring(2);
            }
        }

        public string[] Route
        {
            get{return m_route;}
        }

        public string CSVRoute
        {
            get
            {
                if( null == m_route) {
                    return null;
                }

                string csvRoute = "";
                foreach( string address in m_route) {
                    if( 0 < csvRoute.Length) {
                        csvRoute += ("," + address);
                    }else {
                        csvRoute += address;
                    }
                }

                return csvRoute;
            }
        }

        public short LinkQoSRssi
        {
            get{ return m_linkQoSRssi;}
        }

        public short LinkQoSBi
        {
            get{ return m_linkQoSBi;}
        }

        public short LinkQoSCount
        {
            get {return m_linkQoSCount;}
        }

        /// <summary>
        /// Parses hex text that begins "f300", in any letter case, and throws for anything else.
        /// The device comes from the address argument. On failure only the device and the flag are
        /// set.
        /// </summary>
        public SDPSearch( string address, string data)
        {
            m_data = data;
            if( m_data.Substring( 0, 4).ToLower().Equals("f300"))
            {
                m_device = address;
                short nrx = Convert.ToInt16( m_data.Substring(12, 2), 16);
                // Characters 14–15 are the status. Everything after them is read only when the
                // status is "00".
                m_searchFailure = !m_data.Substring(14, 2).Equals("00");
                if( !m_searchFailure)
                {   
                    m_transactionID = Convert.ToInt16( m_data.Substring(8, 4), 16);
                    m_rootdevice = m_data.Substring(16, 12);
                    m_cod = m_data.Substring(28, 18);
                    m_linkQoSRssi = Convert.ToInt16( m_data.Substring(46,2), 16);
                    m_linkQoSBi = Convert.ToInt16( m_data.Substring(48,2), 16);
                    m_linkQoSCount = Convert.ToInt16( m_data.Substring(50, 4), 16);

                    // Characters 54–55 give the entry count, and each entry is 12 characters
                    // starting at character 56.
                    int nbRoute = Convert.ToInt32(m_data.Substring(54,2), 16);
                    if( 0 == nbRoute) {
                        m_route = null;
                    }else {
                        m_route = new string[nbRoute];
                        for( int i = 0; i < nbRoute; i++) {
                            m_route[i] = m_data.Substring(56 + i * 12, 12);
                        }
                    }
                }

                return;
            }

            throw new Exception( "wrong message");
        }

        /// <summary>
        /// Handles the local layout and the remote layout and throws for any other frame.
        /// </summary>
        public SDPSearch(byte[] byData, ushort sLen)
        {
			m_data = Serial.binToString(byData, sLen ,0);
            // The local layout is tested only through byte 2 and byte 3 = 0. It leaves m_device
            // null, so InnerXml omits Device.
            if( (121 == byData[2] || 52 == byData[2]) && 0 == byData[3])
            {   // SDP local
                short nrx = Convert.ToInt16(byData[8]);
                // Byte 9 is the status. The transaction ID is bytes 6–7, the root device bytes
                // 10–15, the class bytes 16–24, RSSI byte 25, Bi byte 26, the count bytes 27–28,
                // and the route count byte 29, with entries from byte 30.
                m_searchFailure = 0 == byData[9] ? false : true;
                if( !m_searchFailure)
                {   
                     m_transactionID = Convert.ToInt16(m_data.Substring(12, 4), 16);
                     m_rootdevice = m_data.Substring(20, 12);
                     m_cod = m_data.Substring(32, 18);
                     m_linkQoSRssi = Convert.ToInt16(byData[25]);
                     m_linkQoSBi = Convert.ToInt16(byData[26]);
                     m_linkQoSCount = Convert.ToInt16(m_data.Substring(54, 4),16);
                    
                     int nbRoute = Convert.ToInt32(byData[29]);
                     if( 0 == nbRoute ){
                         m_route = null;
                     }else {
                         m_route = new string[nbRoute];
                         for( int i = 0; i < nbRoute; i++) {
                             m_route[i] = m_data.Substring(60 + i * 12, 12);
                         }
                     }
                }
                return;
            }

            // The remote layout shifts the fields. The device is bytes 3–8 and the status byte 16.
            // The transaction ID is bytes 13–14, the root device bytes 17–22, the class bytes
            // 23–31, RSSI byte 32, Bi byte 33, the count bytes 34–35, and the route count byte 36,
            // with entries from byte 37.
            if( 130 == byData[2] && 243 == byData[9] && 0 == byData[10] && 4 == byData[11] && 5 == byData[12])
            {   // SDP remote
                m_device = m_data.Substring(6, 12);
                short nrx = Convert.ToInt16(byData[15]);
                m_searchFailure = 0 == byData[16] ? false : true;
                if( !m_searchFailure)
                {   
                    m_transactionID = Convert.ToInt16(m_data.Substring(26, 4), 16);
                    m_rootdevice = m_data.Substring(34, 12);
                    m_cod = m_data.Substring(46, 18); // 9 byte plus null terminator
                    m_linkQoSRssi = Convert.ToInt16(byData[32]);
                    m_linkQoSBi = Convert.ToInt16(byData[33]);
                    m_linkQoSCount = Convert.ToInt16(m_data.Substring(68, 4),16);
                    int nbRoute = Convert.ToInt32(byData[36]);
                    if( 0 == nbRoute) {
                        m_route = null;
                    }else {

                        m_route = new string[nbRoute];
                        for( int i = 0; i < nbRoute; i++) {
                       
                            m_route[i] = m_data.Substring(74 + i * 12, 12);
                        }
                    }
                }
                return;
            }

            throw new Exception("Unknown SDP search result");
        }

        public override string InnerXml
        {
            get
            {
                // A failed search gives only the SearchFailure attribute. Device appears only when
                // it was set, which happens for the remote and string constructors.
                string str = "<SDPSearch";
                if( !m_searchFailure) {
                    if( m_device != null) {
                        str = str + " Device=\"" + m_device + "\"";
                    }

                    str = str + " TransactionID=\"" + m_transactionID.ToString() +
                        "\" RootDevice=\"" + RootDevice.ToString() + "\" ClassOfRootDevice=\"" + m_cod +
                        "\">";
                    if( null != m_route && 0 < m_route.Length) {
                        foreach( string route in m_route) {
                            str = str + "<route>" + route + "</route>";
                        }
                    }

                    str = str + "<LinkQoS RSSI=\"" + m_linkQoSRssi.ToString() + "\" Bi=\"" + m_linkQoSBi.ToString() +
                        "\" Count=\"" + m_linkQoSCount.ToString() + "\"></LinkQoS>";
                }else {
                    str = str + " SearchFailure=\"" + m_searchFailure.ToString() + "\" >"; 
                }

            str += "</SDPSearch>";

            return str;
            }
        }
        /// <summary>
        /// status carries m_searchFailure, so true means the search failed.
        /// </summary>
        public void GetParameters(out string terminalDevice, out bool status, out string rootDevice, out string classOfRootDevice,
            out short linkQoSRssi, out short linkQoSBi, out short linkQoSCount)
        {
            terminalDevice = m_device;
            status = m_searchFailure;
            rootDevice = m_rootdevice;
            classOfRootDevice = m_cod;
            linkQoSRssi = m_linkQoSRssi;
            linkQoSBi = m_linkQoSBi;
            linkQoSCount = m_linkQoSCount;
        }
        public string GetRoute()
        {
            return CSVRoute;
        }

    }

    public class SDPUnpairing : SDPEvent, ISDPUnpairing
    {
        private string m_unpairingDevice;
        private short m_reason;
        private string[] m_route = null;

        public string TerminalDevice
        {
            get{return m_device;}
        }

        public string UnpairingDevice
        {
            get{return m_unpairingDevice;}
        }

        public bool UnpairingAccepted
        {
            get{return(0 == m_reason);}
        }

        public short Reason
        {
            get{return m_reason;}
		}

        public string GetReason
        {
            get{return SDPEvent.GetText(m_reason);}
        }

        public string [] Route
        {
            get{return m_route;}
        }

        public string CSVRoute
        {
            get
            {
                if( null == m_route) {
                    return null;
                }

                string csvRoute = "";

                foreach( string address in m_route) {
                    if( 0 < csvRoute.Length) {
                        csvRoute += ("," + address);
                    }else {
                        csvRoute += address;
                    }
                }

                return csvRoute;
            }
        }

        /// <summary>
        /// No frame type is checked, since both CreateLocalEvent and CreateRoutingEvent build this
        /// class. The transaction ID is bytes 6–7, the device is bytes 9–14, the unpairing device
        /// is bytes 15–20 and the reason is byte 21.
        /// </summary>
        public SDPUnpairing( byte[]  byData, ushort sLen)
        {
            m_data = Serial.binToString(byData, sLen ,0);
            m_transactionID = Convert.ToInt16(m_data.Substring(12, 4), 16);
            short transactionID = Convert.ToInt16(byData[8]);
            m_device = m_data.Substring(18, 12);
            m_unpairingDevice = m_data.Substring(30, 12);
            m_reason = Convert.ToInt16(byData[21]);
            // Byte 22 gives the number of entries, each 6 bytes long starting at byte 23
            // (character 46).
            int nbRoute = Convert.ToInt16(byData[22]);
            if( 0 == nbRoute) {
                m_route = null;
            }else {
                m_route = new string[nbRoute];
                for( int i = 0; i < nbRoute; i++) {
                    m_route[i] = m_data.Substring(46 + i * 12, 12);
                }
            }
        }

        public override string InnerXml
        {
            get
            {
                // Gives the reason as a number, not as text. The devices and routes are included
                // only when the reason is 0.
                string str = "<SDPUnpairing TransactionID=\"" + m_transactionID.ToString() + "\" UnpairingAccepted=\"";
                if( 0 == m_reason) {
                    str = str + true.ToString() + "\"";
                }else {
                    str = str + false.ToString() + "\" Reason=\"" + m_reason.ToString() + "\"";
               }

                if( 0 == m_reason) {
                    str = str + " TerminalDevice=\"" + TerminalDevice.ToString() + "\" UnpairingDevice=\"" + m_unpairingDevice + "\">";
                    if( null != m_route && 0 < m_route.Length) {
                        foreach( string route in m_route) {
                        str = str + "<route>" + route + "</route>";
                        }
                    }

                }else {
                    str += ">";
                }

            str += "</SDPUnpairing>";

                return str;
            }
        }
        /// <summary>
        /// accepted, sReason and strReason all come from the one stored reason code.
        /// </summary>
        public void GetParameters(out string terminalDevice, out string unpairingDevice, out bool accepted, out short sReason, out string strReason)
        {
            terminalDevice = m_device;
            unpairingDevice = m_unpairingDevice;
            accepted = this.UnpairingAccepted;
            sReason = this.Reason;
            strReason = this.GetReason;
        }
        public string GetRoute()
        {
            return CSVRoute;
 
        }
    }
}
