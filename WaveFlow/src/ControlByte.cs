/*
 * Models the control bytes of device parameters and converts each between typed settings and raw
 * bytes. ControlByte holds the parameter identifier and byte length. Profile, OperatingMode,
 * AlarmConfiguration and ApplicationStatus each set their own identifier in a constructor, and
 * their pulse and encoder subclasses add the flags specific to each meter type. Constructors that
 * take a byte or byte array decode the flags, and GetBytes writes them back in the same bit
 * positions. OperatingMode also carries a 16-bit write mask, built from the subclasses' Check
 * constants, whose high byte lines up with data byte 0 and whose low byte lines up with data byte
 * 1.
 */
using System;
using System.Net.Sockets;
using System.Text;

using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;

using System.Runtime.InteropServices;

namespace Renvetra
{
#region ControlByte

  /// <summary>
  /// Every parameter class in this file derives from this class. Subclass constructors set m_ID
  /// and, where needed, m_length, and subclasses override GetBytes to produce the encoded data
  /// part.
  /// </summary>
  [Guid("F2D0CF76-8173-4033-9C66-AA0703BC5E57")]
  public class ControlByte : IControlByte
  {
    /// <summary>
    /// Set by every subclass constructor from that class's static parameterID. The protected
    /// ControlByte constructor leaves it at 0.
    /// </summary>
    protected Byte m_ID;
    /// <summary>
    /// Byte count of the encoded data part. It stays 1 except in OperatingMode, which sets 2 to
    /// match the two-byte arrays its subclasses return from GetBytes.
    /// </summary>
    protected Byte m_length = 1;

    /// <summary>
    /// Protected, so instances only come into being through subclasses, which must assign m_ID
    /// themselves.
    /// </summary>
    protected ControlByte() { }

    /// <summary>
    /// Browsable(false) hides this from property grids. No class in this file overrides it, so it
    /// always reads false here.
    /// </summary>
    [Browsable(false)]
    public virtual bool IsReadonly {
      get { return (false); }
    }

    /// <summary>
    /// Identification number of the parameter
    /// </summary>
    [Description("Identification of the parameter control byte"),
      Category("Control Byte")]
    public byte ID {
      get { return m_ID; }
    }

    /// <summary>
    /// Length in bytes of the parameter
    /// </summary>
    [Category("Control Byte"),
      Description("Length in bytes of the parameter")]
    public Byte Length {
      get { return m_length; }
    }

    /// <summary>
    /// Returns null, and AlarmConfiguration keeps that null. Profile and the pulse and encoder
    /// subclasses override it with a one- or two-byte array, so a caller holding a plain
    /// ControlByte must allow for null.
    /// </summary>
    public virtual byte[] GetBytes()
    {
      return null;
    }
  }

  #endregion

  #region Profile

  /// <summary>
  /// Profile
  /// </summary>
  [Guid("B5DD8A17-F67B-4e84-936E-FDBA34B3638D")]
  public class Profile : ControlByte, IProfile
  {
    /// <summary>
    /// Defaults to Pulse, so a Profile built with the public constructor encodes as 1 until Value
    /// is changed.
    /// </summary>
    private eProfile m_value = eProfile.Pulse;
    public static readonly byte parameterID = 0x05;

    //Default constructor
    public Profile()
    {
      m_ID = parameterID;
    }

    /// <summary>
    /// Category and Description are read by property grids from System.ComponentModel to group and
    /// label each property. Properties in this file carry them in the same way.
    /// </summary>
    [Description("Profile value is Pulse or Encoder"),
      Category("Profile")]
    public eProfile Value {
      get { return m_value; }
      set { m_value = value; }
    }

    //Constructor with a parameter
    internal Profile(byte data)
    {
      // Any byte is accepted. The cast keeps the value even if no eProfile member has it, and
      // GetBytes then encodes such a value as 2.
      m_value = (eProfile)data;
      m_ID = parameterID;
    }

    //Get the data part of the parameter as a byte array

    public override byte[] GetBytes()
    {
      Byte[] result = new Byte[1];
      // The wire byte comes from this comparison, not from the enum's numeric value: Pulse gives 1
      // and every other value gives 2.
      if (m_value == eProfile.Pulse) {
        result[0] = 1;
      }
      else {
        result[0] = 2;
      }
      return result;
    }
  }

  #endregion

  #region OperatingMode

  /// <summary>
  /// OperatingMode
  /// </summary>
  [Guid("FD4EBF5D-C2C0-49be-BE42-579FFEF21FFA")]
  public class OperatingMode  : ControlByte, IOperatingMode
  {
    #region Configuration Values
    /// <summary>
    /// Members match the two-bit field at bits 4-5 of data byte 0. The subclass decoders read it
    /// with (b &amp; 0x30) &gt;&gt; 4 and GetBytes writes it back with &lt;&lt; 4.
    /// </summary>
    public enum eNetworkConfiguration
    {
      FixedNetwork = 0x00,
      DriveByOrWalkBy = 0x01,
      DriveByOnly = 0x02,
      WalkByOnly = 0x03
    }

    /// <summary>
    /// These defaults apply to a mask-only object until a setter changes them: fixed network, and
    /// every shared feature deactivated.
    /// </summary>
    private eNetworkConfiguration _NetworkConfiguration = eNetworkConfiguration.FixedNetwork;
    private eActivate _BubbleUpManagement = eActivate.Deactivated;
    private eActivate _TOUBucketManagement = eActivate.Deactivated;
    private eActivate _ExtremeLeakDetection = eActivate.Deactivated;
    private eActivate _ResidualLeakDetection = eActivate.Deactivated;
    /// <summary>
    /// Members match the two-bit field at bits 2-3 of data byte 1, so each of the four possible
    /// field values maps to one member.
    /// </summary>
    public enum eDataloging
    {
      Deactivated = 0x00,
      TimeSteps = 0x01,
      OnceAweek = 0x02,
      OnceAMonth = 0x03
    }
    private eDataloging _Datalogging = eDataloging.Deactivated;

    #endregion

    /// <summary>
    /// Hidden from property grids. This value goes into m_ID through the protected constructor that
    /// every operating-mode subclass runs.
    /// </summary>
    [Browsable(false)]
    public static readonly byte parameterID = 0xFF;

    /// <summary>
    /// Holds the bits a parameter write should update, as OR-ed Check constants. The high byte
    /// covers data byte 0 and the low byte covers data byte 1; for example,
    /// CheckNetworkConfiguration 0x3000 selects bits 0x30 of byte 0.
    /// </summary>
    protected Int32 m_mask = 0x0000;

    //Default constructor
    protected OperatingMode()
    {
      // Runs before each subclass constructor body, so every operating-mode object reports
      // identifier 0xFF and length 2, including objects decoded from raw bytes.
      m_ID = parameterID;
      m_length = 2;
    }
    #region IOperatingMode Membres

    [Category("Operating Mode"),
    Description("Selection of the network configuration")]
    public OperatingMode.eNetworkConfiguration NetworkConfiguration {
      get { return _NetworkConfiguration; }
      set { _NetworkConfiguration = value; }
    }

    [Category("Operating Mode"),
     Description("Activation of the bubble up management")]
    public eActivate BubbleUpManagement {
      get { return _BubbleUpManagement; }
      set { _BubbleUpManagement = value; }
    }

    [Description("Activation of the Time Of Use Buckets management"),
      Category("Operating Mode")]
    public eActivate TOUBucketManagement {
      get { return _TOUBucketManagement; }
      set { _TOUBucketManagement = value; }
    }

    [Category("Operating Mode"),
    Description("Activation of the extreme leak detection")]
    public eActivate ExtremeLeakDetection {
      get { return _ExtremeLeakDetection; }
      set { _ExtremeLeakDetection = value; }
    }

    [Category("Operating Mode"),
     Description("Activation of the residual leak detection")]
    public eActivate ResidualLeakDetection {
      get { return _ResidualLeakDetection; }
      set { _ResidualLeakDetection = value; }
    }

    [Description("Activation of the datalogging mode"),
    Category("Operating Mode")]
    public eDataloging Datalogging {
      get { return _Datalogging; }
      set { _Datalogging = value; }
    }

    [Category("Operating Mode"),
    Description("Mask on operating mode indicates the bits that must be updated in a parameters writing command")]
    public Byte[] Mask {
      // Splits m_mask high byte first: 0x3C03 gives {0x3C, 0x03}. This expects m_mask to stay
      // within 0x0000-0xFFFF.
      get {
        Byte[] result = new Byte[2];
        result[0] = (Byte)(m_mask / 0x100);
        result[1] = (Byte)(m_mask & 0xFF);
        return result;
      }
    }

    /// <summary>
    /// Replaces the whole mask rather than adding to it. Callers OR the Check constants first, for
    /// example CheckBubbleUpManagement | CheckPortManagement = 0x0803.
    /// </summary>
    public void SetMask(int mask)
    {
      m_mask = mask;
    }
    #endregion
  }

  #endregion

  #region OperatingModePulse

  /// <summary>
  /// OperatingMode
  /// </summary>
  [Guid("104FA3A4-2C2E-404e-8E62-31CDADD3FCD8")]
  public class OperatingModePulse : OperatingMode, IOperatingModePulse
  {
    /// <summary>
    /// Each constant covers one setting at the position where GetBytes writes it, shifted so the
    /// high byte is data byte 0. For example, CheckTamperDetection 0x0010 is byte 1 bit 0x10, and
    /// CheckTOUBucketManagement 0x0400 is byte 0 bit 0x04.
    /// </summary>
    public static readonly int CheckNetworkConfiguration = 0x3000;
    public static readonly int CheckBubbleUpManagement = 0x0800;
    public static readonly int CheckTOUBucketManagement = 0x0400;
    public static readonly int CheckExtremeLeakDetection = 0x0040;
    public static readonly int CheckResidualLeakDetection = 0x0020;
    public static readonly int CheckTamperDetection = 0x0010;
    public static readonly int CheckDatalogging = 0x000C;
    public static readonly int CheckPortManagement = 0x0003;

    #region Configuration values

    /// <summary>
    /// For pulse, all four values of the two-bit field at bits 0-1 of data byte 1 are named. The
    /// encoder accepts only two of them.
    /// </summary>
    public enum ePortManagement
    {
      OnePort = 0x00,
      TwoPorts = 0x01,
      ThreePorts = 0x02,
      FourPorts = 0x03
    }

    /// <summary>
    /// Tamper detection starts activated, unlike the shared features in OperatingMode, which start
    /// deactivated.
    /// </summary>
    private eActivate _TamperLeakDetection = eActivate.Activated;
    private ePortManagement _PortManagement = ePortManagement.OnePort;
    #endregion

    /// <summary>
    /// Builds an object that mainly carries a write mask. Every setting keeps its field default
    /// until a setter changes it.
    /// </summary>
    public OperatingModePulse(int mask)
    {
      m_mask = mask;
      m_ID = OperatingMode.parameterID;
    }

    /// <summary>
    /// Decodes index 1 first, then index 0. The array needs at least two elements or the indexing
    /// throws IndexOutOfRangeException; later elements are ignored. Example: {0x18, 0x1D} gives
    /// TwoPorts, OnceAMonth, tamper on, residual and extreme off, TOU off, bubble up on,
    /// DriveByOrWalkBy.
    /// </summary>
    public OperatingModePulse(byte[] data)
    {
      Int32 decode;
      int start;

      #region Port Management

      start = 1;

      // Low two bits select the port count; 0x1D & 0x03 = 1 gives TwoPorts.
      decode = data[start] & 0x03;

      switch (decode) {
        case 0x00: {
            PortManagement = ePortManagement.OnePort;
            break;
          }

        case 0x01: {
            PortManagement = ePortManagement.TwoPorts;
            break;
          }

        case 0x02: {
            PortManagement = ePortManagement.ThreePorts;
            break;
          }

        case 0x03: {
            PortManagement = ePortManagement.FourPorts;
            break;
          }
        default:
          throw new Exception("invalid port count");
      }

      #endregion

      #region Datalogging mode

      // Masks bits 2-3 and shifts them down: 0x1D & 0x0C = 0x0C, shifted to 3, gives OnceAMonth.
      decode = (data[start] & 0x0C) >> 2;

      switch (decode) {
        case 0x00: {
            Datalogging = OperatingMode.eDataloging.Deactivated;
            break;
          }
        case 0x01: {
            Datalogging = OperatingMode.eDataloging.TimeSteps;
            break;
          }

        case 0x02: {
            Datalogging = OperatingMode.eDataloging.OnceAweek;
            break;
          }

        case 0x03: {
            Datalogging = OperatingMode.eDataloging.OnceAMonth;
            break;
          }
        default:
          throw new Exception("invalid datalogging mode");
      }

      #endregion

      #region Tamper detection

      // For pulse, bit 0x10 is tamper detection. The encoder decoder reads the same bit as
      // communication fault detection.
      if ((data[start] & 0x10) != 0) {
        TamperLeakDetection = eActivate.Activated;
      }
      else {
        TamperLeakDetection = eActivate.Deactivated;
      }

      #endregion

      #region Residual leak detection

      if ((data[start] & 0x20) != 0) {
        ResidualLeakDetection = eActivate.Activated;
      }
      else {
        ResidualLeakDetection = eActivate.Deactivated;
      }

      #endregion

      #region Extreme leak detection

      if ((data[start] & 0x40) != 0) {
        ExtremeLeakDetection = eActivate.Activated;
      }
      else {
        ExtremeLeakDetection = eActivate.Deactivated;
      }

      #endregion

      // Switches to byte 0 for TOU buckets, bubble up and network configuration. Its bits 0x01,
      // 0x02, 0x40 and 0x80 are not read for pulse.
      start = 0;

      #region Time of use buckets

      // Bits 0x04 and 0x08 of byte 0 match the high-byte mask constants 0x0400 and 0x0800.
      if ((data[start] & 0x04) != 0) {
        TOUBucketManagement = eActivate.Activated;
      }
      else {
        TOUBucketManagement = eActivate.Deactivated;
      }

      #endregion

      #region Bubble Up management

      if ((data[start] & 0x08) != 0) {
        BubbleUpManagement = eActivate.Activated;
      }
      else {
        BubbleUpManagement = eActivate.Deactivated;
      }

      #endregion

      #region Network configuration

      // For example, byte 0x20 & 0x30 = 0x20, shifted right by 4, gives 2, which is DriveByOnly.
      decode = (data[start] & 0x30) >> 4;

      switch (decode) {
        case 0x00: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.FixedNetwork;
            break;
          }
        case 0x01: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.DriveByOrWalkBy;
            break;
          }

        case 0x02: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.DriveByOnly;
            break;
          }

        case 0x03: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.WalkByOnly;
            break;
          }
        default:
          throw new Exception("invalid network configuration parameter");
      }

      #endregion
    }


    #region IOperatingModePulse Membres

    [Category("Pulse"),
    Description("Activation of the tamper leak detection")]
    public eActivate TamperLeakDetection {
      get { return _TamperLeakDetection; }
      set { _TamperLeakDetection = value; }
    }

    [Description("Selection of the port management"),
    Category("Pulse")]
    public ePortManagement PortManagement {
      get { return _PortManagement; }
      set { _PortManagement = value; }
    }

    #endregion

    /// <summary>
    /// The reverse of the byte[] constructor, as the writing frame sends it: byte 0 holds the
    /// network configuration (bits 4-5), bubble up (0x08) and TOU buckets (0x04); byte 1 extreme
    /// (0x40), residual (0x20), tamper (0x10), datalogging (bits 2-3) and port management (bits 0-1).
    /// </summary>
    public override byte[] GetBytes()
    {
      byte[] result = new byte[2];
      // Each two-bit enum fits its slot: WalkByOnly (3) << 4 = 0x30, and OnceAweek (2) << 2 =
      // 0x08. The eActivate terms are each shifted onto one bit, so the constructor's single-bit
      // tests read them back when those values are 0 or 1.
      result[0] = (byte)(((int)NetworkConfiguration << 4) | ((int)BubbleUpManagement << 3) | ((int)TOUBucketManagement << 2));
      result[1] = (byte)(((int)ExtremeLeakDetection << 6) | ((int)ResidualLeakDetection << 5) | ((int)TamperLeakDetection << 4)
        | ((int)Datalogging << 2) | (int)PortManagement);
      return result;
    }
  }

  #endregion

  #region OperatingModeEncoder

  /// <summary>
  /// OperatingModeEncoder
  /// </summary>
  [Guid("FDCFB1D3-E045-482d-BEFA-9EFC88A52D17")]
  public class OperatingModeEncoder : OperatingMode, IOperatingModeEncoder
  {
    /// <summary>
    /// Same mask layout as pulse. 0x0100 and 0x0200 select byte 0 bits 0x01 and 0x02, and 0x0080
    /// selects byte 1 bit 0x80, which pulse does not use.
    /// </summary>
    public static readonly int CheckBackflowDetection = 0x0100;
    public static readonly int CheckFilteringAlgorithm = 0x0200;
    public static readonly int CheckTOUBucketManagement = 0x0400;
    public static readonly int CheckBubleUpManagement = 0x0800;
    public static readonly int CheckNetworkConfiguration = 0x3000;
    public static readonly int CheckPortManagement = 0x0003;
    public static readonly int CheckDatalogging = 0x000C;
    public static readonly int CheckFaultDetection = 0x0010;
    public static readonly int CheckResidualLeakDetection = 0x0020;
    public static readonly int CheckExtremeLeakDetection = 0x0040;
    public static readonly int CheckMisreadDetection = 0x0080;

    #region Configuration values

    /// <summary>
    /// Only one or two ports. A port field value of 2 or 3 in data byte 1 makes the byte-array
    /// constructor throw "invalid port count" before byte 0 is read.
    /// </summary>
    public enum ePortManagement
    {
      OnePort = 0x00,
      TwoPorts = 0x01
    }

    /// <summary>
    /// Every encoder-only feature starts activated.
    /// </summary>
    private eActivate _FilteringAlgorithm = eActivate.Activated;
    private eActivate _BackflowDetection = eActivate.Activated;
    private eActivate _MisreadDetection = eActivate.Activated;
    private eActivate _CommunicationFaultDetection = eActivate.Activated;
    private ePortManagement _PortManagement = ePortManagement.OnePort;
    #endregion

    /// <summary>
    /// Mask-only construction, as for pulse. The settings keep their field defaults.
    /// </summary>
    public OperatingModeEncoder(int mask)
    {
      m_mask = mask;
      m_ID = OperatingMode.parameterID;
    }

    /// <summary>
    /// Same two-byte layout as pulse, but all eight bits of byte 1 are read, and byte 0 adds
    /// backflow (0x01) and filtering (0x02). Example: {0x33, 0x91} gives TwoPorts, no datalogging,
    /// fault and misread on, residual and extreme off, backflow and filtering on, TOU and bubble up
    /// off, WalkByOnly.
    /// </summary>
    public OperatingModeEncoder(byte[] data)
    {
      Int32 decode;
      int start;

      #region byte 1

      start = 1;

      #region Port Management

      decode = data[start] & 0x03;

      switch (decode) {
        case 0x00: {
            PortManagement = ePortManagement.OnePort;
            break;
          }

        case 0x01: {
            PortManagement = ePortManagement.TwoPorts;
            break;
          }
        default:
          // Reached for port field values 2 and 3, for example data[1] = 0x02.
          throw new Exception("invalid port count");
      }

      #endregion

      #region Datalogging mode

      decode = (data[start] & 0x0C) >> 2;

      switch (decode) {
        case 0x00: {
            Datalogging = OperatingMode.eDataloging.Deactivated;
            break;
          }
        case 0x01: {
            Datalogging = OperatingMode.eDataloging.TimeSteps;
            break;
          }

        case 0x02: {
            Datalogging = OperatingMode.eDataloging.OnceAweek;
            break;
          }

        case 0x03: {
            Datalogging = OperatingMode.eDataloging.OnceAMonth;
            break;
          }
        default:
          throw new Exception("invalid datalogging mode");
      }

      #endregion

      #region Communication failure detection

      // This is the same bit that the pulse decoder reads as tamper detection.
      if ((data[start] & 0x10) != 0) {
        CommunicationFaultDetection = eActivate.Activated;
      }
      else {
        CommunicationFaultDetection = eActivate.Deactivated;
      }

      #endregion

      #region Residual leak detection

      if ((data[start] & 0x20) != 0) {
        ResidualLeakDetection = eActivate.Activated;
      }
      else {
        ResidualLeakDetection = eActivate.Deactivated;
      }

      #endregion

      #region Extreme leak detection

      if ((data[start] & 0x40) != 0) {
        ExtremeLeakDetection = eActivate.Activated;
      }
      else {
        ExtremeLeakDetection = eActivate.Deactivated;
      }

      #endregion

      #region Misread detection

      if ((data[start] & 0x80) != 0) {
        MisreadDetection = eActivate.Activated;
      }
      else {
        MisreadDetection = eActivate.Deactivated;
      }

      #endregion

      #endregion

      #region byte 2

      // Index 0 holds the bits that GetBytes writes into result[0].
      start = 0;

      #region Backflow detection
      if ((data[start] & 0x01) != 0) {
        BackflowDetection = eActivate.Activated;
      }
      else {
        BackflowDetection = eActivate.Deactivated;
      }

      #endregion

      #region Filtering algorithm

      if ((data[start] & 0x02) != 0) {
        FilteringAlgorithm = eActivate.Activated;
      }
      else {
        FilteringAlgorithm = eActivate.Deactivated;
      }

      #endregion

      #region Time of use buckets

      if ((data[start] & 0x04) != 0) {
        TOUBucketManagement = eActivate.Activated;
      }
      else {
        TOUBucketManagement = eActivate.Deactivated;
      }

      #endregion

      #region Bubble Up management

      if ((data[start] & 0x08) != 0) {
        BubbleUpManagement = eActivate.Activated;
      }
      else {
        BubbleUpManagement = eActivate.Deactivated;
      }

      #endregion

      #region Network configuration

      decode = (data[start] & 0x30) >> 4;

      switch (decode) {
        case 0x00: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.FixedNetwork;
            break;
          }
        case 0x01: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.DriveByOrWalkBy;
            break;
          }

        case 0x02: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.DriveByOnly;
            break;
          }

        case 0x03: {
            NetworkConfiguration = OperatingMode.eNetworkConfiguration.WalkByOnly;
            break;
          }
        default:
          throw new Exception("invalid network configuration parameter");
      }

      #endregion

      #endregion
    }

    #region IOperatingModeEncoder Membres

    [Category("Encoder"),
    Description("Activation of the encoder filtering algorithm ")]
    public eActivate FilteringAlgorithm {
      get { return _FilteringAlgorithm; }
      set { _FilteringAlgorithm = value; }
    }

    [Category("Encoder"),
     Description("Activation of the encoder backflow detection")]
    public eActivate BackflowDetection {
      get { return _BackflowDetection; }
      set { _BackflowDetection = value; }
    }

    [Category("Encoder"),
     Description("Activation of the encoder missing reading detection ")]
    public eActivate MisreadDetection {
      get { return _MisreadDetection; }
      set { _MisreadDetection = value; }
    }

    [Description("Activation of the encoder communication fault detection"),
    Category("Encoder")]
    public eActivate CommunicationFaultDetection {
      get { return _CommunicationFaultDetection; }
      set { _CommunicationFaultDetection = value; }
    }

    [Description("Selection of the encoder port management"),
    Category("Encoder")]
    public ePortManagement PortManagement {
      get { return _PortManagement; }
      set { _PortManagement = value; }
    }

    #endregion

    /// <summary>
    /// The reverse of the byte[] constructor: byte 0 as for pulse plus filtering (0x02) and
    /// backflow (0x01); byte 1 misread (0x80), extreme, residual, communication fault (0x10),
    /// datalogging and port management.
    /// </summary>
    public override byte[] GetBytes()
    {
      byte[] result = new byte[2];
      // Network configuration (3 at most) << 4 fills bits 4-5. The four eActivate terms occupy
      // bits 3, 2, 1 and 0 in that order.
      result[0] = (byte)(((int)NetworkConfiguration << 4) | ((int)BubbleUpManagement << 3) | ((int)TOUBucketManagement << 2)
        | ((int)FilteringAlgorithm << 1) | (int)BackflowDetection);
      // A named port member is 0 or 1, so only bit 0x01 of the two-bit port slot is used.
      result[1] = (byte)(((int)MisreadDetection << 7) | ((int)ExtremeLeakDetection << 6) | ((int)ResidualLeakDetection << 5)
        | ((int)CommunicationFaultDetection << 4) | ((int)Datalogging << 2) | (int)PortManagement);
      return result;
    }
  }

  #endregion

  #region AlarmConfiguration

  /// <summary>
  /// AlarmConfiguration
  /// </summary>
  [Guid("DB04E21B-C886-4431-819B-0C2AED100A1B")]
  public class AlarmConfiguration  : ControlByte, IAlarmConfiguration
  {
    /// <summary>
    /// This identifier is expected as the first byte of both frame constructors and is copied into
    /// m_ID.
    /// </summary>
    [Browsable(false)]
    public static readonly Byte parameterID = 0x58;

    #region Configuration values

    private Boolean _HighThreshold = false;
    private Boolean _LowThreshold = false;
    private Boolean _LowBatteryWarning = false;
    #endregion
    /// <summary>
    /// protected internal lets subclasses and code in the same assembly create the base. The base's
    /// GetBytes returns null.
    /// </summary>
    protected internal AlarmConfiguration()
    {
      m_ID = parameterID;
    }

    #region IAlarmConfiguration Membres

    /// <summary>
    /// High threshold (Extreme Leak) 
    /// </summary>
    [Category("Alarm Configuration"),
    Description("High Threshold (Extreme Leak)")]
    public bool HighThreshold {
      get { return _HighThreshold; }
      set { _HighThreshold = value; }
    }

    /// <summary>
    /// Low threshold (Residual Leak)
    /// </summary>
    [Description("Low Threshold (Residual Leak)"),
    Category("Alarm Configuration")]
    public bool LowThreshold {
      get { return _LowThreshold; }
      set { _LowThreshold = value; }
    }

    /// <summary>
    /// Low battery warning
    /// </summary>
    [Category("Alarm Configuration"),
    Description("Low battery Warning")]
    public bool LowBatteryWarning {
      get { return _LowBatteryWarning; }
      set { _LowBatteryWarning = value; }
    }

    #endregion

    /// <summary>
    /// The base has no encoding of its own. The pulse and encoder subclasses return a single flag
    /// byte instead.
    /// </summary>
    public override byte[] GetBytes()
    {
      return null;
    }
  }

  #endregion

  #region AlarmConfigurationPulse

  /// <summary>
  /// AlarmConfigurationPulse
  /// </summary>
  [Guid("3EFB5B1E-7A81-4d85-BAC6-8A42914F7B0F")]
  public class AlarmConfigurationPulse : AlarmConfiguration, IAlarmConfigurationPulse
  {
    #region Configuration values

    private Boolean _CutCable = false;
    #endregion

    /// <summary>
    /// All flags start false.
    /// </summary>
    public AlarmConfigurationPulse()
    {
    }

    internal AlarmConfigurationPulse(byte[] frame)
    {
      // frame is a three-byte record: 0x58, then 0x01, then the flag byte. An array shorter than
      // three bytes throws IndexOutOfRangeException, and a mismatch in either leading byte throws
      // "Invalid Frame".
      if (frame[0] != AlarmConfiguration.parameterID) {
        throw new Exception("Invalid Frame");
      }

      if (frame[1] != 0x01) {
        throw new Exception("Invalid Frame");
      }

      // 0x01 cut cable, 0x02 low battery, 0x04 low threshold, 0x08 high threshold; the upper four
      // bits are ignored. For example, 0x0A sets LowBatteryWarning and HighThreshold.
      CutCable = (0 != (frame[2] & (byte)1));
      LowBatteryWarning = (0 != (frame[2] & (byte)2));
      LowThreshold = (0 != (frame[2] & (byte)4));
      HighThreshold = (0 != (frame[2] & (byte)8));
    }

    /// <summary>
    /// Takes the flag byte alone, without the header check, and uses the same bit layout as
    /// frame[2].
    /// </summary>
    internal AlarmConfigurationPulse(byte frame)
    {
      CutCable = (0 != (frame & (byte)1));
      LowBatteryWarning = (0 != (frame & (byte)2));
      LowThreshold = (0 != (frame & (byte)4));
      HighThreshold = (0 != (frame & (byte)8));
    }

    #region IAlarmConfigurationPulse Membres

    [Category("Pulse"),
    Description("Cable cut detection")]
    public bool CutCable {
      get { return _CutCable; }
      set { _CutCable = value; }
    }

    /// <summary>
    /// Starts from 0 and ORs one bit per true flag, so CutCable and LowThreshold give 0x05. The
    /// result has no 0x58 or 0x01 prefix, so it matches the single-byte constructor, not the array
    /// one.
    /// </summary>
    public override byte[] GetBytes()
    {
      byte[] result = new byte[1];

      if (CutCable) {
        result[0] |= (byte)(1);
      }

      if (LowBatteryWarning) {
        result[0] |= (byte)(2);
      }

      if (LowThreshold) {
        result[0] |= (byte)(4);
      }

      if (HighThreshold) {
        result[0] |= (byte)(8);
      }

      return result;
    }

    #endregion
  }

  #endregion

  #region AlarmConfigurationEncoder

  /// <summary>
  /// AlarmConfigurationEncoder
  /// </summary>
  [Guid("FC5782C4-69CC-4744-990C-55D7F98F02F9")]
  public class AlarmConfigurationEncoder : AlarmConfiguration, IAlarmConfigurationEncoder
  {
    #region Configuration values

    private Boolean _Backflow = false;
    private Boolean _Misread = false;
    private Boolean _CommunicationFailure = false;
    #endregion

    public AlarmConfigurationEncoder()
    {
    }

    /// <summary>
    /// Same header rules as the pulse variant. Here bit 0x01 means communication failure, and bits
    /// 0x10 and 0x20 add misread and backflow.
    /// </summary>
    internal AlarmConfigurationEncoder(byte[] frame)
    {
      if (frame[0] != AlarmConfiguration.parameterID) {
        throw new Exception("Invalid Frame");
      }

      if (frame[1] != 0x01) {
        throw new Exception("Invalid Frame");
      }

      CommunicationFailure = (0 != (frame[2] & (byte)1));
      LowBatteryWarning = (0 != (frame[2] & (byte)2));
      LowThreshold = (0 != (frame[2] & (byte)4));
      HighThreshold = (0 != (frame[2] & (byte)8));
      Misread = (0 != (frame[2] & (byte)0x10));
      Backflow = (0 != (frame[2] & (byte)0x20));
    }

    /// <summary>
    /// Single flag byte with no header, in the same layout as frame[2].
    /// </summary>
    internal AlarmConfigurationEncoder(byte frame)
    {
      CommunicationFailure = (0 != (frame & (byte)1));
      LowBatteryWarning = (0 != (frame & (byte)2));
      LowThreshold = (0 != (frame & (byte)4));
      HighThreshold = (0 != (frame & (byte)8));
      Misread = (0 != (frame & (byte)0x10));
      Backflow = (0 != (frame & (byte)0x20));
    }

    #region IAlarmConfigurationEncoder Membres
    /// <summary>
    /// Backflow detection
    /// </summary>
    [Category("Encoder"),
    Description("Backflow detection")]
    public bool Backflow {
      get { return _Backflow; }
      set { _Backflow = value; }
    }

    /// <summary>
    /// Misreading detection
    /// </summary>
    [Description("Misreading detection"),
    Category("Encoder")]
    public bool Misread {
      get { return _Misread; }
      set { _Misread = value; }
    }

    /// <summary>
    /// Communication failure detection
    /// </summary>
    [Category("Encoder"),
    Description("Communication failure detection")]
    public bool CommunicationFailure {
      get { return _CommunicationFailure; }
      set { _CommunicationFailure = value; }
    }

    /// <summary>
    /// Mirrors the byte constructor bit for bit, and bits 0x40 and 0x80 always stay 0. For example,
    /// Misread and Backflow alone give 0x30.
    /// </summary>
    public override byte[] GetBytes()
    {
      byte[] result = new byte[1];

      if (CommunicationFailure) {
        result[0] |= (byte)(1);
      }

      if (LowBatteryWarning) {
        result[0] |= (byte)(2);
      }

      if (LowThreshold) {
        result[0] |= (byte)(4);
      }

      if (HighThreshold) {
        result[0] |= (byte)(8);
      }

      if (Misread) {
        result[0] |= (byte)(0x10);
      }

      if (Backflow) {
        result[0] |= (byte)(0x20);
      }

      return result;
    }

    #endregion
  }

  #endregion

  #region ApplicationStatus

  /// <summary>
  /// ApplicationStatus
  /// </summary>
  [Guid("3FB63C37-94B9-4566-B4FB-FA7F0055EDF3")]
  public class ApplicationStatus : ControlByte, IApplicationStatus
  {
    /// <summary>
    /// Copied into m_ID by the protected constructor that both status subclasses run.
    /// </summary>
    [Browsable(false)]
    public static readonly Byte parameterID = 0x01;

    #region Configuration values

    private Boolean _LeakDetection = false;
    private Boolean _LowBatteryWarning = false;
    #endregion

    /// <summary>
    /// Protected, so status objects come only from subclasses. This base does not override GetBytes
    /// and so inherits ControlByte's null.
    /// </summary>
    protected ApplicationStatus()
    {
      m_ID = parameterID;
    }

    #region IApplicationStatus Membres

    /// <summary>
    /// Leakage detection
    /// </summary>
    [Category("Application Status"),
    Description("Leakage detection")]
    public bool LeakDetection {
      get { return _LeakDetection; }
      set { _LeakDetection = value; }
    }

    /// <summary>
    /// Low battery warning
    /// </summary>
    [Category("Application Status"),
    Description("Low battery warning")]
    public bool LowBatteryWarning {
      get { return _LowBatteryWarning; }
      set { _LowBatteryWarning = value; }
    }

    #endregion
  }

  #endregion

  #region ApplicationStatusPulse

  /// <summary>
  /// ApplicationStatusPulse
  /// </summary>
  [Guid("CBA7912A-A960-4460-991A-F1E295BC94E1")]
  public class ApplicationStatusPulse : ApplicationStatus, IApplicationStatusPulse
  {
    #region Configuration values

    /// <summary>
    /// All tamper flags start false. Each port's flag has its own bit in the status byte.
    /// </summary>
    private Boolean _TamperDetectionOnPortA = false;
    private Boolean _TamperDetectionOnPortB = false;
    private Boolean _TamperDetectionOnPortC = false;

    [Description("Tamper detection on port D"),
    Category("Pulse")]
    private Boolean _TamperDetectionOnPortD = false;
    #endregion

    public ApplicationStatusPulse()
    {
    }

    /// <summary>
    /// 0x01 low battery, 0x02 to 0x10 tamper on ports A to D, 0x80 leak; bits 0x20 and 0x40 are not
    /// read. For example, 0x83 gives leak, low battery and tamper on port A.
    /// </summary>
    internal ApplicationStatusPulse(byte data)
    {
      LowBatteryWarning = (0 != (data & (byte)0x01));
      TamperDetectionOnPortA = (0 != (data & (byte)0x02));
      TamperDetectionOnPortB = (0 != (data & (byte)0x04));
      TamperDetectionOnPortC = (0 != (data & (byte)0x08));
      TamperDetectionOnPortD = (0 != (data & (byte)0x10));
      LeakDetection = (0 != (data & (byte)0x80));
    }

    #region IApplicationStatusPulse Membres

    [Category("Pulse"),
    Description("Tamper detection on port A")]
    public bool TamperDetectionOnPortA {
      get { return _TamperDetectionOnPortA; }
      set { _TamperDetectionOnPortA = value; }
    }

    [Description("Tamper detection on port B"),
    Category("Pulse")]
    public bool TamperDetectionOnPortB {
      get { return _TamperDetectionOnPortB; }
      set { _TamperDetectionOnPortB = value; }
    }

    [Description("Tamper detection on port C"),
    Category("Pulse")]
    public bool TamperDetectionOnPortC {
      get { return _TamperDetectionOnPortC; }
      set { _TamperDetectionOnPortC = value; }
    }

    public bool TamperDetectionOnPortD {
      get { return _TamperDetectionOnPortD; }
      set { _TamperDetectionOnPortD = value; }
    }

    #endregion

    /// <summary>
    /// Writes the layout the byte constructor reads, so decoding the result restores the same
    /// flags. Bits 0x20 and 0x40 always stay 0.
    /// </summary>
    public override byte[] GetBytes()
    {
      byte[] result = new byte[1];
      result[0] = 0x00;

      if (LowBatteryWarning) {
        result[0] |= (byte)(0x01);
      }

      if (TamperDetectionOnPortA) {
        result[0] |= (byte)(0x02);
      }

      if (TamperDetectionOnPortB) {
        result[0] |= (byte)(0x04);
      }

      if (TamperDetectionOnPortC) {
        result[0] |= (byte)(0x08);
      }

      if (TamperDetectionOnPortD) {
        result[0] |= (byte)(0x10);
      }

      if (LeakDetection) {
        result[0] |= (byte)(0x80);
      }

      return result;
    }
  }

  #endregion

  #region ApplicationStatusEncoder

  /// <summary>
  /// ApplicationStatusEncoder
  /// </summary>
  [Guid("67BA627A-7483-4b3e-B13A-FFDCDA4E2FA8")]
  public class ApplicationStatusEncoder : ApplicationStatus, IApplicationStatusEncoder
  {
    #region Configuration values

    /// <summary>
    /// Three flags each for ports A and B, all starting false.
    /// </summary>
    private Boolean _BackFlowOnPortA = false;
    private Boolean _MisreadOnPortA = false;
    private Boolean _FaultOnPortA = false;
    private Boolean _BackFlowOnPortB = false;
    private Boolean _MisreadOnPortB = false;
    private Boolean _FaultOnPortB = false;
    #endregion

    public ApplicationStatusEncoder()
    {
    }

    /// <summary>
    /// Uses all eight bits: 0x01 battery, 0x02/0x04 fault A/B, 0x08/0x10 misread A/B, 0x20/0x40
    /// backflow A/B, 0x80 leak. For example, 0x25 gives low battery, fault on B and backflow on A.
    /// </summary>
    internal ApplicationStatusEncoder(byte data)
    {
      LowBatteryWarning = (0 != (data & (byte)0x01));
      FaultOnPortA = (0 != (data & (byte)0x02));
      FaultOnPortB = (0 != (data & (byte)0x04));
      MisreadOnPortA = (0 != (data & (byte)0x08));
      MisreadOnPortB = (0 != (data & (byte)0x10));
      BackFlowOnPortA = (0 != (data & (byte)0x20));
      BackFlowOnPortB = (0 != (data & (byte)0x40));
      LeakDetection = (0 != (data & (byte)0x80));
    }

    #region IApplicationStatusEncoder Membres

    [Category("Encoder port A"),
    Description("Backflow detection")]
    public bool BackFlowOnPortA {
      get { return _BackFlowOnPortA; }
      set { _BackFlowOnPortA = value; }
    }

    [Description("Misreading detection"),
    Category("Encoder port A")]
    public bool MisreadOnPortA {
      get { return _MisreadOnPortA; }
      set { _MisreadOnPortA = value; }
    }

    [Category("Encoder port A"),
    Description("Fault detection")]
    public bool FaultOnPortA {
      get { return _FaultOnPortA; }
      set { _FaultOnPortA = value; }
    }

    [Description("Backflow detection"),
    Category("Encoder port B")]
    public bool BackFlowOnPortB {
      get { return _BackFlowOnPortB; }
      set { _BackFlowOnPortB = value; }
    }

    [Description("Misreading detection"),
    Category("Encoder port B")]
    public bool MisreadOnPortB {
      get { return _MisreadOnPortB; }
      set { _MisreadOnPortB = value; }
    }

    [Category("Encoder port B"),
    Description("Fault detection")]
    public bool FaultOnPortB {
      get { return _FaultOnPortB; }
      set { _FaultOnPortB = value; }
    }

    #endregion

    /// <summary>
    /// Inverse of the byte constructor over all eight bits, so any status byte decodes and
    /// re-encodes to the same value.
    /// </summary>
    public override byte[] GetBytes()
    {
      byte[] result = new byte[1];
      result[0] = 0x00;

      if (LowBatteryWarning) {
        result[0] |= (byte)(0x01);
      }

      if (FaultOnPortA) {
        result[0] |= (byte)(0x02);
      }

      if (FaultOnPortB) {
        result[0] |= (byte)(0x04);
      }

      if (MisreadOnPortA) {
        result[0] |= (byte)(0x08);
      }

      if (MisreadOnPortB) {
        result[0] |= (byte)(0x10);
      }

      if (BackFlowOnPortA) {
        result[0] |= (byte)(0x20);
      }

      if (BackFlowOnPortB) {
        result[0] |= (byte)(0x40);
      }

      if (LeakDetection) {
        result[0] |= (byte)(0x80);
      }

      return result;
    }
  }

  #endregion
}
