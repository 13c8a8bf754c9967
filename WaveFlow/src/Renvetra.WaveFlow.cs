/*
 * Declares the enumerations and Guid-tagged interfaces that callers use to talk to WaveFlow
 * devices, and contains no executable logic of its own. Most enumerations hold byte-sized codes.
 * Across eParams, eDatalogging, ePulse, eEncoder, eLeakage, eBackflow, ePulseError, eEncoderError,
 * eBatteryLife, eAlarm and eBubbleUp, no two members share a value, so a code identifies one
 * member across those sets. IWaveFlow and IWaveFlow2 take an address and a repeater string and
 * pass their data as strings named draft. IWaveFlowRTM works with typed objects instead: it hands
 * an IParameters list to ReadParameters or WriteParameters and returns headers, clocks, totalizers
 * and leak events through out parameters.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Text;

 

namespace Renvetra
{
    ///////////////////////////////////////////////////////////////////////////
    ///////////////////////                ////////////////////////////////////
    ///////////////////////  ENUMERATIONS  ////////////////////////////////////
    ///////////////////////                ////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    public enum eActivate
    {
        /// <summary>
        /// The two members take the implicit values 0 and 1, so Deactivated is also the value of
        /// any eActivate field that was never assigned.
        /// </summary>
        Deactivated,
        Activated,
    }
	
    public enum eProfile
    {
        /// <summary>
        /// Numbering starts at 1, so default(eProfile), which is 0, matches neither Pulse nor
        /// Encoder. A cast or an uninitialized field can therefore hold a value with no name.
        /// </summary>
        Pulse = 1,
        Encoder = 2,
    }

    public enum eAlarmWindowTimeSlotGranularity
    {
        /// <summary>
        /// These codes run from 0x00 to 0x02 and pair with eAlarmWindowTimeSlotDuration in the
        /// AddAlarmWindow and GetAlarmWindow members of IParameters.
        /// </summary>
        Min15 = 0x00,
        Min30 = 0x01,
        Hour = 0x02
    }

    public enum eAlarmWindowTimeSlotDuration
    {
        /// <summary>
        /// Codes run from 0x00 to 0x04 in ascending order of the durations their names give. Any
        /// byte above 0x04 that is cast to this type matches no named member.
        /// </summary>
        Sec30 = 0x00,
        Sec45 = 0x01,
        Sec60 = 0x02,
        Sec90 = 0x03,
        Sec120 = 0x04
    }

    public enum eSamplingActivation
    {
        /// <summary>
        /// NotUsed has its own code, 0x02, rather than zero, so a default-initialized value reads
        /// as ImmediateStart, not NotUsed.
        /// </summary>
        ImmediateStart = 0x00,
        StartOnNextHour = 0x01,
        NotUsed = 0x02
    }

    public enum eSamplingTimeUnit
    {
        /// <summary>
        /// This unit travels with a separate byte period in AddSamplingReadingPeriod and
        /// GetSamplingReadingPeriod. The enum gives only the unit, and the count lives in that
        /// byte.
        /// </summary>
        Minute1 = 0x00,
        Minutes5 = 0x01,
        Minutes15 = 0x02,
        Minutes30 = 0x03
    }

    public enum eVolumeUnit
    {
        /// <summary>
        /// No member has an explicit value, so the codes are the positions 0 to 8: liters is 0 and
        /// CubicMetersx100 is 8. Inserting or reordering a member shifts every value after it.
        /// </summary>
        liters,
        kiloLiters,
        USGallon,
        KiloUSGallon,
        ImperialGallon,
        CubicFeetx100,
        CubicMeters,
        CubicMetersx10,
        CubicMetersx100
    }

    public enum eAlarm
    {
        /// <summary>
        /// The codes run without a gap from 0x57 to 0x5D. Repeater1 to Repeater3 take 0x5A to 0x5C
        /// in order.
        /// </summary>
        Window = 0x57,
        Configuration = 0x58,
        NumberOfRepeaters = 0x59,
        Repeater1 = 0x5A,
        Repeater2 = 0x5B,
        Repeater3 = 0x5C,
        AlarmRecipient = 0x5D
    }

    public enum eParams
    {
        /// <summary>
        /// Codes 0x03, 0x06 and 0x09 are skipped. TOUBuckets jumps to 0x60, just past the last
        /// eAlarm code, 0x5D.
        /// </summary>
        OperatingMode = 0x00,
        ApplicationStatus = 0x01,
        LeakageDetectionStatus = 0x02,
        CurrentDate = 0x04,
        Profile = 0x05,
        SamplingReadingPeriod = 0x07,
        SamplingActivationType = 0x08,
        GroupPollingMode = 0x0A,
        GroupMulticastMode = 0x0B,
        TOUBuckets = 0x60
    }

    public enum ePulse
    {
        /// <summary>
        /// Only the first member has a value. MeterModelPortA to MeterModelPortD are 0x15 to 0x18,
        /// and ValuePortA to ValuePortD are 0x19 to 0x1C, ending just below eEncoder's 0x1D. Adding
        /// a port offset from 0 to 3 to either first member gives that port's code: ValuePortA plus
        /// 2 is 0x1B, which is ValuePortC.
        /// </summary>
        MeterModelPortA = 0x15,
        MeterModelPortB,
        MeterModelPortC,
        MeterModelPortD,
        ValuePortA,
        ValuePortB,
        ValuePortC,
        ValuePortD
    }

    /// <summary>
    /// Only the first member has a value, so the rest count up from 0x1D: the models for ports A
    /// and B are 0x1D and 0x1E, the units 0x1F and 0x20, just before the leakage IDs at 0x21.
    /// </summary>
    public enum eEncoder
    {
        ModelPortA = 0x1D,
        ModelPortB,
        UnitPortA,
        UnitPortB
    }

    public enum eDatalogging
    {
        /// <summary>
        /// Code 0x11 is skipped. DayOfWeekOrMonth is 0x12, HourOfMeasurement 0x13 and
        /// NumberOfRecords 0x14, which sits directly below ePulse's first code, 0x15.
        /// </summary>
        MeasurementPeriod=0x10,
        DayOfWeekOrMonth=0x12,
        HourOfMeasurement,
        NumberOfRecords,
    }

    public enum eLeakage
    {
        /// <summary>
        /// Each port has a block of four members in the same order: residual consumption, residual
        /// period, extreme consumption, extreme period. For example, ExtremePeriodC is 0x30 plus 3,
        /// which is 0x33. Blocks B, C and D start 8 apart, at 0x28, 0x30 and 0x38. Block A starts
        /// at 0x21, only seven below B, so a port-times-8 stride does not reach A's codes.
        /// </summary>
        ResidualConsumptionA = 0x21,
        ResidualPeriodA,
        ExtremeConsumptionA,
        ExtremePeriodA,
        ResidualConsumptionB = 0x28,
        ResidualPeriodB,
        ExtremeConsumptionB,
        ExtremePeriodB,
        ResidualConsumptionC = 0x30,
        ResidualPeriodC,
        ExtremeConsumptionC,
        ExtremePeriodC,
        ResidualConsumptionD = 0x38,
        ResidualPeriodD,
        ExtremeConsumptionD,
        ExtremePeriodD
    }

    public enum eEncoderError
    {
        /// <summary>
        /// Members are grouped by error kind, then by port. CommunicationA and CommunicationB are
        /// 0x4C and 0x4D, and MisreadA and MisreadB are 0x4E and 0x4F.
        /// </summary>
        CommunicationA = 0x4C,
        CommunicationB,
        MisreadA,
        MisreadB
    }

    public enum ePulseError
    {
        /// <summary>
        /// There is one code per port, from 0x48 to 0x4B, directly below eEncoderError's first
        /// code, 0x4C.
        /// </summary>
        TamperDetectionDateA = 0x48,
        TamperDetectionDateB,
        TamperDetectionDateC,
        TamperDetectionDateD
    }

    public enum eBackflow
    {
        /// <summary>
        /// The two detection dates come first, at 0x3E and 0x3F. They are followed by four fields
        /// for port A, at 0x40 to 0x43, and the same four fields for port B, at 0x44 to 0x47. Each
        /// B field is its A field plus 4; for example, ThresholdB is 0x42 plus 4, which is 0x46.
        /// The dates do not follow that stride.
        /// </summary>
        DetectionDateA = 0x3E,
        DetectionDateB,
        DetectionPeriodA,
        DetectionBeforeIndicationA,
        ThresholdA,
        DetectionFlagsA,
        DetectionPeriodB,
        DetectionBeforeIndicationB,
        ThresholdB,
        DetectionFlagsB
    }

    public enum eBatteryLife
    {
        /// <summary>
        /// EndDate counts on from Duration, so the two codes are 0x50 and 0x51.
        /// </summary>
        Duration=0x50,
        EndDate,
    }

    public enum eBubbleUp
    {
        /// <summary>
        /// The four members take 0x68 to 0x6B in order, with MaxCancelTimeout at 0x6B.
        /// </summary>
        StartingHour=0x68,
        StepTime,
        Command,
        MaxCancelTimeout
    }

    ///////////////////////////////////////////////////////////////////////////
    ///////////////////////                ////////////////////////////////////
    ///////////////////////    INTERFACES  ////////////////////////////////////
    ///////////////////////                ////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Renvetra Local or Distant Mode
    /// </summary>
    public enum RenvetraMode
    {
        /// <summary>
        /// The implicit values are 0 and 1, so Local is the default.
        /// </summary>
        Local,
        Distant,
    }

// Renvetra object associated methods
 
    [Guid("91C2D0C7-B269-480c-926D-ADB879D1CBA5")]
    public interface IWaveFlow
    {
 
        /// <summary>
        /// Serial settings arrive as separate values, with the mask given as an int. Init reports
        /// only success or failure, with no error string, unlike the Get and Set members.
        /// </summary>
        bool Init(int baudrate, short dataBits, short parity, short stopbit, int dcbMask);
        /// <summary>
        /// The first Connect overload takes a directory and a port name and returns an IWavePort.
        /// The second takes an IWavePort and an XML string and returns a bool, so a port obtained
        /// from the first overload can be passed to the second.
        /// </summary>
        IWavePort Connect(string curDirectory, string comName);
        bool Connect(IWavePort thisLan, string configXml);
        void Close();
        /// <summary>
        /// Every Get member has the same shape. It takes the device address and a repeater string,
        /// writes its result to draft and any message to error, and returns success as a bool.
        /// Because draft and error are passed by ref, the caller must pass assignable string
        /// variables, not literals or properties.
        /// </summary>
        bool GetRSSI(string address, string repeater, ref string draft, ref string error);
        bool GetAlarmConfiguration(string address, string repeater, ref string draft, ref string error);
       
        bool GetBatteryLifeCounter(string address, string repeater, ref string draft, ref string error);
        bool GetBatteryLifeDate(string address, string repeater, ref string draft, ref string error);
        bool GetDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetDatalogPeriod(string address, string repeater, ref string draft, ref string error);
        bool GetDate(string address, string repeater, ref string draft, ref string error);
        bool GetExtendedDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetExtendedIndex(string address, string repeater, ref string draft, ref string error);
        bool GetExtendedOperationModes(string address, string repeater, ref string draft, ref string error);
        bool GetFirmware(string address, string repeater, ref string draft, ref string error);
        bool GetGlobalIndex(string address, string repeater, ref string draft, ref string error);
        bool GetGroupNumber(string address, string repeater, ref string draft, ref string error);
        bool GetHighLeak(string address, string repeater, ref string draft, ref string error);
        bool GetIndex(string address, string repeater, ref string draft, ref string error);
        bool GetFourInputsHighLeak(string address, string repeater, ref string draft, ref string error);
        bool GetFourInputsLowLeak(string address, string repeater, ref string draft, ref string error);
        bool GetFourInputsPulseWeight(string address, string repeater, ref string draft, ref string error);
        bool GetFourInputsWireCutDate(string address, string repeater, ref string draft, ref string error);
        /// <summary>
        /// ComVisible(false) hides GetInternalRSSI from COM clients, while .NET callers still see
        /// it as an ordinary interface member.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        bool GetInternalRSSI(string address, string repeater, ref string draft, ref string error);
        bool GetLeakEvents(string address, string repeater, ref string draft, ref string error);
        bool GetLowLeak(string address, string repeater, ref string draft, ref string error);
        bool GetMonthlyDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetOperationModes(string address, string repeater, ref string draft, ref string error);
        bool GetPulseWeight(string address, string repeater, ref string draft, ref string error);
        bool GetReedDefaultDate(string address, string repeater, ref string draft, ref string error);
        bool GetReverseHighLeak(string address, string repeater, ref string draft, ref string error);
        bool GetReverseLeakEvents(string address, string repeater, ref string draft, ref string error);
        bool GetSpecialReverseHighLeak(string address, string repeater, ref string draft, ref string error);
        bool GetStatus(string address, string repeater, ref string draft, ref string error);
        bool GetWakeUp(string address, string repeater, ref string draft, ref string error);
        bool GetWeeklyDatalog(string address, string repeater, ref string draft, ref string error);
        bool GetWireCutDate(string address, string repeater, ref string draft, ref string error);
        bool GetSVState(string address, string repeater, ref string draft, ref string error);
        /// <summary>
        /// The Set members take draft by value as their input, and only error comes back by ref.
        /// </summary>
        bool SetAlarmConfiguration(string address, string repeater, string draft, ref string error);
        bool SetDatalogPeriod(string address, string repeater, string draft,  ref string error);
        bool SetDate(string address, string repeater, string draft, ref string error);
        bool SetExtendedOperationModes(string address, string repeater, string draft,  ref string error);
        /// <summary>
        /// SetGroupNumber is the one Set member whose draft is passed by ref. The caller must
        /// supply a variable, and the call is free to replace its contents.
        /// </summary>
        bool SetGroupNumber(string address, string repeater, ref string draft, ref string error);
        bool SetHighLeak(string address, string repeater, string draft,  ref string error);
        bool SetIndex(string address, string repeater, string draft,  ref string error);
        bool SetFourInputsHighLeak(string address, string repeater, string draft,  ref string error);
        bool SetFourInputsLowLeak(string address, string repeater, string draft,  ref string error);
        bool SetFourInputsPulseWeight(string address, string repeater, string draft,  ref string error);
        bool SetLowLeak(string address, string repeater, string draft,  ref string error);
        bool SetMonthlyDatalog(string address, string repeater, string draft,  ref string error);
        bool SetOperationModes(string address, string repeater, string draft,  ref string error);
        bool SetPulseWeight(string address, string repeater, string draft,  ref string error);
        bool SetReverseHighLeak(string address, string repeater, string draft,  ref string error);
        bool SetSpecialReverseHighLeak(string address, string repeater, string draft,  ref string error);
        bool SetStatus(string address, string repeater, string draft,  ref string error);
        bool SetWakeUp(string address, string repeater, string draft,  ref string error);
        bool SetWeeklyDatalog(string address, string repeater, string draft,  ref string error);
        bool SetSVOpen(string address, string repeater, string draft, ref string error);
        bool SetSVClose(string address, string repeater, string draft,  ref string error);
        bool SetSVClean(string address, string repeater, string draft,  ref string error);
    }
 
    /// <summary>
    /// IWaveFlow2 has no access modifier, so it is internal to its assembly even though it extends
    /// the public IWaveFlow. Its members return no error string: ReadParameters, WriteParameters
    /// and DailyConsumption report success as a bool, and ParameterHelper returns a string.
    /// </summary>
    [Guid("CB56211C-A7EA-484d-B7C7-DAA535DB86B5")]
    interface IWaveFlow2 : IWaveFlow
    {
        bool ReadParameters(string Address, string Repeaters, ref string Draft);
        bool WriteParameters(string Address, string Repeaters, ref string Draft);
        string ParameterHelper ( bool ForWriting, string Address);
        bool DailyConsumption( string Address, string Repeaters, ref string Draft);
    }

    [Guid("287914AC-06E8-4397-B88C-BEE3228244CC")]
    public interface IBubbleUpEvent
    {
        string SensorAddress { get; }
        DateTime DateTime { get; }
        /// <summary>
        /// Declaring ToString here makes it callable through the interface itself. Any implementing
        /// class satisfies it through the public object.ToString, even without an override.
        /// </summary>
        string ToString();
    }

    /// <summary>
    /// Each getter takes the port as a byte and returns values and a message through out
    /// parameters. GetPulseValue has the same signature as IParameters.GetPulseValue, pairing an
    /// eVolumeUnit with a byte value.
    /// </summary>
    [Guid("64DBDB27-7FCE-49f5-90BA-A4181FCC2FC7")]
    public interface IHeader
    {
        bool GetEncoderProfile(byte port, out ushort Unit, out ushort Model, out string error);
        bool GetPulseMeterModel(byte port, out byte MeterModel, out string error);
        bool GetPulseValue(byte port, out eVolumeUnit Unit, out byte PulseValue,  out string error);
    }

    /// <summary>
    /// ID and Length are single bytes, so each is limited to the range 0 to 255. IsReadonly has no
    /// setter on this interface.
    /// </summary>
    [Guid("EE8B3437-2AC9-4821-BB34-6DA52696A4C8")]
    public interface IControlByte
    {
        byte[] GetBytes();
        byte ID{ get; }
        byte Length{ get; }
        bool IsReadonly{ get; }
    }

    [Guid("3EFF91B0-17E6-4372-ACA8-5D055AC515CB")]
    public interface IProfile
    {
        byte[] GetBytes();
        eProfile Value { get; set; }
    }
 
    /// <summary>
    /// Each detection or management switch is an eActivate. NetworkConfiguration and Datalogging
    /// use enums nested in OperatingMode. SetMask takes an int while Mask reads back as a byte
    /// array, so the two do not share a type.
    /// </summary>
    [Guid("C76C4AAE-FD84-4269-A493-16A4B364F242")]
    public interface IOperatingMode
    {
        eActivate ResidualLeakDetection { get; set; }
        eActivate ExtremeLeakDetection { get; set; }
        eActivate TOUBucketManagement { get; set; }
        eActivate BubbleUpManagement { get; set; }
        OperatingMode.eNetworkConfiguration NetworkConfiguration { get; set; }
        OperatingMode.eDataloging Datalogging { get; set; }
        void SetMask(int mask);
        byte[] Mask { get; }
    }

    /// <summary>
    /// There are three flags for each of ports A and B, plus GetBytes for the byte form.
    /// </summary>
    [Guid("930B029F-50BA-461d-80F3-92EB7A67628D")]
    public interface IApplicationStatusEncoder
    {
        bool FaultOnPortA { get; set; }
        bool BackFlowOnPortA { get; set; }
        bool MisreadOnPortA { get; set; }
        bool FaultOnPortB { get; set; }
        bool BackFlowOnPortB { get; set; }
        bool MisreadOnPortB { get; set; }
        byte[] GetBytes();
    }

    /// <summary>
    /// IApplicationStatusPulse has no access modifier, so it is internal to the assembly. It
    /// carries one tamper flag for each of the four ports.
    /// </summary>
    [Guid("FBC5DA97-80C2-4ce5-9811-7F61B3258C56")]
    interface IApplicationStatusPulse
    {
        bool TamperDetectionOnPortA { get; set; }
        bool TamperDetectionOnPortB { get; set; }
        bool TamperDetectionOnPortC { get; set; }
        bool TamperDetectionOnPortD { get; set; }
        byte[] GetBytes();
    }

    [Guid("937566A3-8971-44d9-8147-F4F374B1BB64")]
    public interface IApplicationStatus
    {
        /// <summary>
        /// This is the type that the Get(IProfile, out IApplicationStatus) overload and
        /// AddApplicationStatus in IParameters work with.
        /// </summary>
        bool LowBatteryWarning { get; set; }
        bool LeakDetection { get; set; }
    }

    [Guid("D66CFCEB-40F3-498b-98E2-6125607DC5E1")]
    public interface IAlarmConfiguration
    {
        /// <summary>
        /// The same type is passed to AddAlarmConfiguration, returned by the matching Get overload,
        /// and taken by IWaveFlowRTM.SetRoute.
        /// </summary>
        bool LowBatteryWarning { get; set; }
        bool LowThreshold { get; set; }
        bool HighThreshold { get; set; }
        byte[] GetBytes();
    }

    [Guid("51AB5C1A-7773-45cf-8BC1-82E09414444A")]
    public interface IAlarmConfigurationPulse
    {
        /// <summary>
        /// The pulse and encoder alarm configurations are separate interfaces, and each exposes its
        /// own GetBytes.
        /// </summary>
        bool CutCable { get; set; }
        byte[] GetBytes();
    }

    [Guid("638EF2A5-B31E-4b82-919C-AAEDED86D08B")]
    public interface IAlarmConfigurationEncoder
    {
        bool Misread { get; set; }
        bool Backflow { get; set; }
        bool CommunicationFailure { get; set; }
        byte[] GetBytes();
    }

    [Guid("DD1E8FF4-82CF-4afd-A27F-44418D97F45A")]
    public interface ILeakageDetectionStatusEncoder        
    {
        /// <summary>
        /// The encoder variant exposes only GetBytes and has no per-port flags of its own.
        /// </summary>
        byte[] GetBytes();
    }

    [Guid("7FF37C57-75B6-40ac-A9E5-023A6DA7A95D")]
    public interface ILeakageDetectionStatusPulse
    {
        /// <summary>
        /// Only the thresholds for ports C and D are here. The thresholds for ports A and B belong
        /// to ILeakageDetectionStatus.
        /// </summary>
        bool LowThresholdC { get; set; }
        bool LowThresholdD { get; set; }
        bool HighThresholdC { get; set; }
        bool HighThresholdD { get; set; }
        byte[] GetBytes();
    }

    [Guid("A89DEACB-7A07-4dcb-98E2-E6066107641D")]
    public interface ILeakageDetectionStatus
    {
        bool LowThresholdA { get; set; }
        bool HighThresholdA { get; set; }
        bool LowThresholdB { get; set; }
        bool HighThresholdB { get; set; }
        /// <summary>
        /// IsReadonly has only a getter, so nothing on this interface can change it.
        /// </summary>
        bool IsReadonly { get; }
    }

    [Guid("E3E30C5A-7727-47a5-B34C-4CA4098658E2")]
    public interface IDataloggingParams
    {
        /// <summary>
        /// The UInt16 type limits NumberOfRecords to 0 through 65535. It has the same width as the
        /// out value of GetDataloggingNumberOfRecords and the count passed to ReadDataloggingTable.
        /// </summary>
        UInt16 NumberOfRecords { get; }
    }

    [Guid("D8019AF1-7840-451f-9EC2-C1E0307E0B9F")]
    public interface IRTC
    {
        /// <summary>
        /// Time is settable, but DayOfWeek has no setter of its own. IsValid and GetBytes take no
        /// arguments.
        /// </summary>
        DateTime Time { get; set; }
        DayOfWeek DayOfWeek { get; }
        bool IsValid();
        byte[] GetBytes();
        string ToString();
    }

    [Guid("6634927A-7E4B-41e8-AC01-4A70F97CAEAA")]
    public interface ITotalizer
    {
        /// <summary>
        /// The totalizers come back as a uint array alongside a single CurrentReading.
        /// ReadTOUBuckets returns an array of these objects.
        /// </summary>
        uint[] Totalizers { get; }
        string ToString();
        uint CurrentReading { get; }
    }

    

    /// <summary>
    /// Most parameters have a pair of Add overloads, one taking only the error out parameter and
    /// one also taking the value, plus a Get that returns the value through out. Every member
    /// reports success as a bool and puts a message in error. GetReadingFrame and GetWritingFrame
    /// produce byte arrays, and the writing one also needs an IOperatingMode.
    /// </summary>
    [Guid("31CF06F0-F87A-4b09-A168-DC3D8F4F04B0")]
    public interface IParameters
    {
        bool AddProfile(IProfile profile, out String error);
        bool AddProfile(out String error);
        bool AddApplicationStatus(out String error);
        bool AddApplicationStatus(IApplicationStatus appStatus, out String error);
        bool AddDataloggingDayOfWeekOrMonth(out String error);
        bool AddDataloggingDayOfWeekOrMonth(byte value, out String error);
        bool AddDataloggingHourOfMeasurement(out String error);
        bool AddDataloggingHourOfMeasurement(byte value, out String error);
        bool AddDataloggingMeasurementPeriod(out String error);
        bool AddDataloggingMeasurementPeriod(byte value, out String error);
        bool AddDataloggingNumberOfRecords(out String error);
        bool AddLeakageDetectionStatus(out String error);
        bool AddLeakageDetectionStatus(ILeakageDetectionStatus leakStatus, out String error);
        /// <summary>
        /// The leakage members take the port as a byte. ExtremeConsumption is the only leakage
        /// value carried as a ushort; the residual consumption and the two periods are bytes.
        /// </summary>
        bool AddLeakageResidualConsumption(byte port, out String error);
        bool AddLeakageResidualConsumption(byte port, byte value, out String error);
        bool AddLeakageResidualPeriod(byte port, out String error);
        bool AddLeakageResidualPeriod(byte port, byte value, out String error);
        bool AddLeakageExtremeConsumption(byte port, out String error);
        bool AddLeakageExtremeConsumption(byte port, ushort value, out String error);
        bool AddLeakageExtremePeriod(byte port, out String error);
        bool AddLeakageExtremePeriod(byte port, byte value, out String error);
        bool AddRTC(out String error);
        bool AddRTC(IRTC rtc, out String error);
        bool AddPulseValue(byte port, out String error);
        bool AddPulseValue(byte port, eVolumeUnit Unit, byte PulseValue, out String error);
        bool AddPulseMeterModel(byte port, out String error);
        bool AddPulseMeterModel(byte port, byte value, out String error);
        /// <summary>
        /// The encoder unit and model are ushort values, whereas the pulse meter model is a single
        /// byte.
        /// </summary>
        bool AddEncoderUnit(byte port, out String error);
        bool AddEncoderModel(byte port, out String error);
        bool AddEncoderUnit(byte port, ushort value, out String error);
        bool AddEncoderModel(byte port, ushort value, out String error);
        /// <summary>
        /// These Get overloads share one name and differ only by the type of an out parameter. An
        /// out argument's variable must match the parameter type exactly, so it must be declared as
        /// IProfile, IOperatingMode, IRTC and so on, not as a concrete class.
        /// </summary>
        bool Get(out IProfile profile, out String error);
        /// <summary>
        /// Several Get overloads take an IProfile as input. The object returned by Get(out
        /// IProfile, ...) has that type.
        /// </summary>
        bool Get(IProfile profile, out IOperatingMode opMode, out String error);
        bool Get(out IRTC rtc, out String error);
        bool Get(IProfile profile, out ILeakageDetectionStatus leakStatus, out String error);
        bool AddAlarmWindow(out String error);
        /// <summary>
        /// Granularity and duration come from their enums, with a separate bool for enabling.
        /// GetAlarmWindow returns the same three values.
        /// </summary>
        bool AddAlarmWindow(eAlarmWindowTimeSlotGranularity granularity, eAlarmWindowTimeSlotDuration duration, bool Enabled,out String error);
        bool AddAlarmConfiguration(out String error);
        bool AddAlarmConfiguration(IAlarmConfiguration alarmConfiguration, out String error);
        /// <summary>
        /// One overload takes a repeater count as a byte. The other takes three byte arrays, and
        /// GetAlarmRepeater reads them back by byte index.
        /// </summary>
        bool AddAlarmRepeaters(byte NumberOfRepeaters, out String error);
        bool AddAlarmRepeaters(byte[] repeater1, byte[] repeater2, byte[] repeater3, out String error);

        bool AddAlarmRecipient(out String error);
        bool AddAlarmRecipient(String WavePort, out String error);
        
        /// <summary>
        /// GetWritingErrors returns a count as a byte. GetWritingError takes a byte index and
        /// returns object, so the caller must cast the result to use it.
        /// </summary>
        byte GetWritingErrors(out String error);
        object GetWritingError(byte index, out String error);
        bool GetAlarmWindow(out eAlarmWindowTimeSlotGranularity granularity, out eAlarmWindowTimeSlotDuration duration, out Boolean enabled, out String error);
        bool Get(IProfile profile, out IApplicationStatus appStatus, out String error);
        bool Get(IProfile profile, out IAlarmConfiguration alarmConfiguration, out String error);
        bool GetAlarmNumberOfRepeaters(out byte value, out String error);
        bool GetAlarmRepeater(byte index, out byte[] value, out String error);
        bool GetAlarmRecipient(out String WavePort, out String error);

        byte[] GetWritingFrame(IOperatingMode operatingMode, out String error);
        byte[] GetReadingFrame(out String error);

        /// <summary>
        /// These date overloads use the concrete RTC class, whereas AddBatteyLifeEndDate and
        /// GetBackflowDetectionDate use IRTC. An IRTC obtained elsewhere must be cast to RTC before
        /// it can be passed here.
        /// </summary>
        bool AddPulseTamperDetectionDate(byte port, out String error);
        bool AddPulseTamperDetectionDate(byte port, RTC date, out String error);
        bool AddEncoderCommunicationErrorDate(byte port, out String error);
        bool AddEncoderCommunicationErrorDate(byte port, RTC date, out String error);
        bool AddEncoderMisreadErrorDate(byte port, out String error);
        bool AddEncoderMisreadErrorDate(byte port, RTC date, out String error);
        bool AddBackflowDetectionDate(byte port, out String error);
        bool AddBackflowDetectionDate(byte port, RTC date, out String error);
        bool AddBackflowDetectionPeriod(byte port, out String error);
        bool AddBackflowDetectionPeriod(byte port, byte value, out String error);
        bool AddBackflowDetectionBeforeIndication(byte port, out String error);
        bool AddBackflowDetectionBeforeIndication(byte port, byte value, out String error);
        bool AddBackflowThreshold(byte port, out String error);
        bool AddBackflowThreshold(byte port, byte value, out String error);
        bool AddBackflowDetectionFlags(byte port, out String error);
        /// <summary>
        /// The backflow detection flags are the only backflow value carried as a ushort. Period,
        /// before-indication and threshold are bytes.
        /// </summary>
        bool AddBackflowDetectionFlags(byte port, ushort value, out String error);
        bool AddBatteyLifeDurationCounter(out String error);
        bool AddBatteyLifeEndDate(out String error);
        bool AddBatteyLifeEndDate(IRTC date, out String error);
        bool GetPulseTamperDetectionDate(byte port, out RTC value, out String error);
        bool GetEncoderCommunicationErrorDate(byte port, out RTC value, out String error);
        bool GetEncoderMisreadErrorDate(byte port, out RTC value, out String error);
        bool GetBackflowDetectionDate(byte port, out IRTC value, out String error);
        bool GetBackflowDetectionPeriod(byte port, out byte value, out String error);
        bool GetBackflowDetectionBeforeIndication(byte port, out byte value, out String error);
        bool GetBackflowThreshold(byte port, out byte value, out String error);
        bool GetBackflowDetectionFlags(byte port, out UInt16 value, out String error);
        /// <summary>
        /// GetBatteyLifeDurationCounter returns a UInt32, which is wider than the UInt16 life
        /// counter that IWaveflowRTMAlarm.IsLowBatteryWarning reports.
        /// </summary>
        bool GetBatteyLifeDurationCounter(out UInt32 value, out String error);
        bool GetBatteyLifeEndDate(out IRTC value, out String error);
        bool GetDataloggingMeasurementPeriod(out byte value, out String error);
        bool GetDataloggingDayOfWeekOrMonth(out byte value, out String error);
        bool GetDataloggingHourOfMeasurement(out byte value, out String error);
        bool GetDataloggingNumberOfRecords(out UInt16 value, out String error);
        bool GetLeakageResidualConsumption(byte port, out byte value, out String error);
        bool GetLeakageResidualPeriod(byte port, out byte value, out String error);
        bool GetLeakageExtremeConsumption(byte port, out UInt16 value, out String error);
        bool GetLeakageExtremePeriod(byte port, out byte value, out String error);
        /// <summary>
        /// ReadingValues and WritingValues are read-only strings on this interface.
        /// </summary>
        string ReadingValues{ get; }
        string WritingValues{ get; }
        bool GetPulseValue(byte port, out eVolumeUnit Unit, out byte PulseValue, out String error);
        bool GetPulseMeterModel(byte port, out byte value, out String error);
        bool GetEncoderUnit(byte port, out ushort value, out String error);
        bool GetEncoderModel(byte port, out ushort value, out String error);
        /// <summary>
        /// The period is a byte count paired with an eSamplingTimeUnit. The add and get forms use
        /// the same two values.
        /// </summary>
        bool GetSamplingReadingPeriod(out byte period, out eSamplingTimeUnit unit, out String error);
        bool AddSamplingReadingPeriod(byte period, eSamplingTimeUnit unit, out String error);
        bool AddSamplingReadingPeriod(out String error);
        bool GetSamplingActivationType(out eSamplingActivation type, out String error);
        bool AddSamplingActivationType(eSamplingActivation type, out String error);
        bool AddSamplingActivationType(out String error);
        bool AddGroupPollingMode(out String error);
        bool AddGroupPollingMode(byte value, out String error);
        bool AddGroupMulticastMode(byte value, out String error);
        bool AddGroupMulticastMode(out String error);
        bool GetGroupPollingMode(out byte value, out String error);
        bool GetGroupMulticastMode(out byte value, out String error);
        /// <summary>
        /// TOUBuckets travel as a raw byte array, and the signatures fix no length.
        /// </summary>
        bool GetTOUBuckets(out byte[] value, out String error);
        bool AddTOUBuckets(byte[] value, out String error);
        bool AddTOUBuckets(out String error);
        bool AddBubbleUpStartingHour(out String error);
        /// <summary>
        /// The starting hour is split into separate hour, minute and second bytes, and
        /// GetBubbleUpStartingHour returns the same three.
        /// </summary>
        bool AddBubbleUpStartingHour(byte hour, byte minute, byte second, out String error);
        bool AddBubbleUpStepTime(byte time, out String error);
        bool AddBubbleUpStepTime(out String error);
        bool AddBubbleUpCommand(byte[] value, out String error);
        bool AddBubbleUpCommand(out String error);
        bool AddBubbleUpMaxCancelTimeout(out String error);
        bool AddBubbleUpMaxCancelTimeout(byte seconds, out String error);
        bool GetBubbleUpStartingHour(out byte hour, out byte minute, out byte second, out String error);
        bool GetBubbleUpStepTime(out byte time, out String error);
        bool GetBubbleUpCommand(out byte[] value, out String error);
        bool GetBubbleUpMaxCancelTimeout(out byte seconds, out String error);
    }

    [Guid("6F5EF93B-41DF-4d3c-A4B2-45E7DCA75F1F")]
    public interface ILeakEvent
    {
        /// <summary>
        /// Port is the only settable member. Event type and leak type come back as ints rather than
        /// as an enum, the rate as a ushort and the date as an IRTC.
        /// </summary>
        byte Port { get; set; }
        ushort ConsumptionRate { get; }
        IRTC Date { get; }
        int GetEventType();
        int GetLeakType();
    }

    [Guid("0DE9558F-97EF-47cc-B4C0-8D5563232F4B")]
    interface IOperatingModePulse
    {
        /// <summary>
        /// IOperatingModePulse has no access modifier, so it is internal to the assembly. Its
        /// PortManagement uses an enum nested in OperatingModePulse.
        /// </summary>
        eActivate TamperLeakDetection { get; set; }
        OperatingModePulse.ePortManagement PortManagement { get; set; }
        byte[] GetBytes();
    }

    [Guid("7E2C18D7-80AC-4b0f-ACC5-B9A838225111")]
    public interface IOperatingModeEncoder
    {
        /// <summary>
        /// There are four eActivate switches. PortManagement uses an enum nested in
        /// OperatingModeEncoder, which is a different type from the pulse variant's.
        /// </summary>
        eActivate CommunicationFaultDetection { get; set; }
        eActivate BackflowDetection { get; set; }
        eActivate MisreadDetection { get; set; }
        eActivate FilteringAlgorithm { get; set; }
        OperatingModeEncoder.ePortManagement PortManagement { get; set; }
        byte[] GetBytes();
    }

    [Guid("5535B50E-0FBF-4aa7-A0F8-2A8A2DD4519C")]
    public interface IPulseWritingType
    {
        /// <summary>
        /// There is one flag per port. IWaveFlowRTM.SetIndex takes this type together with four
        /// UInt32 values, one for each port.
        /// </summary>
        bool PortA { get; set; }
        bool PortB { get; set; }
        bool PortC { get; set; }
        bool PortD { get; set; }
    }

    [Guid("0A713D25-0597-49d3-9963-5E619BF68C59")]
    public interface IWaveflowRTMEncoderAlarm
    {
        /// <summary>
        /// The per-port states are bool arrays. IsBackflow returns detection flags as a UInt16, the
        /// same width as GetBackflowDetectionFlags.
        /// </summary>
        bool[] ExtremeLeak{ get; }
        bool[] ResidualLeak{ get; }
        bool[] BackflowError { get; }
        bool[] CommunicationError { get; }
        bool[] ReadingError { get; }
        bool IsBackflow(out UInt16 detectionFlags);
        bool IsReadingError(out WaveflowRTMEncoderAlarm.eEncoderAlarm errorCode);
    }

    [Guid("4198DC9B-B654-4921-A6EE-D232F9CFD704")]
    public interface IWaveflowRTMPulseAlarm
    {
        bool[] ResidualLeak { get; }
        bool[] ExtremeLeak { get; }
        bool[] TamperDetection { get; }
        /// <summary>
        /// IsLeakFlow returns its value as a UInt16 through out, alongside the bool result.
        /// </summary>
        bool IsLeakFlow(out UInt16 value);
    }

    [Guid("0A2CE523-B160-4d0f-BFDD-F262C7234F4E")]
    public interface IWaveflowRTMAlarm
    {
        /// <summary>
        /// header is typed as the concrete Header class, not as IHeader. IsLowBatteryWarning
        /// returns the current life counter as a UInt16.
        /// </summary>
        Header header { get; }
        bool[] ExtremeLeak { get; }
        bool[] ResidualLeak { get; }
        bool IsLowBatteryWarning(out UInt16 currentLifeCounter);
    }

    [Guid("FBFCD2A4-6D85-410e-92AE-E5ACA1E94FFF")]
    public interface IWaveFlowRTM
    {
        /// <summary>
        /// Address is one string and Route is a string array. profile is read-only and typed as the
        /// concrete Profile class.
        /// </summary>
        string Address { get; set; }   
        string[] Route { get; set; }
        Profile profile { get; }

        bool GetEncoderModel(out byte[] Manufacturer, out byte[] Model, out String error);
        /// <summary>
        /// Both methods return the manufacturer and the model as byte arrays.
        /// GetEncoderInternalData also returns one array each for ports A and B.
        /// </summary>
        bool GetEncoderInternalData(out byte[] Manufacturer, out byte[] Model, out byte[] dataA, out byte[] dataB, out String error);
 
        /// <summary>
        /// Both methods take an IParameters list. WriteParameters also takes an IOperatingMode, as
        /// IParameters.GetWritingFrame does.
        /// </summary>
        bool ReadParameters(IParameters list, out String error);
        bool WriteParameters(IOperatingMode opMode, IParameters list, out String error);
        /// <summary>
        /// ResetAlarm accepts the alarm frame either as a string or as the received byte array.
        /// </summary>
        bool ResetAlarm(String AlarmFrame, out string error);
        bool ResetAlarm(byte[] receivedFrame, out string error);

        /// <summary>
        /// The indexes come back as an Object array. GetDailyConsumptionProfileFromObject takes an
        /// Object array and a port and yields UInt32 values, so the array from the first call has
        /// the type the second expects.
        /// </summary>
        bool GetDailyConsumptionProfile(out IHeader header, out IRTC rtc, out IDataloggingParams datalogParams, out Object[] indexes, out String error);
        bool GetDailyConsumptionProfileFromObject(int Port, Object[] obj, out UInt32[] values, out String error);

        /// <summary>
        /// Ports are chosen by a Boolean array. Count and offset are UInt16, each from 0 to 65535.
        /// The Object array returned in PortValues has the type that ReadDataloggingTableFromObject
        /// takes.
        /// </summary>
        bool ReadDataloggingTable(Boolean[] ports, UInt16 count ,UInt16 offset, out IHeader header, out IDataloggingParams Params, out IRTC rtc, out Object[] PortValues, out String error);
        bool ReadDataloggingTableFromObject(Int32 Port, Object[] PortValues, out UInt32[] values, out String error);

        bool ReadTOUBuckets(out IHeader header, out IRTC rtc, out ITotalizer[] totalizers,out String error);
        
        bool GetIndex(out IHeader header, out UInt32[] indexes,out String error);
        
        bool ReadLeakEventTable(out IHeader header, out ILeakEvent[] leakEvents, out String error);

        /// <summary>
        /// ReadBubbleUp takes an IBubbleUpEvent and returns a header and an IParameters. It has no
        /// error string, unlike the other members here.
        /// </summary>
        bool ReadBubbleUp(IBubbleUpEvent e, out IHeader header, out IParameters result);

        bool SetRoute(IAlarmConfiguration config, out String error);
        /// <summary>
        /// The four UInt32 values match ports A to D, and IPulseWritingType supplies one bool per
        /// port.
        /// </summary>
        bool SetIndex(IPulseWritingType WritingType, UInt32 CurrentA, UInt32 CurrentB, UInt32 CurrentC, UInt32 CurrentD, out String error);

        /// <summary>
        /// WriteBubbleUp takes the same argument types as WriteParameters: an IOperatingMode and an
        /// IParameters list.
        /// </summary>
        bool WriteBubbleUp(IOperatingMode opMode, IParameters list, out String error);

        /// <summary>
        /// Tag holds any object and has both a getter and a setter. GetAddressFromSerialNumber
        /// returns a string without an error out parameter.
        /// </summary>
        object Tag { get; set; }
        string GetAddressFromSerialNumber(string SerialNumber);
    }
}
