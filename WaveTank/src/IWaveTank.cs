/*
 * Defines the COM-visible contract, with its interface identifier fixed by GuidAttribute, for a
 * library that talks to devices over a serial port. Init takes the serial line settings and
 * reports success as a bool. The first Connect overload turns a log directory and port name into
 * an IWavePort, and the second overload accepts such a port together with an XML configuration
 * string. Every measurement, parameter and configuration call takes a device address and a
 * repeater string, returns a bool, and passes its text results back through ref strings.
 */
using System;
using System.Runtime.InteropServices;

using Renvetra;

namespace Renvetra
{
    #region Interfaces

    /// <summary>
    ///  Interface about Wave Tank Library communication
    /// </summary>
    [GuidAttribute("C7E096AA-2C2F-47a3-A2E9-E4D843A5D84E")]
    public interface IWaveTank
    {
        #region COM objects

        /// <summary>
        /// Returns true if the port open result is successful, otherwise it returns false.
        /// </summary>
        /// <param name="baudrate">Baud rate</param>
        /// <param name="dataBits">Data bits</param>
        /// <param name="parity">Parity</param>
        /// <param name="stopbit">Stop bit</param>
        /// <param name="dcbMask">Contains various flags such as EnableHardwareHandshake, etc.</param>
        bool Init(int baudrate, Int16 dataBits, Int16 parity, Int16 stopbit, int dcbMask);

        /// <param name="curDirectory">Current directory for log write.</param>
        /// <param name="comName">Com name such as COM1, COM2, etc.</param>
        IWavePort Connect(string curDirectory, string comName);

        /// <summary>
        /// Returns true if the port open result is successful, otherwise it returns false.
        /// </summary>
        /// <param name="thisLan">Port connection.</param>
        /// <param name="configXml">xml config file.</param>
        bool Connect(IWavePort thisLan, string configXml);

        #endregion

        #region Measure functions

        /// <summary>
        /// Each measurement call passes draft and error by ref, so whatever the implementation
        /// assigns to them replaces the caller's variables. The caller should therefore pass
        /// assignable variables, not values it expects to keep. The bool result and the error
        /// string are the two failure signals each caller has to check.
        /// </summary>
        bool GetRSSI(string address, string repeater, ref string draft, ref string error);
        bool GetFirmware(string address, string repeater, ref string draft, ref string error);
        bool GetDate(string address, string repeater, ref string draft, ref string error);
        bool GetValue(string address, string repeater, ref string draft, ref string error);
        bool GetDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetDatalogCount(string address, string repeater, ref string draft, ref string error);
        bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error);

        #endregion

        #region Parameter functions

        /// <summary>
        /// Four getters in this region have no matching setter: LevelOverflow, BatteryLifeCounter,
        /// BatteryLifeDate and SensorDefaultDate. The last two can only be changed through the
        /// reset calls at the end of the interface.
        /// </summary>
        bool GetLevelOverflow(string address, string repeater, ref string draft, ref string error);
        bool GetHighLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool GetLowLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool GetDatalogPeriod(string address, string repeater, ref string draft, ref string error);
        bool GetWeeklyDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetMonthlyDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetGroupNumber(string address, string repeater, ref string draft, ref string error);
        bool GetOperationModes(string address, string repeater, ref string draft, ref string error);
        bool GetBatteryLifeCounter(string address, string repeater, ref string draft, ref string error);
        bool GetWakeUp(string address, string repeater, ref string draft, ref string error);
        /// <summary>
        /// The third parameter is named Status rather than draft. Its type and position match the
        /// other calls, but callers that use named arguments must write Status.
        /// </summary>
        bool GetStatus(string address, string repeater, ref string Status, ref string error);
        bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error);
        bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);
        bool GetSensorDefaultDate(string address, string repeater, ref string draft, ref string error);
        #endregion

        #region Configuration functions

        /// <summary>
        /// The setters keep exactly the getters' signature, including draft by ref. The same string
        /// can carry a value into the call and return whatever the implementation assigns, so
        /// callers should not assume draft is unchanged afterwards.
        /// </summary>
        bool SetDate(string address, string repeater, ref string draft, ref string error);
        bool SetHighLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool SetLowLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool SetDatalogPeriod(string address, string repeater, ref string draft, ref string error);
        bool SetWeeklyDatalog(string address, string repeater, ref string draft, ref string error);
        bool SetMonthlyDatalog(string address, string repeater, ref string draft, ref string error);
        bool SetGroupNumber(string address, string repeater, ref string draft, ref string error);
        bool SetWakeUp(string address, string repeater, ref string draft, ref string error);
        bool SetOperationModes(string address, string repeater, ref string draft, ref string error);
        bool SetStatus(string address, string repeater, ref string draft, ref string error);
        bool SetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);

        /// <summary>
        /// ComVisible(false) hides this member from COM clients, so only .NET callers can use it.
        /// Unlike every other device call here, it takes no draft string and reports back only
        /// through error and the bool result.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        bool ResetBatteryLifeDate(string address, string repeater, ref string error);

        /// <summary>
        /// Like the reset above, this is hidden from COM clients and reports only through error and
        /// the bool result.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        bool ResetSensorDefaultDate(string address, string repeater, ref string error);

        #endregion
    }

    #endregion
}
