/*
 * Manages a radio link over a WavePort and reads signal strength through it. Init only stores
 * serial settings, which are applied when Connect(curDirectory, comName) builds a port from a
 * wavetalk.xml path it derives; the other Connect overloads adopt an existing port instead. Every
 * Connect overload replaces the shared Lan field, which Close and GetRSSI then use, so a Connect
 * must succeed before GetRSSI. The constructor also prepares a reusable XML document that
 * GetDraftFromString parses draft strings into.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// The Guid attribute fixes the COM identity of the interface.
    /// </summary>
    [Guid("694B9359-770B-403d-A312-A40906C09778")] 
    public interface IWaveTalk
    {
        bool Init(short baudrate, short dataBits, short parity, short stopbit, int dcbMask);
        bool Connect(IWavePort thisLan, string configXml);
        IWavePort Connect(string curDirectory, string comName);
        void Close();
        bool GetRSSI(string address, string repeaters, out string RSSI, out string error);
    }

    [Guid("B3372420-1A7B-4d96-8010-A41AFBE9A52C")] 
    public class WaveTalk : IWaveTalk
    {
        /// <summary>
        /// Set by whichever Connect overload ran last, and used by Close and GetRSSI.
        /// </summary>
        protected WavePort Lan = null;
        private XmlDocument draftdocument = null;

        /// <summary>
        /// Defaults used by Connect(curDirectory, comName) unless Init is called first.
        /// </summary>
        private Int16 m_baudrate = 9600;
        private Int16 m_databits = 8;
        private Int16 m_parity = 0;
        private Int16 m_stopbit = (Int16)System.IO.Ports.StopBits.One;
        private int m_dcbMask = 0x8504;

        public string countryCode = null;
        public WaveTalk()
        {
            draftdocument = new XmlDocument();
            XmlProcessingInstruction pi = draftdocument.CreateProcessingInstruction("xml", "version='1.0'");
            draftdocument.AppendChild(pi);

            XmlElement root = draftdocument.CreateElement("WaveTalk");
            draftdocument.AppendChild(root);
        }

        /// <summary>
        /// Always returns true; the values reach a port only on a later Connect(curDirectory,
        /// comName), not on a port that already exists.
        /// </summary>
        public bool Init(Int16 baudrate, Int16 dataBits, Int16 parity, Int16 stopbit, int dcbMask)
        {
            m_baudrate = baudrate;
            m_databits = dataBits;
            m_parity = parity;
            m_stopbit = stopbit;
            m_dcbMask = dcbMask;
            return true;
        }

        public bool Connect(IWavePort thisLan, string configXml)
        {
            if (thisLan == null)
            {
                return false;
            }

            // The cast throws InvalidCastException if thisLan is an IWavePort that is not a
            // WavePort.
            Lan = (WavePort)thisLan;
            string xmlFile = "wavetalk.xml";
            if (configXml != null && 0 < configXml.Length)
            {
                xmlFile = configXml;
            }
            return (Lan.SwitchConfiguration(xmlFile));
        }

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
        /// An empty draft replaces the whole document, root included, with a bare &lt;id/&gt;
        /// element. Otherwise the draft becomes the root's content and its first child is returned.
        /// On a parse error the document is reset the same way, given an Error attribute, and false
        /// is returned.
        /// </summary>
        private bool GetDraftFromString(string id, string draft, ref XmlElement draftElem)
        {
            if (draft == null || draft.Length == 0)
            {
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (XmlElement)draftdocument.FirstChild;
                return true;
            }

            try
            {
                draftdocument.DocumentElement.InnerXml = draft;
                draftElem = (XmlElement)draftdocument.DocumentElement.FirstChild;
                return true;
            }
            catch
            {
                draftdocument.InnerXml = "<" + id + "/>";
                draftElem = (XmlElement)draftdocument.FirstChild;
                draftElem.SetAttribute("Error", "draft element parse error");
                return false;
            }
        }

        /// <summary>
        /// Path examples: null gives "wavetalk.xml"; "C:\cfg\a.xml" is used as is, because "xml"
        /// appears past index 0; both "C:\cfg\" and "C:\cfg" give "C:\cfg\wavetalk.xml".
        /// </summary>
        public IWavePort Connect(string curDirectory, string comName)
        {
            string wavetalkXmlFile = null;
            if (curDirectory == null || curDirectory.Length == 0)
            {
                wavetalkXmlFile = "wavetalk.xml";
            }
            else if (curDirectory.ToLower().IndexOf("xml") > 0)
            {
                wavetalkXmlFile = curDirectory;
            }
            else if (curDirectory[curDirectory.Length - 1].Equals('\\')
                || curDirectory[curDirectory.Length - 1].Equals('/'))
            {
                wavetalkXmlFile = curDirectory + "wavetalk.xml";
            }
            else
            {
                wavetalkXmlFile = curDirectory + "\\wavetalk.xml";
            }
            // Lan keeps its previous value when the file is missing.
            if (System.IO.File.Exists(wavetalkXmlFile) == false)
            {
                return null;
            }

            // Lan is replaced before Init, so it holds the new port even when null is returned.
            Lan = new WavePort(wavetalkXmlFile, comName);
            if (Lan.Init(m_baudrate, m_databits, m_parity, m_stopbit, m_dcbMask))
            {
                return Lan;
            }
            return null;
        }

        /// <summary>
        /// Can be called before any Connect. Lan is not cleared afterwards.
        /// </summary>
        public void Close()
        {
            if (Lan != null)
            {
                Lan.Close();
            }
        }

        public bool GetRSSI(string address, string repeaters, out string RSSI, out string error)
        {
            error = null;
            RSSI = null;

            string txframe = "20";

            // Throws NullReferenceException if no Connect has set Lan. Failure details come back
            // through error.
            string response = Lan.RadioExchange(address, txframe, repeaters, 6100, ref error);

            // RSSI stays null whenever false is returned here.
            if (response == null || response.Length < 6)
                return false;

            // The reply must be at least 6 hex characters; characters 4-5 hold the signal strength
            // byte, e.g. "xxxx3C" gives 60.
            // Throws FormatException if those two characters are not hex digits; the method does
            // not catch it.
            RSSI = System.Convert.ToInt32(response.Substring(4, 2), 16).ToString();

            return true;
        }
    }
}
