/*
 * Declares the contract for working with WaveTherm devices: setup from serial line settings,
 * connecting over an IWavePort, and a long set of per-device read and write operations. Almost
 * every operation takes a device address and a repeater string, returns a bool, and passes text
 * back through two ref strings, draft and error. The interface declares no call order; Init, both
 * Connect overloads and Close are its only members without an address argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// The fixed GUID is the COM interface identifier, so changing it breaks any COM client built
    /// against the current value.
    /// </summary>
    [Guid("F498E5F5-319B-43df-8236-09F40D68CFC6")]
    public interface IWaveTherm
    {
        #region General Functions

        //Init
        bool Init(Int16 baudrate, Int16 dataBits, Int16 parity, Int16 stopbit, int dcbMask);

        //Connect
        IWavePort Connect(string curDirectory, string comName);
        /// <summary>
        /// This overload takes an already obtained IWavePort together with configuration text as
        /// XML, and reports success as a bool instead of returning a port.
        /// </summary>
        bool Connect(IWavePort thisLan, string configXml);
        void Close();

        #endregion

        /// <summary>
        /// This is the pattern shared by the Get and Set members. Draft and error are passed by
        /// ref, so an implementation can both read the caller's value and replace it. The bool
        /// result is the only status besides the error string.
        /// </summary>
        bool GetRSSI(string address, string repeater, ref string draft, ref string error);
        bool GetInternalRSSI(string address, string repeater, ref string draft, ref string error);
        //Get Informations Functions
        bool GetFirmware(string address, string repeater, ref string draft, ref string error);
        bool GetDate(string address, string repeater, ref string draft, ref string error);

        //Get channel data
        bool GetTemperature(string address, string repeater, ref string draft, ref string error);
        bool GetDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetDatalogCount(string address, string repeater, ref string draft, ref string error);
        bool GetNumberLogLoops(string address, string repeater, ref string draft, ref string error);
        bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetLevelOverflow(string address, string repeater, ref string draft, ref string error);
        bool GetHighLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool GetLowLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool GetSpecificSensorParameterAandB(string address, string repeater, ref string draft, ref string error);
        
        //Get WaveTherm Configurations
        bool GetDatalogPeriod(string address, string repeater, ref string draft, ref string error);
        bool GetWeeklyDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetMonthlyDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetGroupNumber(string address, string repeater, ref string draft, ref string error);
        bool GetOperationModes(string address, string repeater, ref string draft, ref string error);
        bool GetBatteryLifeCounter(string address, string repeater, ref string draft, ref string error);
        bool GetWakeUp(string address, string repeater, ref string draft, ref string error);
        bool GetStatus(string address, string repeater, ref string draft, ref string error);
        bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error);
        bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);
        bool GetResistorSensor(string address, string repeater, ref string draft, ref string error);

        /// <summary>
        /// These checks take only the address, with no repeater and no output strings, so they give
        /// a yes-or-no answer and nothing more.
        /// </summary>
        bool IsThermeter(string Address);
        bool IsPT100(string Address);
        bool IsPT1000(string Address);
        bool IsWaveTherm(string Address);

        //sets
        bool SetDate(string address, string repeater, ref string draft, ref string error);
        bool SetInitSensor(string address, string repeater, ref string draft, ref string error);
        bool SetHighLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool SetLowLevelSensor(string address, string repeater, ref string draft, ref string error);
        bool SetSpecificParameterAandB(string address, string repeater, ref string draft, ref string error);
        bool SetPT100Parameters(string address, string repeater, ref string draft, ref string error);
        bool SetDatalogPeriod(string address, string repeater, ref string draft, ref string error);
        bool SetWeeklyDatalog(string address, string repeater, ref string draft, ref string error);
        bool SetMonthlyDatalog(string address, string repeater, ref string draft, ref string error);
        bool SetGroupNumber(string address, string repeater, ref string draft, ref string error);
        bool SetWakeUp(string address, string repeater, ref string draft, ref string error);
        bool SetOperationModes(string address, string repeater, ref string draft, ref string error);
        bool SetStatus(string address, string repeater, ref string draft, ref string error);
        /// <summary>
        /// Although it sits among the setters, this member is a Get and has the same signature as
        /// they do.
        /// </summary>
        bool GetPT100Parameters(string address, string repeater, ref string draft, ref string error);
        bool SetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);
        /// <summary>
        /// This member is hidden from COM, so only .NET callers see it. It also differs from the
        /// others by having no draft parameter.
        /// </summary>
        [ComVisible(false)]
        bool ResetBatteryLifeDate(string address, string repeater, ref string error);
    }
}
