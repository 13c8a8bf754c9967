/*
 * Declares the contract callers use to set up a link to devices and then read or write their
 * settings. Init takes the serial line settings and Connect has two forms: one builds an IWavePort
 * from a directory and a port name, the other takes such a port with a configuration string. Every
 * Get and Set method has the same shape: address and repeater strings in, draft and error strings
 * passed by ref, and a bool result.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// The fixed Guid is the interface's COM identity. Changing it, or adding, removing or
    /// reordering members, changes what COM clients that are already bound to this interface see.
    /// </summary>
    [Guid("FF2A37FA-DBBB-40e5-A7AC-92B688C0FBE0")]
    public interface IWaveLog
    {
        bool Init(int baudrate, short dataBits, short parity, short stopbit, int dcbMask);
        
        /// <summary>
        /// COM type library export cannot keep two members with the same name, so the second
        /// Connect overload is exported under a decorated name.
        /// </summary>
        IWavePort Connect(string curDirectory, string comName);

        bool Connect(IWavePort thisLan, string configXml);

        /// <summary>
        /// ComVisible(false) hides this member from COM clients, so only managed code can call it.
        /// Unlike the other device calls, it has no draft parameter.
        /// </summary>
        [ComVisible(false)]
        bool ResetBatteryLifeDate(string address, string repeater, ref string error);

        [ComVisible(false)]
        bool ResetSensorDefaultDate(string address, string repeater, ref string error);

        /// <summary>
        /// Both ref strings let the implementation replace the caller's values. For COM callers
        /// they are marshalled both in and out.
        /// </summary>
        bool GetValue(string address, string repeater, ref string draft, ref string error);

        bool GetDatalog(string address, string repeater, ref string draft, ref string error);

        bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error);

        bool GetDate(string address, string repeater, ref string draft, ref string error);
        
        bool GetRSSI(string address, string repeater, ref string draft, ref string error);

        bool GetFirmware(string address, string repeater, ref string draft, ref string error);

        bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);

        bool GetInputParameters(string address, string repeater, ref string draft, ref string error);

        bool GetPeriodicalEmitParameters(string address, string repeater, ref string draft, ref string error);

        bool GetOutputPulseDuration(string address, string repeater, ref string draft, ref string error);

        bool GetDatalogCount(string address, string repeater, ref string draft, ref string error);

        bool GetPeriodicalWakeUpDelay(string address, string repeater, ref string draft, ref string error);

        bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error);

        bool GetOperationModes(string address, string repeater, ref string draft, ref string error);

        bool GetStatus(string address, string repeater, ref string draft, ref string error);

        bool GetGroupNumber(string address, string repeater, ref string draft, ref string error);

        bool GetWakeUp(string address, string repeater, ref string draft, ref string error);

        bool SetDate(string address, string repeater, ref string draft, ref string error);
        
        bool SetWakeUp(string address, string repeater, ref string draft, ref string error);
        
        bool SetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);

        bool SetInputParameters(string address, string repeater, ref string draft, ref string error);

        bool SetGroupNumber(string address, string repeater, ref string draft, ref string error);

        bool SetPeriodicalEmitParameters(string address, string repeater, ref string draft, ref string error);

        /// <summary>
        /// This parameter is named draftOuterXml here and in SetOutput, but it has the same type
        /// and ref passing as draft in the other members.
        /// </summary>
        bool SetPeriodicalWakeUpDelay(string address, string repeater, ref string draftOuterXml, ref string error);

        bool SetOutput(string address, string repeater, ref string draftOuterXml, ref string error);

        bool SetDatalogInit(string address, string repeater, ref string draft, ref string error);

        bool SetOutputPulseDuration(string address, string repeater, ref string draft, ref string error);

        bool SetOperationModes(string address, string repeater, ref string draft, ref string error);

        bool SetStatus(string address, string repeater, ref string draft, ref string error);
    }
}
