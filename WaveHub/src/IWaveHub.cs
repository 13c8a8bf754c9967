/*
 * Declares a COM-identified contract for a hub that sets up a serial link, connects a port and
 * sends requests to devices named by an address and a repeater string. Every device request
 * returns a bool and reports problems through a ref error string. Every request except the two
 * reset methods also exchanges data through a ref draft string.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// The fixed Guid is the interface identifier COM clients bind to, so changing it breaks
    /// existing COM callers.
    /// </summary>
    [Guid("E0230823-7AA7-4324-AB3E-C9DB58E53817")]
    public interface IWaveHub
    {
        #region Port Initialisation
        /// <summary>
        /// Parity, stop bits and dcbMask are passed as raw numbers rather than enums, so the
        /// implementation decides what values they stand for.
        /// </summary>
        bool Init(int baudrate, short dataBits, short parity, short stopbit, int dcbMask);
        /// <summary>
        /// This overload builds and returns a port from a directory and a port name, while the next
        /// one takes an existing port plus an XML configuration string and reports only success as
        /// a bool.
        /// </summary>
        IWavePort Connect(string curDirectory, string comName);
        bool Connect(IWavePort thisLan, string configXml);
        #endregion

        #region Specific Datas for Renvetra Tools
        //raz
        [ComVisible(false)]
        bool ResetBatteryLifeDate(string address, string repeater,
                                        ref string error);
        /// <summary>
        /// ComVisible(false) hides this and the previous reset method from COM clients while
        /// leaving them callable from .NET; unlike the other requests they take no draft argument.
        /// </summary>
        [ComVisible(false)]
        bool ResetSensorDefaultDate(string address, string repeater,
                                        ref string error);

        //Acquisition
        bool GetDate(string address, string repeater,
                            ref string draft, ref string error);
        /// <summary>
        /// Because draft is passed by ref, an implementation may both read it and replace it, so
        /// callers should not count on its input value surviving the call.
        /// </summary>
        bool GetRSSI(string address, string repeater,
                            ref string draft, ref string error);
        bool GetFirmware(string address, string repeater,
                            ref string draft, ref string error);
        bool GetFriendlyName(string address, string repeater,
                            ref string draft, ref string error);
        bool GetNbSensor(string address, string repeater,
                            ref string draft, ref string error);
        bool GetScheduler(string address, string repeater,
                            ref string draft, ref string error);
        bool GetGroupNumber(string address, string repeater,
                            ref string draft, ref string error);
        bool GetWakeUp(string address, string repeater,
                            ref string draft, ref string error);
        bool GetSensorBase(string address, string repeater,
                            ref string draft, ref string error);
        bool GetSensorData(string address, string repeater,
                            ref string draft, ref string error);
        bool GetPeriodicData(string address, string repeater,
                            ref string draft, ref string error);
        bool GetSpecificSensorList(string address, string repeater,
                            ref string draft, ref string error);
        bool GetDataRefresh(string address, string repeater,
                            ref string draft, ref string error);
        bool GetDataRefreshById(string address, string repeater,
                            ref string draft, ref string error);

        //Putting
        bool SetDate(string address, string repeater,
                            ref string draft, ref string error);
        /// <summary>
        /// Setters have the same parameters as getters, so besides address and repeater, draft is
        /// the only argument that can carry a value to the device.
        /// </summary>
        bool SetFriendlyName(string address, string repeater,
                            ref string draft, ref string error);
        bool SetScheduler(string address, string repeater,
                            ref string draft, ref string error);
        bool SetResetSensorBase(string address, string repeater,
                            ref string draft, ref string error);
        bool SetGroupNumber(string address, string repeater,
                            ref string draft, ref string error);
        bool SetWakeUp(string address, string repeater,
                            ref string draft, ref string error);
        bool SetPeriodicData(string address, string repeater,
                            ref string draft, ref string error);
        bool SetAddSensor(string address, string repeater,
                            ref string draft, ref string error);
        /// <summary>
        /// As with every request here, the bool is the success signal and error carries any detail
        /// about a failure.
        /// </summary>
        bool SetRemoveSensor(string address, string repeater,
                            ref string draft, ref string error);
        #endregion
    }
}
