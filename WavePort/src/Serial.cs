using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Xml;
using System.Timers;

namespace Renvetra
{
    public partial class Serial : ISerial
    {
        #region Constantes Win32
        const int SETDTR = 5;
        const int CLRDTR = 6;
        #endregion
        #region Handle du port
        private IntPtr handle;		//Pas de Handle a l'initialisation
        #endregion
        #region DllImport
        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateFile(string filename,
                [MarshalAs(UnmanagedType.U4)] FileAccess fileaccess,
                [MarshalAs(UnmanagedType.U4)] FileShare fileshare,
                int securityattributes,
                [MarshalAs(UnmanagedType.U4)] FileMode creationdisposition,
                int flags,
                IntPtr template);

        [DllImport("kernel32.dll")]
        private static extern bool GetCommState(IntPtr template,
                    [MarshalAs(UnmanagedType.Struct)] ref DCB dcb);

        [DllImport("kernel32.dll")]
        private static extern bool SetCommState(IntPtr template,
                    [MarshalAs(UnmanagedType.Struct)] ref DCB dcb);

        [DllImport("kernel32.dll")]
        private static extern bool BuildCommDCB(string parms,
                    [MarshalAs(UnmanagedType.Struct)] ref DCB dcb);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr template);

        [DllImport("kernel32.dll")]
        private static extern bool GetCommTimeouts(IntPtr template,
                    [MarshalAs(UnmanagedType.Struct)] ref COMMTIMEOUTS ctout);

        [DllImport("kernel32.dll")]
        private static extern bool SetCommTimeouts(IntPtr template,
                    [MarshalAs(UnmanagedType.Struct)] ref COMMTIMEOUTS ctout);

        [DllImport("kernel32.dll")]
		private static extern UInt32 GetLastError();

        [DllImport("kernel32.dll")]
        static unsafe extern int WriteFile(IntPtr template, void* lpBuffer, int nNumberOfBytesToWrite, int* numberOfBytesWritten, int overlapped);

        [DllImport("kernel32.dll")]
        static unsafe extern bool ReadFile(IntPtr template, void* lpBuffer,[MarshalAs(UnmanagedType.U4)]int nNumberOfBytesToWrite, [MarshalAs(UnmanagedType.U4)] ref int numberOfBytesWritten, IntPtr* overlapped);

        [DllImport("kernel32.dll")]
        static extern int EscapeCommFunction(IntPtr template, int dwFunc);

        #endregion
        #region Structures
        internal struct DCB
        {
            internal uint dcblength;
            internal uint BaudRate;
            internal uint mask;
            internal ushort wReserved;
            internal ushort XonLim;
            internal ushort XoffLim;
            internal byte ByteSize;
            internal byte Parity;
            internal byte StopBits;
            internal char XonChar;
            internal char XoffChar;
            internal char ErrorChar;
            internal char EofChar;
            internal char EvtChar;
            internal uint wReserved1;
        } ;
        
        [StructLayout(LayoutKind.Explicit)]
        internal struct COMMTIMEOUTS
        {
            [FieldOffset(0)] 
            internal UInt32 ReadIntervalTimeout;
            [FieldOffset(4)] 
            internal UInt32 ReadTotalTimeoutMultiplier;
            [FieldOffset(8)] 
            internal UInt32 ReadTotalTimeoutConstant;
            [FieldOffset(12)] 
            internal UInt32 WriteTotalTimeoutMultiplier;
            [FieldOffset(16)] 
            internal UInt32 WriteTotalTimeoutConstant;
         }
        #endregion

        #region Variables
        COMMTIMEOUTS ctout = new COMMTIMEOUTS();	//Structure pour les temps de reponse
        UInt32 m_dcbMask = 0x8504;				//Mask des parametres du DCB

        private string m_error = null;              //Le message derniere erreur
        private string docfile = null;              //Le fichier de trace
        String m_port = "COM1";						//Le port souhaité
        private UInt32 m_lastError = 0;
        private int m_baudrate = 9600;				//Baurate du port

       #endregion

        #region Fonctions
        /// <summary>
        /// Constructeur du port série.  
        /// </summary>
        /// <param name="portName">Le nom du port de communication.</param>
        public Serial(String portName)
        {
            handle = (IntPtr)0;         // set the port to null
            m_port = portName;          // portName is port passed
            
            #region Gestion du fichier de trace
            if (portName != null)
                docfile = Environment.CurrentDirectory + "\\TRACE.xml";
            #endregion
        }

        public UInt32 timeout
        {
            get { return (ctout.ReadIntervalTimeout); }
        }

        public string error
        {
            get { return m_error; }
        }


        public static bool IsWinCE
        {
            get
            {
                return false;
            }
        }

        #region Valeurs du port

        public string name
        {
            get
            {
                return m_port;

            }
            set
            {
                // Renaming closes the current port. Open has to be called again on the new name.
                if (IsOpen())
                    Close();

                m_port = value;

                // The trace file name follows the port here, whereas the constructor uses a fixed
                // TRACE.xml.
                docfile = Environment.CurrentDirectory + "\\RenvetraTrace" + m_port + ".xml";
            }
        }
        #endregion

        public bool IsOpen()
        {
            // CreateFile signals failure with -1, and the class uses 0 for "never opened", so both
            // values count as closed.
            return ((handle != (IntPtr)0) && (handle != (IntPtr)(-1)));
        }


        /// <summary>
        /// Déroulement d'une ouverture de port en mode Radio.
        /// </summary>
        /// <param name="baudRate">Baud Rate du port.</param>
        /// <param name="databits">8 bits par défaut.</param>
        /// <param name="parity">Pas de parité par défaut.</param>
        /// <param name="stopBit">Un Stop Bit par défaut.</param>
        /// <param name="dcbMask">si <10000 m_dcbMask sinon dcbMask</param>
        /// <returns>true si OK, false si erreur</returns>
        public unsafe bool Open(int baudRate, short databits, short parity, short stopBit, int dcbMask)
        {
            //----Initalisation du Mask ---
            UInt32 ldcbMask = m_dcbMask;
            // The mask is taken from the parameter only above 10000. Values up to 10000 fall back
            // to m_dcbMask, and that includes 10000 itself, even though the parameter doc says
            // "<10000".
            if (dcbMask > 10000)
                ldcbMask = (UInt32)dcbMask;          //-- Mask transmis en paramettre ---
            // The mask is used in the DCB's upper 16 bits: 0x8504 becomes 0x85040000.
            ldcbMask = ldcbMask << 16;             //-- shift String binaire (traduit en chaine le net retire un 2 )

            m_baudrate = baudRate;

            // An already open handle is closed before CreateFile, so a second Open does not leak
            // the earlier handle.
            if (IsOpen())
            {
                CloseHandle(handle);
                handle = (IntPtr)0;
            }
            
            //-- on ouvre le port en angle pour le paramettrer ---
            handle = Serial.CreateFile(name,
                FileAccess.Read | FileAccess.Write,
                FileShare.Read | FileShare.Write, 0,
                FileMode.OpenOrCreate, 0, (IntPtr)0);

            try
            {
                //--- on demande le Device Control Block actuel du port ---
                DCB lhcom = new DCB();
                // GetCommState needs dcblength to equal the marshalled DCB size. sizeof needs the
                // unsafe context of this method.
                lhcom.dcblength = (uint)sizeof(DCB);

                if (GetCommState(handle, ref lhcom) == true)
                {
                    //--- on indique la parité ---
                    string sparity = "n";
                    if (parity != 0)
                        sparity = "noems".Substring(parity, 1);    // 1 odd, 2 even, 3 mark, 4 space

                    //--- on prepare la chaine buildCommDCB ---
                    string bCommDCB = baudRate.ToString() + "," + sparity + "," + databits.ToString() + "," + stopBit.ToString();

                    //--- on en génére un nouveau DCB ---
                    BuildCommDCB(bCommDCB, ref lhcom);

                    //-- on modifie le Mask ---
                    lhcom.mask = ldcbMask;
                    // BaudRate is set again after BuildCommDCB, so the DCB carries the requested
                    // rate whatever the built string produced.
                    lhcom.BaudRate = (uint)m_baudrate;
                    //--- on applique le DCB modifie au port ---
                    if (SetCommState(handle, ref lhcom) == true && ResetWavePort(200))
                        return true;
                }
                // This is reached when GetCommState or SetCommState fails, or when the DTR reset
                // fails. The handle is left open in that case. Only an exception closes it.
                m_lastError = GetLastError();
                return false;
            }
            catch (Exception e)
            {
                m_error = e.Message;
                Close();
                return false;
            }
        }

        /// <summary>
        /// Toggles DTR low, then high, to reset the modem. It returns false and stores the Win32
        /// error if either escape call fails.
        /// </summary>
        public bool ResetWavePort(int tempo)
        {
            //--- on retire le flag DTR ---
            if (EscapeCommFunction(handle, CLRDTR) == 0)
            {
                m_lastError = GetLastError();
                return false;   //-- COM port not valid ---
            }
            // DTR stays low for a fixed 200 ms whatever tempo is. tempo only sets the wait after
            // DTR is raised again.
            Thread.Sleep(200);
            //--- on repositionne le flag DTR ---
            if (EscapeCommFunction(handle, SETDTR) == 0)
            {
                m_lastError = GetLastError();
                return false;   //-- COM port not valid ---
            }
            Thread.Sleep(tempo);
            return true;
        }

        public Boolean Close()
        {

            //--- On verifie la validite du device ---
            if ((handle != (IntPtr)0) && CloseHandle(handle))
                handle = (IntPtr)0;

            return true;
        }

        /// <summary>
        /// Méthode privée qui charge le timeout du port en millisecondes.
        /// </summary>
        /// <param name="iTimeout">timeout  en millisecondes</param>
        /// <returns></returns>
        private bool SetTimeout(uint iTimeout)
        {
            if (handle == (IntPtr)0)
                return false;
            bool bret = false;

            //--- on memorise le Timeout courant ---
            bret = GetCommTimeouts(handle, ref ctout);
            if (bret == false)
            {
                m_lastError = GetLastError();
                return false;
            }
            //--- on regle le temps entre 2 caracteres reçus   								
            if (iTimeout > 0)
            {
                // Below 50 ms the gap between characters scales with the baud rate. At baud rates
                // under 19200 other than 9600, the interval keeps whatever value GetCommTimeouts
                // returned.
                if (iTimeout < 50)
                {
                    if (9600 == m_baudrate)
                        ctout.ReadIntervalTimeout = 20;
                    else if (19200 == m_baudrate)
                        ctout.ReadIntervalTimeout = 12;
                    else if (19200 < m_baudrate)
                        ctout.ReadIntervalTimeout = 6;
                }
                else
                    ctout.ReadIntervalTimeout = 50;   //temps entre 2 char (en surplus de chaque TimeOut)

                ctout.ReadTotalTimeoutMultiplier = 0; //temps   /char
                // With the multiplier at 0, a read waits at most iTimeout ms in total, plus the
                // interval gap between bytes.
                ctout.ReadTotalTimeoutConstant = iTimeout; //temps en + dans le read	 1 + read 1 = TimeOut Constant
            }
            else
            {
                // MAXDWORD interval with zero multiplier and zero constant makes ReadFile return
                // at once with whatever is buffered. Flush relies on this to drain the input.
                ctout.ReadIntervalTimeout = UInt32.MaxValue;  		// max value = non bloquant
                ctout.ReadTotalTimeoutMultiplier = 0;   // max value = non bloquant
                ctout.ReadTotalTimeoutConstant = 0;     // max value = non bloquant
            }

            //--- on regle le TimeOut a ce qui est souhaité (40-2048) "::EMPIRIQUE
            bret = false;
            bret = SetCommTimeouts(handle, ref ctout);
            if (bret == false)
                m_lastError = GetLastError();
            return bret;
        }

        /// <summary>
        /// Methode d'Envoi de donnée. 
        /// </summary>
        /// <param name="baBuf">Reprend un Tableau de BYTE.  </param>
        /// <returns></returns>
        public Int32 Send(ref Byte[] baBuf, UInt32 sSize)
        {
            if (handle == (IntPtr)0)	//--- Verification de handle ---
                return 0;

            Byte[] baEvenBuf = { 0xFF };

            int nSent = 0;
            bool bret = false;

            // Flush leaves the port in non-blocking mode. Receive has to set its own timeout
            // before reading.
            bret = Flush();
            if (bret == false)
                return 0;

            // A single 0xFF precedes every frame. The return value is only the count for the
            // payload write, so the 0xFF byte is not counted.
            nSent = Write(baEvenBuf, 0, 1);
            nSent = Write(baBuf, 0, (int)sSize);
            
            return nSent;
        }

        /// <summary>
        /// flush buffer entree sortie pour les caractere parasite
        /// </summary>
        /// <returns></returns>
        private Boolean Flush()
        {
            Byte[] baBuf = new Byte[] { 0 };
            int nRead = 0;
            bool bret = false;

            bret = SetTimeout(0);
            if (bret == false)
                return false;
            //---Vide tout ce qui pourrait trainer dans le buffer ---
            do
            {
                // Reads one byte at a time until nothing remains, so stale bytes are not taken as
                // the reply.
                nRead = Read(baBuf, 0, 1);
            } while (nRead > 0);
            return true;
        }

        /// <summary>
        /// Methode de Reception de données.
        /// </summary>
        /// <param name="baBuf">Buffer de réception de la donnée </param>
        /// <param name="iSize">Le nombre d'octets max a  recevoir, puis le nombre d'octets lus </param>
        /// <param name="lTimeOut">Le Timeout a placer du port en millisecondes </param>
        /// <returns>true si OK, false si erreur</returns>
        public Boolean Receive(ref Byte[] baBuf, ref UInt32 iSize, long lTimeOut)
        {
            int iBufSize = baBuf.Length;
            long iLoop;
            // The timeout is split into slices of about 300 ms. For example, 1000 ms gives 3
            // slices of 334 ms each (1000/3+1).
            if (lTimeOut < 300)
                iLoop = 1;
            else
                iLoop = lTimeOut / 300;

            bool bret = SetTimeout((uint)(lTimeOut / iLoop + 1));
            if (bret == false)
                return false;

            int nRead = 0;
            long loop = 0;
            do
            {
                for (loop = 0; loop < iLoop; loop++)
                {
                    // Read can replace baBuf with a shorter array, so the original size is
                    // restored before each read.
                    if (baBuf.Length < iBufSize)
                        baBuf = new Byte[iBufSize];
                    nRead = Read(baBuf, 0, 1);
                    if (nRead > 0)
                        break;
                }
                // A timeout with no data is not an error: the method returns true with iSize 0.
                if (loop == iLoop)  //--- rien lu ---
                {
                    iSize = 0;
                    return true;
                }
            } while (baBuf[0] == 0xFF);

            //--- on lit le maximum pour eviter de multiple echanges ---
            UInt32 iSizeRead = iSize - 1;
            for (loop = 0; loop < iLoop; loop++)
            {
                nRead = Read(baBuf, 1, (int)iSizeRead);
                if (nRead > 0)
                    break;
            }
            //--- on restitue au patern le nombre exact de caractères en retour ---
            iSize = (uint)(nRead + 1);
            return true;
        }

        /// <summary>
        /// Writes count bytes of buffer from offset; returns the bytes written, 0 on failure.
        /// </summary>
        private unsafe int Write(byte[] buffer, int offset, int count)
        {
            int written = 0;
            fixed (byte* p = buffer)
            {
                if (WriteFile(handle, p + offset, count, &written, 0) == 0)
                {
                    m_lastError = GetLastError();
                    return 0;
                }
            }
            return written;
        }

        /// <summary>
        /// Reads up to count bytes into buffer from offset; returns the bytes read, 0 on failure or timeout.
        /// </summary>
        private unsafe int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            fixed (byte* p = buffer)
            {
                if (!ReadFile(handle, p + offset, count, ref read, null))
                {
                    m_lastError = GetLastError();
                    return 0;
                }
            }
            return read;
        }

        /// <summary>
        /// Transforme une chaine hexa "1A2B..." en bin pour envoi au port
        /// </summary>
        /// <param name="str"></param>
        /// <returns>Le nombre d'octets convertis</returns>
        public UInt32 stringToBin(string str, ref byte[] byteArray, UInt32 startIndex)
        {
            UInt32 i = startIndex;
            if (str == null || str.Length == 0)
                return 0;
            // A single digit is padded, so "A" becomes byte 0x0A.
            if (str.Length == 1)
                str = "0" + str;
            int j = str.IndexOf("-");
            while (j >= 0)
            {
                str = str.Substring(0, j) + str.Substring(j + 1, str.Length - j - 1);
                j = str.IndexOf("-");
            }
            j = str.IndexOf(" ");
            while (j >= 0)
            {
                str = str.Substring(0, j) + str.Substring(j + 1, str.Length - j - 1);
                j = str.IndexOf(" ");
            }

            byte b = 0;
            // Pairs are read two characters at a time. An odd trailing character is ignored, for
            // example "ABC" yields only 0xAB.
            for (j = 0; j < str.Length - 1; j += 2)
            {
                try
                {
                    // When conversion fails, b keeps the previous pair's value (0 for the first
                    // pair) and that value is still stored.
                    b = Convert.ToByte(str.Substring(j, 2), 16);
                }
                catch (OverflowException)
                {
                    System.Console.WriteLine("Conversion from string to byte overflowed.");
                }
                catch (FormatException)
                {
                    System.Console.WriteLine("The string is not formatted as a byte.");
                }
                catch (ArgumentNullException)
                {
                    System.Console.WriteLine("The string is null.");
                }
                // Conversion stops at the end of byteArray. The return value counts only the bytes
                // actually written.
                if (i >= byteArray.Length)
                    break;
                byteArray[i] = b;
                i++;
            }
            return i - startIndex;
        }

        public static string binToString(byte[] byteArray, UInt32 len, UInt32 startIndex)
        {
            string str = null;
            // The result is null, not an empty string, when len is 0 or the range exceeds the
            // array. Hex digits come out lowercase, for example 0x0A gives "0a".
            if (len > 0 && byteArray.Length >= len + startIndex)
            {
                string s;
                for (int i = 0; i < len; i++)
                {
                    //--- Convert byte to String base 16, trim into a 2 digits format ---
                    s = Convert.ToString(byteArray[i + startIndex], 16);
                    if (s.Length == 1)
                    {
                        str += "0" + s;					//-- get the last digit
                    }
                    else
                    {
                        str += s;					//-- get the last digit
                    }
                }
            }
            return (str);
        }
        #endregion

        #region Gestion de fichier de trace

        /// <summary>
        /// A null start node yields null instead of throwing.
        /// </summary>
        public static System.Xml.XmlNode SelectSingleNode(System.Xml.XmlNode startNode, string path)
        {
            if (startNode == null)
                return null;
            return startNode.SelectSingleNode(path);
        }

        #endregion
    }
}
