/*
 * Declares the shared contracts of a radio link port: wait constants, a settings record, an
 * internal serial transport contract, and the public IWavePort contract with a fixed COM
 * identifier. IWavePort covers opening and closing the link, radio exchanges that return a string
 * and report problems through an error string, and get/set pairs for device parameters. Its
 * status-returning members give a bool and hand the value back through ref or out arguments.
 * Events are exposed both as an EventHandler and through the alarmHandler delegate, which carries
 * an IRenvetraEvent.
 */
using Renvetra;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.IO.Ports;


namespace Renvetra
{
    // general Frame parameters
    enum TimeOut : int
    {
        /// <summary>
        /// The values span a wide range: response2 is fifteen times Response (12000 versus 800),
        /// and frame is twelve times Ack (6000 versus 500).
        /// </summary>
        Ack = 500,
        Response = 800,
        response2 = 12000,
        frame = 6000
    }

    /// <summary>
    /// Being a struct, assigning an XLAN copies every field, so changing a copy leaves the source
    /// unchanged, while address still refers to the same string instance.
    /// </summary>
    struct XLAN
    {
        public Int16 RS232TimeOut;
        public bool CrcActivation;
        public Int16 PollingPauseTime;
        public UInt16 RadioGroupNumber;
        public bool RadioAck;
        public UInt16 LongWakeUpLength;
        public UInt16 LongWakeUp;
        public UInt16 WakeUpInterval;
        public UInt16 WakeUpIntervalWave;
        public UInt16 LongWakeUpLengthWave;
        public UInt16 RFTimeOut;
        public UInt16 ReceptErrorStatus;
        public bool SwitchModeStatus;
        public string address;
    }

    /// <summary>
    /// With no access modifier this interface is internal to the assembly, unlike IWavePort and
    /// IRenvetraEvent, which are public.
    /// </summary>
    interface ISerial
    {
        bool Close();
        string error { get; }
        bool IsOpen();
        string name { get;  set; }
        /// <summary>
        /// Both the buffer and the size are ref, so an implementation can replace the array and
        /// report the received count through the caller's own variables.
        /// </summary>
        bool Receive(ref Byte[] baBuf, ref UInt32 iSize, long lTimeOut);
        bool ResetWavePort(int tempo);
        /// <summary>
        /// The buffer is ref, yet the byte count travels separately in sSize, and the result is an
        /// int rather than the bool used by Receive.
        /// </summary>
        int Send(ref Byte[] baBuf, UInt32 sSize);
        UInt32 timeout { get; }
        /// <summary>
        /// It writes into byteArray from startIndex onward, and byteArray is ref so an
        /// implementation may hand back a different array.
        /// </summary>
        UInt32 stringToBin(string str, ref Byte[] byteArray, UInt32 startIndex); // i translate a string in a tab of byte
    }

    // interface IWavePort
    [Guid("BE5B7BD8-ABA8-49ed-A2DA-9876B6239BED")]
    public interface IWavePort
    {
        bool Init(string configXml, string IP, int Port);
        bool Open(string configXml, string IP, int Port);
        void SetUsingWindowsService(bool TrueFalse);
        /// <summary>
        /// This overload takes numeric line settings, whereas the one above takes a configuration
        /// string with an IP and port.
        /// </summary>
        bool Init(int dwBaud, Int16 dataBits, Int16 parity, Int16 stopbit, int dcbMask);
        bool Open(int dwBaud, Int16 dataBits, Int16 parity, Int16 stopbit, int dcbMask);
        void Close();
        Int16 GetCommPortNumber();
        void SetCommPortNumber(Int16 portNumber);
        void SetPortNumber(string PortName);
        string RadioBroadcast(string frame, string GroupNumber, int timeout, ref string error);
        string RadioExchange(string address, string trame, string repeater, int timeout, ref string error);
        string RadioService(string address, string frame, string repeater, int timeout, ref string error);
        string RadioExchangePolling(string polling, ref string error, bool ShowAddresses);
        string RadioExchangeEcho(string address, string frame, string repeater, int timeout, bool bEchoExpected, bool bResultExpected, ref string error);
        string RadioMessage(string address, string trame, string repeater, ref string error);
        string RadioPacket(string address, string trame, string repeater, int timeout, ref string error);
        /// <summary>
        /// Same name as the three-argument overload above, which adds ShowAddresses.
        /// </summary>
        string RadioExchangePolling(string polling, ref string error);
        string ResetAlarm(string address, string repeater, string status, ref string error);
        bool GetPollingTable(ref string PollingTable);
        bool GetPollingTime(ref Int16 PollingTime);
        bool SetPollingTable(string PollingTable);
        bool SetPollingTime(Int16 pollingTime);
        bool GetFirmware(ref string firmware);
        bool GetRadioAddress(ref string RadioAddress);
        bool GetWakeUp(ref int WakeUp);
        bool SetWakeUp(Int16 WakeUpInterval);
        bool GetWakeUpLength(ref Int16 WakeUpLength);
        bool SetWakeUpLength(Int16 wakeUpLength);
        bool GetWakeUpLong(ref bool WakeUpLong);
        bool SetWakeUpLong(bool wakeUpLong);
        bool GetSwitchMode(ref bool switchModeStatus);
        bool SetSwitchMode(bool bSwitchMode);
        bool GetExchangeStatus(ref Int16 ExchangeStatus);
        bool SetExchangeStatus(Int16 sExchangeStatus);
        bool GetTimeoutRS232(ref Int16 sTimeoutRS232);
        bool SetTimeOutRS232(Int16 timeout);
        bool GetGroupNumber(ref Int16 groupNumber);
        bool SetGroupNumber(Int16 groupNumber);
        bool GetRadioAck(ref bool RadioAck);
        bool SetRadioAck(bool bRadioAck);
        bool ReadRadioParam(Int16 param, ref string address);
        bool WriteRadioParam(Int16 command, ref string cmdVal);
        bool WatchLink(ref object alarmEvent);
        event EventHandler SDPEvents;
        bool ResetWavePort(int tempo);
        /// <summary>
        /// comError is out, so every implementation must assign it before returning, and callers
        /// need not initialise it, unlike the ref error arguments used by the radio exchange
        /// methods.
        /// </summary>
        bool SetSDPInitialization(bool remote, string address, Int16 StartLevel, Int16 FMinQoS, Int16 FMaxTry, Int16 FRssiStep, Int16 UMinQoS, Int16 UMaxTry, Int16 URssiStep, Int16 MaxHop, Int16 MaxRoutedDevices, Int16 CheckAlivePeriod, string ClassOfDevice, out string comError);
        bool SetSDPSearch(bool remote, string address, out string comError);
        bool SetSDPChangeComInterop(bool IsNew, bool remote, string terminalDevice, Int16 LinkQoSRssi, Int16 LinkQoSBi, Int16 LinkQoSCount, string csvRoute, out string comError);
        /// <summary>
        /// The route is an array here, while SetSDPChangeComInterop takes it as a single csvRoute
        /// string.
        /// </summary>
        bool SetSDPDeleteDevice(bool remote, string terminalDevice, Int16 LinkQoSRssi, Int16 LinkQoSBi, Int16 LinkQoSCount, string[] route, out string comError);
        bool GetParam(Int16 param, ref Int16 sValue);
        bool SetParam(Int16 param, Int16 sValue);
        bool GetRemoteType(string address, out Int16 equipmentType, out Int16 rssi, out Int16 wakeupPeriod, out Int16 hostType, out string error);
        bool GetRemoteFirmwareVersion(string address, out string protocol, out string version, out string error);
        void InitComInteropSDPEvents(int seconds);
        /// <summary>
        /// One call returns the event and also sets eventType and next through out arguments, which
        /// the implementation must assign.
        /// </summary>
        ISDPEvent GetSDPEvent(out string eventType, out bool next);
    }

    // COmInterop Delegate definition for events	
    public delegate void alarmHandler(object sender, IRenvetraEvent e);
}
