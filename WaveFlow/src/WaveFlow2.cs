/*
 * Builds, sends and decodes parameter read, parameter write and daily-consumption exchanges for a
 * radio device. It turns XML drafts into hex-ASCII request strings and turns response frames back
 * into XML. Each public method has a string form, which parses the draft, calls the element form
 * and serializes the possibly replaced element back, and an element form that edits the draft in
 * place. The element forms look up each parameter's offset and size in the map of the shared
 * Lan.doc and send through Lan.RadioExchange with an optional repeater route. They report failures
 * as an Error attribute on the draft instead of throwing, and ParameterHelper produces the draft
 * shape the Read and Write methods expect.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Renvetra
{
    #region WaveFlow2 class



    /// <summary>
    /// Extends WaveFlow with two more accepted addresses, a string form of ParameterHelper, and the
    /// parameter and daily-consumption exchanges; the fixed Guid gives the class a stable COM
    /// identity.
    /// </summary>
    [GuidAttribute("B618C117-DBC5-47e0-9D4C-1389D45960F5")]
    public class WaveFlow2 : WaveFlow, IWaveFlow2
    {
        public WaveFlow2()
        {
        }

        /// <summary>
        /// Returns the element overload's result as XML text; only the argument order tells the two
        /// overloads apart.
        /// </summary>
        public string ParameterHelper(bool ForWriting, string Address)
        {
            XmlElement PassBack = ParameterHelper(Address, ForWriting);
            return PassBack.OuterXml;
        }

        /// <summary>
        /// Accepts the exact strings "60" and "30" (ordinal, case-sensitive) and leaves every other
        /// address to the base rule; a null address throws here.
        /// </summary>
        public override bool IsWaveFlow(string address)
        {
            if (address.Equals("60"))
                return true;
            if (address.Equals("30"))
                return true;
            return base.IsWaveFlow(address);
        }

        //return an Xml block representing all the parameters for the Wave Flow product
        public XmlElement ParameterHelper(string Address, bool ForWriting)
        {
            // Each call builds its own XmlDocument, so every returned template belongs to a fresh
            // document.
            XmlDocument doc = new XmlDocument();

            XmlElement ret = doc.CreateElement("Parameters");
            ret = (XmlElement)doc.AppendChild(ret);

            // Only write drafts carry the bit-field elements and a Mask; a read draft lists data
            // parameters alone, because ReadParameters fills those fields from the response.
            if (ForWriting)
            {
                //Add the bit defintions
                ret.InnerXml += "<ExtendedFunctionMode BubbleUp=\"" + bool.TrueString + "\" BackFlow=\"" + bool.TrueString + "\"/>";
                ret.InnerXml += "<OpMode NbCounters=\"1\" DatalogMode=\"0\" WireCutDetect=\"true\" LowLeakDetect=\"true\" HighLeakDetect=\"true\" ReedDetect=\"true\" />";


                // Both lookups come after the two InnerXml appends, because each append reparses
                // the whole content of ret and replaces its child nodes, which would detach any
                // reference taken earlier.
                XmlElement xe = ((XmlElement)ret.SelectSingleNode("ExtendedFunctionMode"));
                XmlElement op = ((XmlElement)ret.SelectSingleNode("OpMode"));

                //Put a mask on each bit field returned in this case		
                XmlElement mask = doc.CreateElement("Mask");
                // The mask starts with every bit-field attribute set to True, so the template
                // gives all-ones mask bytes; a caller sets an entry to False to leave that bit out
                // of the mask bytes WriteParameters sends.
                mask = (XmlElement)ret.AppendChild(mask);
                foreach (XmlAttribute att in xe.Attributes)
                {
                    mask.SetAttribute(att.Name, bool.TrueString);
                }
                foreach (XmlAttribute att in op.Attributes)
                {
                    mask.SetAttribute(att.Name, bool.TrueString);
                }

            }



            // Walks the direct children of the map, the same table the Read and Write methods
            // search for offsets and sizes; the element check skips comments and text.
            XmlElement map = (XmlElement)Lan.doc.DocumentElement.SelectSingleNode("map");
            foreach (XmlNode xn in map.ChildNodes)
            {

                if( xn.NodeType.Equals(XmlNodeType.Element) ) {

                    XmlElement xe = (XmlElement)xn;
                    if (xe.GetAttribute("id").Equals("OpMode"))
                        continue;

                    // An entry is skipped when its type is Bits (bSecondary) or, for writes only,
                    // when it has an access attribute without a W (bPrimary); an entry with no
                    // access attribute is offered for both reading and writing.
                    bool bPrimary = false, bSecondary = false;

					if (xe.GetAttribute("type").Equals("Bits"))
                    {
                        bSecondary = true;
                    }

                    if(ForWriting){
					   string access= xe.GetAttribute("access");					
					   if(! StringIsNullOrEmpty(access))
                        {
                            bPrimary = access.IndexOf("W") < 0;
                        }
					}
								
					   if(!bPrimary && !bSecondary){
						XmlElement sub  = doc.CreateElement( xe.GetAttribute( "id" ));
						sub = (XmlElement) ret.AppendChild(sub);

						// A missing Default becomes "00" and is then left-padded with zeros to two
						// hex digits per byte of size; Default "5" with size 2 gives Value
						// "0x0005", and a size that does not parse leaves the text unpadded.
						string defaultValue  = xe.GetAttribute( "Default" );
						if(StringIsNullOrEmpty(defaultValue))
							defaultValue = "00";
																			
						//Pad the default value
						int iLength = 1;
						if( intTryParse(xe.GetAttribute("size"), out iLength)){
							while(defaultValue.Length < (iLength*2)){
								defaultValue = "0"+defaultValue;
							}					
						}
						
						sub.SetAttribute("Value", "0x"+defaultValue);
					}
				
				}
			
			
			
			}
			return ret;
		}

		//Remove possible error descriptions from draft to prevent
		//corruption of Draft and transaction validity.
		private void CleanupDraft(XmlElement Draft, string[] aChildren){
			//Clear any ErrorCode
			Draft.RemoveAttribute("Error");
            
			//Clear any ExtendedFunctionMode, OpMode information
			XmlElement xe;
			// Removes the first direct child with each listed name; a second child with the same
			// name stays in the draft.
			foreach(string s in aChildren){
				xe = ((XmlElement)Draft.SelectSingleNode( s ));
				if(xe != null)
                    Draft.RemoveChild(xe);				
			}
		}

		/*This function reads the parameters named in the draft from the device
		 * and writes their values back into the draft.
		 */		 

		public bool ReadParameters(string Address, string Repeaters, ref string Draft) {
		   // "AB,CD" becomes a two-hop route array; a null list sends no route at all.
		   string[] route = null;
			if( Repeaters != null)
				route = Repeaters.Split(',');
	

			XmlElement element = null;
			// An empty draft leaves element null, so the element overload returns a template with
			// an Error. Malformed XML returns a bare Parameters draft whose Error holds the
			// escaped parser message, so quotes or angle brackets in the message cannot break the
			// attribute.
			if(! StringIsNullOrEmpty(Draft)) {
				try {
					XmlDocument doc2 = new XmlDocument();
					doc2.LoadXml(Draft);
					element = doc2.DocumentElement;
				} catch(Exception e){
					Draft = "<Parameters Error=\"" + System.Security.SecurityElement.Escape(e.Message) +"\"/>";
					return false;
				}
		    }

			// The element overload may replace element through ref, which is why the result is
			// serialized from element and not from doc2.
			bool ret   = ReadParameters(Address, route, ref element);
            Draft = element.OuterXml;

            return ret;

		}

		/*This function reads the parameters named in the draft element from the device
		 * and writes their values back into the draft element.
		 */		 
		public bool ReadParameters(string Address, string[] Repeaters, ref XmlElement Draft)
		{
			
		

			int iParams = 0;
			string szParams = "";
			
			// A missing draft is answered with the read template, so the caller can keep up to ten
			// entries and call again.
			if(Draft == null){
				//Initialize draft
				Draft = ParameterHelper(Address, false);
				Draft.SetAttribute("Error", "Draft element must be specified. Select up to 10 parameters in the element");
				return false;
			}

			//Clean up the draft
			CleanupDraft(Draft, new string[]{"ExtendedFunctionMode","OpMode","Mask", "Header"});			

			// The leading // makes this lookup and the byte lookups below search all of Lan.doc,
			// so the first byte element with a matching id or offset anywhere in the document is
			// used.
			XmlElement map = (XmlElement)Lan.doc.SelectSingleNode("//map");
			//Let's first find out what to look for....
			foreach(XmlNode xn in Draft.ChildNodes){
				
				if( xn.NodeType.Equals(XmlNodeType.Element)){
					XmlElement element = (XmlElement) xn;
					// Each child whose name matches a map byte id adds its offset text and its
					// size as two hex digits; offset "0a" with size 1 and offset "10" with size 2
					// give "0a011002". Children with no map entry stay in the draft uncounted.
					XmlElement target  = (XmlElement) map.SelectSingleNode( "//byte[@id=\"" + element.Name + "\"]");
					if( target != null ){
						iParams++;				
						string s_offset = target.GetAttribute("offset");
							int size = 1;
						intTryParse( target.GetAttribute("size"), out size);
						string szSize = Convert.ToString(size, 16);
						if( szSize.Length < 2 )
							szSize = "0"+szSize;
						szParams+= s_offset + szSize;
					}
				}
			}

			// The limit is checked after the whole draft is scanned and before anything is sent.
			if( iParams > 10) {
				Draft.SetAttribute("Error", "Maximum of 10 parameters.Count is " + iParams.ToString());
				return false;
			}
			
			// The request is "18", the count as two hex digits, then the offset/size pairs; for
			// the two entries in the example above it is "18020a011002".
			string szCount = Convert.ToString(iParams, 16);
			if( szCount.Length < 2)
				szCount = "0"+szCount;

			string szRoute = null;
			if(Repeaters != null) {
				// The route is the hop count as two lowercase hex digits followed by the hops
				// joined unchanged, so {"AB","CD"} gives "02ABCD".
				szRoute = Repeaters.Length.ToString("x2") + String.Join("",Repeaters);				
			}

			string Error = null;
			string szResponse = Lan.RadioExchange(Address, "18"+szCount+szParams, szRoute, Parameters.GetRouteTimeout(Repeaters), ref Error);			

			//Deal with errors in transmission
			if(StringIsNullOrEmpty(szResponse)){					
				// A null or empty response counts as a failed exchange, and the draft carries
				// whatever text RadioExchange left in Error.
				Draft.SetAttribute("Error", Error);
				return false;
			}


			byte [] frame = Parameters.ConvertHexaToByteArray(szResponse);

			if(0x98 != frame[0] ){
				Draft.SetAttribute("Error", "Unexpected response " +szResponse);
				return false;
			}			

			// Bytes 1 and 2 are decoded even when no values follow.
			byte b1 = frame[1];
			byte b2 = frame[2];
			// These appends are why the cleanup at the start removed ExtendedFunctionMode and
			// OpMode; without it the draft would hold two of each.
			Draft.InnerXml += ReadExtendedOpMode(b1);
			Draft.InnerXml += ReadOpMode(b2);

			// Byte 3 is the number of returned values; zero ends the read with the mode elements
			// only and no Value attributes.
			byte bCount = frame[3];			
			if(0 == bCount) 					
				return true;
            
			
			int iLoop = 4;
			
            

			
			
			// The rest of the frame is parsed as repeated offset byte, size byte and that many
			// value bytes until the frame ends; bCount is not used as a limit. The bytes 0a 02 12
			// 34 give offset 0x0a and value 12 34.
			while( iLoop < frame.Length ) {				
				byte offset = frame[iLoop++];		//offset
				byte size   = frame[iLoop++];		//size
				byte[] val  = new byte[size];          
				Array.Copy(frame, iLoop, val, 0, size);	//value
				iLoop+= size;


				//Write that value into the XML
               
				string szOffset = Convert.ToString(offset, 16);
				if(szOffset.Length < 2){
					szOffset = "0"+szOffset;
				}
				
				XmlElement xe = (XmlElement)map.SelectSingleNode("//byte[@offset=\"" + szOffset + "\"]");


				if(xe != null){
					string szId = xe.GetAttribute("id");
					// Every draft child named with that id gets the value as "0x" plus hex and the
					// map size as Length, and any earlier Error on it is cleared; values whose
					// offset is not in the map are dropped.
					foreach(XmlNode xn in Draft.ChildNodes) {
									
						if(xn.Name.Equals( szId )){
							XmlElement xe2 = (XmlElement)xn;										
							string spadding  = Parameters.ConvertByteArrayToHexaString( val) ;						
							xe2.SetAttribute("Value", "0x" + spadding) ; 
							xe2.SetAttribute("Length", xe.GetAttribute("size"));
							xe2.RemoveAttribute("Error");
						}
					}
				}

			}

			return true;
		}

		/// <summary>
		/// Splits the operation mode byte: bits 0-1 NbCounters, bits 2-3 DatalogMode, bits 4-7 one
		/// flag each. For example, 0x35 gives NbCounters 1, DatalogMode 1, WireCutDetect and
		/// LowLeakDetect True, and the rest False; WriteParameters builds the same layout in
		/// reverse.
		/// </summary>
		private string ReadOpMode( byte OpMode)
		{		
			int nCounters = OpMode & 0x3;
			int iDatalog  = (OpMode & 0xc) >> 2;
			bool bWire    = 0 != (OpMode & 0x10);
			bool bLow     = 0 != (OpMode & 0x20);
			bool bHigh    = 0 != (OpMode & 0x40);
			bool bReed    = 0 != (OpMode & 0x80);

			return "<OpMode " + 
							"NbCounters=\""+ nCounters + "\" "+
							"DatalogMode=\""+ iDatalog + "\" "+
							"WireCutDetect=\""+ bWire + "\" "+
							"LowLeakDetect=\""+ bLow + "\" "+ 
							"HighLeakDetect=\""+ bHigh + "\" "+
							"ReedDetect=\""+ bReed + "\" " + 
							"/>";


		}

		/// <summary>
		/// Decodes only bit 0 (BackFlow) and bit 3 (BubbleUp), the two bits WriteParameters sets;
		/// 0x09 gives both True, and the other bits are ignored.
		/// </summary>
		private string ReadExtendedOpMode(byte ExtendedOpMode)
		{						
			bool BubbleUp = 0 != (ExtendedOpMode & 0x8);
			bool BackFlow = 0 != (ExtendedOpMode & 0x1);

			return "<ExtendedFunctionMode BubbleUp=\"" + BubbleUp +"\" "+
				                         "BackFlow=\"" + BackFlow + "\"/>";
		}

		/// <summary>
		/// Same string wrapper as the read form: an empty draft gets the write template with an
		/// Error, malformed XML gets an escaped Error draft, and the result is serialized from the
		/// possibly replaced element.
		/// </summary>
		public bool WriteParameters(string Address, string Repeaters, ref string Draft) {
			string[] route = null;
			if( Repeaters != null)
				route = Repeaters.Split(',');

            
			XmlElement element = null;
			if(! StringIsNullOrEmpty(Draft)) {
				try {
					XmlDocument doc2 = new XmlDocument();
					doc2.LoadXml(Draft);
					element = doc2.DocumentElement;
				} catch(Exception e){
					Draft = "<Parameters Error=\"" + System.Security.SecurityElement.Escape(e.Message) +"\"/>";
					return false;
				}
		    }

			//parses. fills in the Draft and passes it back
			bool ret = WriteParameters(Address, route, ref element);
			Draft = element.OuterXml;
            
			return ret;

		 }

		//See above
		public bool WriteParameters(string Address, string[] Repeaters, ref XmlElement Draft)
		{
			// The write template already holds ExtendedFunctionMode, OpMode, an all-True Mask and
			// the writable parameters with their defaults.
			if(Draft == null){
				Draft = ParameterHelper( Address, true );
				Draft.SetAttribute("Error", "Draft element must be specified. Select up to 10 parameters in the element");
				return false;
			}

			//Cleanup the draft
			CleanupDraft(Draft, new string[]{"Header"});


			// Only Header was stripped, because the bit-field elements and Mask are the inputs
			// read below. The request is "19", the extended mode byte, the operation mode byte,
			// their two mask bytes, the count, then offset/size/value triples, each byte as two
			// hex digits.
			string szRequest = "19"; //Request
						
			XmlElement temp = (XmlElement)Draft.SelectSingleNode("ExtendedFunctionMode");
			if( temp == null) {
				Draft.SetAttribute("Error", "ExtendedFunctionMode must be specified.");
				return false;
			}


			//Turn the ExtendedFunctionByte into hexascii
			bool bBubbleUp = false;
			// A missing or unparsable BubbleUp or BackFlow counts as False, unlike the OpMode
			// attributes below, which must each parse.
			boolTryParse ( temp.GetAttribute("BubbleUp"), out bBubbleUp);

			bool bBackFlow   = false;
			boolTryParse (temp.GetAttribute("BackFlow"), out bBackFlow);

			// BackFlow True with BubbleUp False gives 0x01, sent as "01"; both True give 0x09.
			byte bEFM = 0;
						       
			if(bBackFlow ) 
               bEFM = 1;
		
            if(bBubbleUp )
				bEFM |= 0x8;

            string szEFM = Convert.ToString(bEFM,16);
			if( szEFM.Length < 2)
				szEFM = "0"+szEFM;


			szRequest += szEFM;			
            
			
			//Turn the OpMode into a hexascii string
			temp = (XmlElement)Draft.SelectSingleNode("OpMode");
			string szOpMode = "";
			if( temp == null ) {
				Draft.SetAttribute("Error", "OpMode must be specified.");
				return false;
			}
			{
           
				int iCounters=0;
				if( ! intTryParse(temp.GetAttribute("NbCounters"), out iCounters)  ) {
					Draft.SetAttribute("Error", "NBCounters attribute is invalid");
					return false;
				}

				// NbCounters keeps only its low two bits, and DatalogMode is shifted into bits
				// 2-3. NbCounters 1, DatalogMode 2 and WireCutDetect True with the rest False give
				// 0x01 | 0x08 | 0x10 = 0x19.
				byte bOPMode = (byte) (iCounters&0x03);				

				int iDMode=0;
				if( ! intTryParse(temp.GetAttribute("DatalogMode"), out iDMode) ) {
					Draft.SetAttribute("Error", "DatalogMode attribute is invalid");
					return false;
				}				
				byte bTemp = (byte) (iDMode<<2);
				bOPMode |= bTemp;

				bool b = false;
				string szTemp = "WireCutDetect";
                
				if( ! boolTryParse(temp.GetAttribute(szTemp) , out b)) {
					Draft.SetAttribute("Error", szTemp + " attribute is invalid");
					return false;
				}
				if(b) 
					bOPMode |= 0x10;
			
                b=false;
				szTemp = "LowLeakDetect";
				if( ! boolTryParse(temp.GetAttribute(szTemp), out b)  ) {
					Draft.SetAttribute("Error", szTemp + " attribute is invalid");
					return false;
				}
				if(b)
					bOPMode |= 0x20;	
			
                b=false;
				szTemp = "HighLeakDetect";
				if( ! boolTryParse(temp.GetAttribute(szTemp), out b) ) {
					Draft.SetAttribute("Error", szTemp + " attribute is invalid");
					return false;
				}
				if(b)
					bOPMode |= 0x40;	

                b=false;
				szTemp = "ReedDetect";
				if( ! boolTryParse(temp.GetAttribute(szTemp), out b)) {
					Draft.SetAttribute("Error", szTemp + " attribute is invalid");
					return false;
				}
				if(b)
					bOPMode |= 0x80;
			

				szOpMode = Convert.ToString(bOPMode,16);
				if( szOpMode.Length < 2)
					szOpMode = "0"+szOpMode;
			}
			szRequest += szOpMode;
            
             


			//Turn the mask into hexascii
			temp = (XmlElement)Draft.SelectSingleNode("Mask");

			if( temp == null) {
				Draft.SetAttribute("Error", "Mask must be specified.");
				return false; 
			}

			// Each mask bit sits at the same position as the field it covers; an attribute that is
			// missing or not a boolean leaves its bit clear instead of failing the write.
			byte bMask = 0;
			bool bMask0 = false;

			string pt = temp.GetAttribute("BubbleUp");
			if( boolTryParse(pt, out bMask0)){
				if( bMask0) 
					bMask |= 0x8;
			}

			pt = temp.GetAttribute("BackFlow");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
					bMask |= 0x1;
			}
						

			string szMask = Convert.ToString(bMask,16);
			if(szMask.Length < 2)
				szMask = "0"+szMask;
			szRequest += szMask;

            
			// The second mask byte covers OpMode: NbCounters sets 0x3 and DatalogMode sets 0xc
			// because those fields are two bits wide, so the all-True template mask gives 0xff.
			temp = (XmlElement) Draft.SelectSingleNode("Mask");
			bMask =0;			
			pt = temp.GetAttribute("NbCounters");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
					bMask |= 0x3;
			}
			pt = temp.GetAttribute("DatalogMode");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
                    bMask |= 0xc;
			}

			pt = temp.GetAttribute("WireCutDetect");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
                    bMask |= 0x10;	
			}
			

			pt = temp.GetAttribute("LowLeakDetect");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
					bMask |= 0x20;
			}
			

			pt = temp.GetAttribute("HighLeakDetect");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
					bMask |= 0x40;
			}
			

			pt = temp.GetAttribute("ReedDetect");
			if(boolTryParse( pt, out bMask0)){
				if( bMask0) 
					bMask |= 0x80;
			}
			

			szMask = Convert.ToString(bMask, 16);
			if(szMask.Length < 2)
				szMask = "0"+szMask;
			szRequest += szMask;

            
			string szParams = "";
			int iParams     = 0;
			
			XmlElement map = (XmlElement)Lan.doc.DocumentElement.SelectSingleNode("//map");
		
			
			//Let's first find out what to look for....
			foreach(XmlNode xn in Draft.ChildNodes){
				// Bit-field and mask elements are skipped by name; every other element must match
				// a map byte id to be sent, and unmatched ones are ignored.
				if(xn.Name == "ExtendedFunctionMode" ||
					xn.Name == "OpMode" ||
					xn.Name == "Mask" ) {
					
					continue; //filter out command 
				}

				if(xn.NodeType.Equals(XmlNodeType.Element)){
								
					XmlElement xne  = (XmlElement) xn;       
					XmlElement mapEntry = (XmlElement) map.SelectSingleNode("//byte[@id=\""+ xn.Name + "\"]");
					if( mapEntry != null ){
						iParams++;				
						string s_offset = mapEntry.GetAttribute("offset");
							
						int size = 1;
						intTryParse( mapEntry.GetAttribute("size"), out size );
						string szSize = Convert.ToString(size, 16);
						if( szSize.Length < 2 )
							szSize = "0"+szSize;
							
						// Text containing "0x" keeps what follows it, so "0x1A" gives "1A".
						// Without the prefix, a size-1 value is read as decimal, so "26" becomes
						// "1a" and an empty value "00"; larger sizes keep the text as written. A
						// non-numeric size-1 value ends the write with the parse message as Error.
						string s_Padding = xne.GetAttribute("Value");
						int ind = s_Padding.ToLower().IndexOf("0x");
						if( ind >= 0 ){
							s_Padding = s_Padding.Substring(ind+2);
						} else if( 1 == size ){			
							try{								
								if(!StringIsNullOrEmpty(s_Padding)) {
									int i = Convert.ToInt32(s_Padding, 10) ;
									s_Padding = Convert.ToString(i, 16);
								} else 
									s_Padding = "00";
							}catch( Exception e ) {
								Draft.SetAttribute("Error", e.Message);
								return false;
							}								
						}

						while( s_Padding.Length < 2*size )
							s_Padding = "0"+s_Padding;

						// Offset "0a", size 2 and Value "0x12" give "0a020012" after padding to
						// four digits.
						szParams+= s_offset + szSize + s_Padding;	
					}
				}
			}

			
			if( iParams > 10) {
				Draft.SetAttribute("Error", "Maximum count of 10 parameters. Count is " + iParams.ToString());
				return false;
			}

			string szCount = Convert.ToString(iParams,16);
			if( szCount.Length < 2)
				szCount = "0"+szCount;
			// With the modes and mask from the examples above and that one parameter, the whole
			// request is "19011909ff010a020012".
			szRequest += szCount + szParams;

            
			string szRoute = null;
			if(Repeaters != null) {
				szRoute = Repeaters.Length.ToString("x2") + String.Join("",Repeaters);				
			}

			string Error = null;
			string szResponse = Lan.RadioExchange(Address, szRequest, szRoute, Parameters.GetRouteTimeout(Repeaters), ref Error);			

			//Deal with errors in transmission
			if(StringIsNullOrEmpty(szResponse)){					
				Draft.SetAttribute("Error", Error);
				return false;
			}

			//Good transmission....  Deal with good / bad responses
			byte[] frame = Parameters.ConvertHexaToByteArray(szResponse);
            			

			//Error checking...
			if(153 != frame[0]  ) {
				Draft.SetAttribute("Error", "Unexpected response " +szResponse);
				return false;
			}


            // The draft's bit-field elements and Mask are replaced by the modes decoded from
            // response bytes 1 and 2, so after any valid response the draft shows those instead of
            // the requested values, and no Mask is returned.
            byte b1 = frame[1];
			byte b2 = frame[2];
			CleanupDraft(Draft, new string[]{"ExtendedFunctionMode","OpMode","Mask", "Header"});
			Draft.InnerXml += ReadExtendedOpMode(b1);
			Draft.InnerXml += ReadOpMode(b2);
			
			byte bCount = frame[3];			
			if(0 ==bCount )
                return true;

         
			// A count of 255 is treated as a rejected request, not a count; no per-parameter
			// results are read, and the modes decoded above stay in the draft.
			if(255 == bCount) { //Assume 255 to be a MODE error...
                Draft.SetAttribute("Error", "Syntax error on operation mode or other parameter");
				return false;
			}

            
			if(bCount >0){
				int count =4;
                            				
				// Results are offset/result byte pairs running to the end of the frame; result 0
				// clears the element's Error and any other value sets Error to True. The pair 0a
				// 00 clears Error on the element whose map offset is "0a".
				while( count < frame.Length ){
					byte pos  = frame[count++];
					byte result = frame[count++];

				    string szOffset = Convert.ToString(pos,16);
					if(szOffset.Length < 2 )
						szOffset = "0" + szOffset;
		
					XmlElement reference = (XmlElement) map.SelectSingleNode("//byte[@offset=\""+ szOffset + "\"]" );
					if(reference != null ) {
						string szId = reference.GetAttribute( "id" );
						XmlElement target = (XmlElement) Draft.SelectSingleNode( szId );
						//target has an error
						if( result != 0 )
							target.SetAttribute("Error", bool.TrueString);
                        else
							target.RemoveAttribute("Error");
					}
                    
				}
				
			}
			return true;
		}

		
		/// <summary>
		/// Turns the status byte into eight flags, from bit 0 BatteryLife to bit 7 ReverseLeak;
		/// 0x09 sets BatteryLife and LowLeak True. Only DailyConsumption uses it, for its Header.
		/// </summary>
		private string ReadStatus(byte status)
		{
			string ret = "<Status ";			
			bool bTemp = !(0 == (status & 0x1));
            			
			ret += " BatteryLife=\""+bTemp+"\" ";            			
			bTemp = ! (0 == (status & 0x2));
			ret += " WireCutA=\"" + bTemp +"\" ";
            			
			bTemp = ! (0 == (status & 0x4));
			ret += " WireCutB=\"" + bTemp +"\" ";
                        			
			bTemp = ! (0 == (status & 0x8));
			ret += " LowLeak=\"" + bTemp +"\" ";
                        			
			bTemp = ! (0 == (status & 0x10));
			ret += " HighLeak=\"" + bTemp +"\" ";
            			
			bTemp = ! (0 == (status & 0x20));
			ret += " ReedFaultAORWireCutC=\"" + bTemp +"\" ";
            			
			bTemp = ! (0 == (status & 0x40));
			ret += " ReedFaultAORWireCutD=\"" + bTemp +"\" ";

			bTemp = ! (0 == (status & 0x80));
			ret += " ReverseLeak=\"" + bTemp +"\" />";

			return ret;
		}

        #region DailyConsumption (Wave Flow DC)
		/// <summary>
		/// Draft is parsed only to report malformed XML; the element overload always builds a new
		/// DailyConsumption element, so valid draft content is discarded.
		/// </summary>
		public bool DailyConsumption( string Address, string Repeaters, ref string Draft) {
			string[] route = null;
			if( Repeaters != null)
				route = Repeaters.Split(',');
            
			XmlElement element = null;
			if(! StringIsNullOrEmpty(Draft)) {
				try {
					XmlDocument doc2 = new XmlDocument();
					doc2.LoadXml(Draft);
					element = doc2.DocumentElement;
				} catch(Exception e){
					Draft = "<Parameters Error=\"" + System.Security.SecurityElement.Escape(e.Message) +"\"/>";
					return false;
				}
		    }

			bool ret   = DailyConsumption(Address, route, ref element);
			Draft = element.OuterXml;

			return ret;

		}

		/// <summary>
		/// Sends "27" with the optional route and reads the reply at fixed positions: profile at
		/// byte 1, modes at 2-3, status at 4, clock at 6-12, QoS at 13, life counter at 14-15 and
		/// pulse weights at 16-19. Header, IndexZone and DataloggingParameters become child
		/// elements, and the logged values become attributes on the root.
		/// </summary>
		public bool DailyConsumption(string Address, string[] Repeaters, ref XmlElement Draft)
		{
			
			XmlDocument doc = new XmlDocument();
			Draft = doc.CreateElement("DailyConsumption");
			Draft = (XmlElement)doc.AppendChild(Draft);

			string szRoute = null;
			if(Repeaters != null) {
				szRoute = Repeaters.Length.ToString("x2") + String.Join("",Repeaters);				
			}

			string Error = null;
			string szResponse = Lan.RadioExchange(Address, "27", szRoute, 
								Parameters.GetRouteTimeout(Repeaters), ref Error);					


			//Deal with errors in transmission
			if(StringIsNullOrEmpty(szResponse)){					
				Draft.SetAttribute("Error", Error);
				return false;
			}
            			

			byte [] frame = Parameters.ConvertHexaToByteArray(szResponse);

			//Error checking...
			if(167 != frame[0]  ) {
				Draft.SetAttribute("Error", "Unexpected response");
				return false;
			}

			XmlElement temp = (XmlElement) Draft.SelectSingleNode("Header");
			if( temp != null)
				Draft.RemoveChild(temp);

			temp = Draft.OwnerDocument.CreateElement("Header");
			temp = (XmlElement) Draft.AppendChild(temp);
			
			int iIndex = 1;
			temp.SetAttribute("Profile", Convert.ToString( frame[iIndex++]));

			//Extended Functioin mode
			byte b1 = frame[iIndex++];
			temp.InnerXml += ReadExtendedOpMode(b1);

			//Operation mode
			byte b2 = frame[iIndex++];
			temp.InnerXml += ReadOpMode(b2);

			byte b3 = frame[iIndex++];
			temp.InnerXml += ReadStatus(b3);

			byte b4 = frame[iIndex++];
            temp.InnerXml += "<LeakageStatus/>";

			// The same 7-byte buffer serves all three clock stamps; each RTC is formatted before
			// the buffer is refilled.
			byte [] time = new byte[7];
			Array.Copy( frame, iIndex, time, 0, 7);
			RTC rtc = new RTC(time);
			iIndex += 7;
			
			temp.SetAttribute("CurrentRTC", rtc.ToString());
			temp.SetAttribute("QoS", Convert.ToString( frame[iIndex++]));

			byte b5 = frame[iIndex++];
			byte b6 = frame[iIndex++];
			// Big-endian 16-bit value: bytes 0x01 and 0x2C give 300.
			int lifeCounter = b5*256 + b6;
			temp.SetAttribute("LifeCounter", lifeCounter.ToString());

			temp.SetAttribute("PulseWeightA", Convert.ToString( frame[iIndex++]));
			temp.SetAttribute("PulseWeightB", Convert.ToString( frame[iIndex++]));
			temp.SetAttribute("PulseWeightC", Convert.ToString( frame[iIndex++]));
			temp.SetAttribute("PulseWeightD", Convert.ToString( frame[iIndex++]));

			
			// Bytes 20-23 are skipped, so the LastIndex clock starts at byte 24.
			iIndex+= 4;

			// IndexZone
			XmlElement iz = Draft.OwnerDocument.CreateElement("IndexZone");
			iz = (XmlElement) Draft.AppendChild(iz);
			
			Array.Copy( frame, iIndex, time, 0, 7);
			rtc = new RTC(time);
			iIndex += 7;
			
			iz.SetAttribute("LastIndex", rtc.ToString());

			string[] aAbcd = {"A","B","C","D"};

			
			// Big-endian 32-bit values for ports A to D: DailyIndex at bytes 31-46, CurrentIndex
			// at 47-62. The bytes 00 00 01 00 give 256, and the long cast keeps values at or above
			// 0x80000000 positive.
			for(int iPort=0;iPort<4;iPort++){
				long value = (long) frame[iIndex++] * 0x100 * 0x100 *0x100 +
				        frame[iIndex++] * 0x100 * 0x100 +
				        frame[iIndex++] * 0x100 + frame[iIndex++];			

				iz.SetAttribute("DailyIndex"+aAbcd[iPort], value.ToString());
			}

			for(int iPort=0;iPort<4;iPort++){
				long value = (long) frame[iIndex++] * 0x100 * 0x100 *0x100 +
				        frame[iIndex++] * 0x100 * 0x100 +
						frame[iIndex++] * 0x100 + frame[iIndex++];			
			
				iz.SetAttribute("CurrentIndex"+aAbcd[iPort], value.ToString());
			}

		
			Array.Copy( frame, iIndex, time, 0, 7);
			rtc = new RTC(time);
			iIndex += 7;			
			// This clock comes from bytes 63-69 and is set on the Header, not on IndexZone.
			temp.SetAttribute("LastLoggedReading", rtc.ToString());
		
            
			//DataLogging
			XmlElement dl = Draft.OwnerDocument.CreateElement("DataloggingParameters");			
			dl = (XmlElement) Draft.AppendChild(dl);

			// Five one-byte logging settings at bytes 70-74 are written as decimal, followed by
			// the big-endian record count at 75-76.
			dl.SetAttribute("MeasurementPeriodInTimeSteps", Convert.ToString(frame[iIndex++]));
			dl.SetAttribute("StartHourInTimeSteps", Convert.ToString(frame[iIndex++]));	
			dl.SetAttribute("DayOfWeekOrMonth", Convert.ToString(frame[iIndex++]));
			dl.SetAttribute("TimeOfMeasurement", Convert.ToString(frame[iIndex++]));
			dl.SetAttribute("StartMinuteInTimeSteps", Convert.ToString(frame[iIndex++]));
            
			int nbRecords = frame[iIndex++]*0x100 + frame[iIndex++];
			dl.SetAttribute("NumberOfRecords", nbRecords.ToString());
			
			// The counter count comes from the OpMode just decoded into the Header. NbCounters 0
			// to 3 gives 1 to 4 counters with 24, 12, 8 or 6 entries each, which is always 24
			// values (96 bytes) starting at byte 77.
			int nCounters = int.Parse((Draft.SelectSingleNode("//OpMode") as XmlElement).GetAttribute("NbCounters")) + 1;
			int maxEntries = 24;
            if( 2 == nCounters)
                maxEntries = 12;
			else if( 3 == nCounters)
                maxEntries = 8;
			else if( 4 == nCounters)
				maxEntries = 6;

			// Values become root attributes named by counter letter and entry number, such as
			// IndexB11 for the last of 12 entries on counter B; NumberOfRecords does not limit how
			// many are read.
			for(int iCounter=0; iCounter <nCounters; iCounter++) {
				for(int iEntry=0;iEntry < maxEntries; iEntry++) {					
					long value = (long) frame[iIndex++] * 0x100 * 0x100 *0x100 +
                             frame[iIndex++] * 0x100 * 0x100 +
							 frame[iIndex++] * 0x100 + frame[iIndex++];			
			
					Draft.SetAttribute("Index"+aAbcd[iCounter]+iEntry.ToString(), value.ToString());
				}
				
			}

			return true;
		}
        #endregion

        #region Local Helpers Functions
		/// <summary>
		/// Wraps Boolean.Parse with a success flag: "true" or "False" in any case parses, while
		/// empty or null text returns false with output False.
		/// </summary>
		private static bool boolTryParse(string input, out bool output){
			output = false;
			try{
				output = System.Boolean.Parse(input);
				return true;
			}catch(Exception){

			}
			return false;
		}

		/// <summary>
		/// Same pattern with Int32.Parse: only decimal text in int range succeeds, so a hex size
		/// such as "0a" fails with output 0.
		/// </summary>
		private static bool intTryParse(string input, out int output){
			output = 0;
			try{
				output = System.Int32.Parse(input);
				return true;
			}catch(Exception){

			}
			return false;
		}

		/// <summary>
		/// Treats null and zero-length strings alike.
		/// </summary>
		private static bool StringIsNullOrEmpty(string input){
			return (input == null || 0 == input.Length);
		}

		#endregion

	}


	#endregion
}
