using System;


using System.Collections;

using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// Provide access to Water Flow Meter parameters.
    /// </summary>
    [GuidAttribute("3ECB4D57-7A4D-40eb-91BF-34FAE16E3DC3")]
	public class Parameters: IParameters
    {
        #region private properties

        // Hash table pointer
        private System.Collections.Hashtable _hash = null;

        // limit the number of parameters
        private readonly int maxCount = 10;

        // reading frame
        private byte[] m_readingFrame = null;

        // write result frame
        private byte[] m_writingFrame = null;

        #endregion // private properties

        /// <summary>
        /// Used to declare the data received from a "Read" command.
        /// </summary>
        internal byte[] ReadingResponse { set { m_readingFrame = value; } }

        /// <summary>
        /// Used to declare the data received from a "Write" command.
        /// </summary>
        internal byte[] WritingResponse { set { m_writingFrame = value; } }

        /// <summary>
        /// Get the values of the last read frame
        /// </summary>
        public string ReadingValues 
        {
            get
            {
                if (m_readingFrame != null)
                {
                    return ConvertByteArrayToHexaString(m_readingFrame);
                }
                else return "";
            } 
        }

        /// <summary>
        /// Get the result of the writing operation made during the last write command
        /// </summary>
        public string WritingValues
        {
            get
            {
                if (m_writingFrame != null)
                {
                    return ConvertByteArrayToHexaString(m_writingFrame);
                }
                else return "";
            }
        }

        #region private functions

        // add entry in the hash table
        private bool AddParam(object key, object value, out string error)
        {
            // Queue of parameters shared by the reading and the writing frame. The key is the
            // parameter ID and the value's type decides the length sent.
            error = null;

            if(_hash==null)
            {
                // initialize hash table
                _hash = new System.Collections.Hashtable(maxCount);
            }

            // Checked before the add, so a replacement of an existing key is refused in the same
            // way as a new key once the count is over maxCount.
            if(_hash.Count>maxCount)
            {
                error = "Maximum number of parameters reached";
                return false;
            }

            // check if parameter already exist
            if(_hash.ContainsKey(key))
            {
                // delete previous entry of 'parameter iD'
                _hash.Remove(key);
            }
            // add entry
            _hash.Add(key, value);
            return true;
        }

        // search ID in the data received
        internal byte FindID(byte id)
        {
            if (m_readingFrame == null) throw new Exception("Proceed to reading command first");
            // Reply layout read here: byte 0 is the reply code 0x98, bytes 1-2 hold the
            // operating-mode control bytes, byte 3 the parameter count, and from byte 4 on each
            // parameter is an ID byte, a length byte and that many value bytes.
            if (m_readingFrame[0] != 0x98 || m_readingFrame.Length < 3) throw new Exception("Invalid reading frame");

            // check number of parameters
            int nbParam = m_readingFrame[3];

            // Start from frame 4
            int index = 4;

            // Special case: if there are no 00-01 parameters the end of the buffer
            // can be found by checking its length
            if (m_readingFrame.Length - 4 == nbParam * 2)
            {
                // Fixed stride of 2, since no entry carries value bytes in this layout.
                for (byte count = 0; count < nbParam; count++)
                {
                    // Returns the offset of the ID byte; callers read the length at offset + 1 and
                    // the value from offset + 2.
                    if (m_readingFrame[index].Equals(id)) return (byte)index;

                    index += 2;
                }
            }
            else // normal way of finding all parameters
            {
                for (byte count = 0; count < nbParam; count++)
                {
                    if (m_readingFrame[index].Equals(id)) return (byte)index;

                    // Skips the ID byte, the length byte and the value bytes. For example, an
                    // entry with length 7 moves the index forward by 9.
                    index += 2 + m_readingFrame[index + 1];
                }
            }

            // Reached when the ID was not requested in the last read or the module left it out;
            // every getter turns this into its error string.
            throw new Exception("Parameter not defined in the reading command");
        }

        // get one Byte from the frame received
        private byte GetByte(int offset)
        {
            // The length byte at offset + 1 must be inside the frame before it is checked.
            if (m_readingFrame == null || m_readingFrame.Length < offset + 2) throw new Exception("Invalid reading frame");
            // check length
            if (m_readingFrame[offset + 1] == 0) return 0; // frame shortening
            // Any length other than 0 or 1 is rejected, so a 2-byte value is never read as its
            // first byte only.
            if (m_readingFrame[offset + 1] != 1) throw new Exception("Unexpected parameter length");

            return m_readingFrame[offset + 2];
        }

        // get one UShort from the frame received
        private UInt16 GetUShort(int offset)
        {
            if (m_readingFrame == null || m_readingFrame.Length < offset + 3) throw new Exception("Invalid reading frame");

            // check length
            if (m_readingFrame[offset + 1] == 0) return 0; // frame shortening
            if (m_readingFrame[offset + 1] != 2) throw new Exception("Unexpected parameter length");

            // Big-endian 2-byte value. For example, 0x03 0xE8 reads as 3 × 256 + 232 = 1000.
            return Convert.ToUInt16(m_readingFrame[offset + 2] * 0x100 + m_readingFrame[offset + 3]);
        }

        // Get UInt32
        private UInt32 GetUInt(int offset)
        {
            if (m_readingFrame == null || m_readingFrame.Length < offset + 4) throw new Exception("Invalid reading frame");

            // check length
            if (m_readingFrame[offset + 1] == 0) return 0; // frame shortening
            if (m_readingFrame[offset + 1] != 3) throw new Exception("Unexpected parameter length");

            // Big-endian 3-byte value. For example, 0x01 0x00 0x02 reads as 65536 + 2 = 65538; the
            // top byte of the UInt32 is always zero.
            return Convert.ToUInt32(m_readingFrame[offset + 2] * 0x10000
                                    + m_readingFrame[offset + 3] * 0x100
                                    + m_readingFrame[offset + 4]);
        }

        #endregion // private functions

        #region Profile

        /// <summary>
        /// Add the profile element to the list of parameters to be read
        /// Profile is the first parameter in the reading operation.
        /// </summary>
        /// <param name="error"> error message</param>
        /// <returns>True if added corrctly</returns>
        public bool AddProfile(out string error)
        {
            error = null;
            return AddParam(Profile.parameterID, new Profile(), out error);
        }

        /// <summary>
        /// Add the profile element to the list of parameters to be written
        /// </summary>
        /// <param name="profile">profile value</param>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddProfile(IProfile profile, out string error)
        {
            error = null;
            return AddParam(Profile.parameterID, profile as Profile, out error);
        }

        /// <summary>
        /// Get the profile element of the last reading operation
        /// </summary>
        /// <param name="profile">IProfile object of the profile mode</param>
        /// <param name="error">error message</param>
        /// <returns>True if read correctly</returns>
        public bool Get(out IProfile profile, out string error)
        {
            error = null;
            profile = null;
            try
            {
                int offset = FindID(Profile.parameterID);
                // Reads the first value byte without checking the length byte.
                profile = new Profile(m_readingFrame[offset + 2]);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // profile

        #region Operating mode

        /// <summary>
        /// Get the value of operating mode after a reading operation.
        /// The operating mode depends on the Profile read before
        /// </summary>
        /// <param name="profile">profile argument of function Get(out profile...)</param>
        /// <param name="operatingMode">result as IOperatingMode</param>
        /// <param name="error">error message</param>
        /// <returns>True if read correctly</returns>
        public bool Get(IProfile profile, out IOperatingMode operatingMode, out string error)
        {
            error = null;
            operatingMode = null;
            if (profile == null)
            {
                error = "Profile must be defined.";
                return false;
            }
            try
            {
                // The operating mode is not a tagged parameter: it is taken from the fixed control
                // bytes 1-2 of the reply, so FindID is not used here.
                if (m_readingFrame == null)
                {
                    error = "Reading command not sent";
                    return false;
                }
                if (m_readingFrame[0] != 0x98)
                {
                    error = "Proceed to a reading command first";
                    return false;
                }

                // Get the ControlByte
                // ControlByte is right after parameter Profile
                byte[] oc;
                // Both profiles read the same two bytes; only the class that decodes them differs.
                if (profile.Value == eProfile.Encoder)
                {
                    oc = new byte[2];
                    oc[0] = m_readingFrame[1];
                    oc[1] = m_readingFrame[2];
                    // save as instance of OperatingModeEncoder
                    operatingMode = new OperatingModeEncoder(oc);
                }
                else // OperatingMode.Pulse)
                {
                    oc = new byte[2];
                    oc[0] = m_readingFrame[1];
                    oc[1] = m_readingFrame[2];
                    // save as instance of OperatingModePulse
                    operatingMode = new OperatingModePulse(oc);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }

            return true;
        }
        #endregion // operating mode

        #region Application status

        /// <summary>
        /// Add ApplicationStatus to be read or written the next communication
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddApplicationStatus(out string error)
        {
            error = null;
            // Use default constructor
            return AddParam(ApplicationStatus.parameterID, new ApplicationStatusPulse(), out error);
        }

        /// <summary>
        /// Add an application status value to be written or read 
        /// </summary>
        /// <param name="appStatus">application status value</param>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddApplicationStatus(IApplicationStatus appStatus, out string error)
        {
            error = null;
            return AddParam(ApplicationStatus.parameterID, appStatus as ApplicationStatus, out error);
        }

        /// <summary>
        /// Get the application status after a reading operation.
        /// The function Get(out profile) must be called before this function.
        /// </summary>
        /// <param name="profile">result of Get(out profile...)</param>
        /// <param name="appStatus">application status value</param>
        /// <param name="error">error message</param>
        /// <returns>True if read correctly</returns>
        public bool Get(IProfile profile, out IApplicationStatus appStatus, out string error)
        {
            error = null;
            appStatus = null;
            if (profile == null)
            {
                error = "Profile must be defined.";
                return false;
            }
            try
            {
                int offset = FindID(ApplicationStatus.parameterID);

                // The same raw byte is decoded by a pulse or an encoder class, so passing the
                // wrong profile gives a wrong decoding without an error.
                if (profile.Value == eProfile.Pulse)
                {
                    appStatus = new ApplicationStatusPulse(m_readingFrame[offset + 2]);
                }
                else
                {
                    appStatus = new ApplicationStatusEncoder(m_readingFrame[offset + 2]);
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // application status

        #region Leakage detection status

        /// <summary>
        /// Add LeakageDetectionStatus to be read or written the next communication
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddLeakageDetectionStatus(out string error)
        {
            error = null;
            return AddParam(LeakageDetectionStatus.parameterID, new LeakageDetectionStatusPulse(), out error);
        }

        /// <summary>
        /// Add a leakage status value to be written or read 
        /// </summary>
        /// <param name="leakStatus">leakage detection status value</param>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddLeakageDetectionStatus(ILeakageDetectionStatus leakStatus, out string error)
        {
            error = null;
            return AddParam(LeakageDetectionStatus.parameterID, leakStatus as LeakageDetectionStatus, out error);
        }

        /// <summary>
        /// Get the value of the leakage detection status after a reading operation.
        /// The function Get(out profile) must be called before this function.
        /// </summary>
        /// <param name="profile">result of Get(out profile...)</param>
        /// <param name="leakStatus">leakage detection status value</param>
        /// <param name="error">error message</param>
        /// <returns>True if read correctly</returns>
        public bool Get(IProfile profile, out ILeakageDetectionStatus leakStatus, out string error)
        {
            error = null;
            leakStatus = null;
            if (profile == null)
            {
                error = "Profile must be defined.";
                return false;
            }
            try
            {
                int offset = FindID(LeakageDetectionStatus.parameterID);

                if (profile.Value == eProfile.Pulse)
                {
                    leakStatus = new LeakageDetectionStatusPulse(m_readingFrame[offset + 2]);
                }
                else
                {
                    leakStatus = new LeakageDetectionStatusEncoder(m_readingFrame[offset + 2]);
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // leakage detection

        #region RTC
        /// <summary>
        /// Add RTC to be read or written
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddRTC(out string error)
        {
            error = null;
            return AddParam(RTC.parameterID, new RTC(), out error);
        }

        /// <summary>
        /// Add a value of RTC to be written
        /// </summary>
        /// <param name="rtc">value of type RTC</param>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddRTC(IRTC rtc, out string error)
        {
            error = null;
            return AddParam(RTC.parameterID, rtc as RTC, out error);
        }

        /// <summary>
        /// Get the value of RTC after a reading operation
        /// </summary>
        /// <param name="rtc">result of type IRTC</param>
        /// <param name="error">error message</param>
        /// <returns>True if readed correctly</returns>
        public bool Get(out IRTC rtc, out string error)
        {
            error = null;
            rtc = null;
            try
            {
                int index = FindID(RTC.parameterID);
                byte[] readings = new byte[7];
                // The clock value must be exactly 7 bytes; a zero-length (shortened) entry is
                // rejected here, unlike GetByte.
                if (m_readingFrame[index + 1] != 7) throw new Exception("Invalid Frame length");
                Array.Copy(m_readingFrame, index + 2, readings, 0, readings.Length);
                rtc = new RTC(readings);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // RTC

        #region Samplings and groups

        #region sampling reading period

        /// <summary>
        /// Add table element to be read or written.
        /// Read the sampling reading period (divide by 4 the value returned by function 'GetSamplingReadingPeriod' to have minutes)
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddSamplingReadingPeriod(out string error)
        {
            error = null;
            // For a read request only the type of the queued value matters: a byte makes the
            // request carry length 1, and the value itself is not sent.
            return AddParam(eParams.SamplingReadingPeriod, (byte)11, out error);
        }

        /// <summary>
        /// Add table element to be written
        /// </summary>
        /// <param name="period">period value from 1 to 63</param>
        /// <param name="unit">unit in minuts/hourss/days/weeks</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool AddSamplingReadingPeriod(byte period, eSamplingTimeUnit unit, out string error)
        {
            error = null;
            // Zero is refused; the period field has 6 bits, so only 1 to 63 survive the shift
            // intact.
            if (period == 0)
            {
                error = "Period cannot be set to zero!";
                return false;
            }

            // Tabl = Unit + Period *4 (shift left by 2 = multiply by 4)
            byte val = (byte)(period << 2);
            // save the unit
            val |= (byte)unit;

            return AddParam(eParams.SamplingReadingPeriod, val, out error);
        }


        /// <summary>
        /// Get value of sampling reading period after reading operation
        /// </summary>
        /// <param name="period">result value from 1 to 63</param>
        /// <param name="unit">result unit in minuts/hourss/days/weeks</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool GetSamplingReadingPeriod(out byte period, out eSamplingTimeUnit unit, out string error)
        {
            error = null;
            period = 0;
            error = null;
            unit = eSamplingTimeUnit.Minute1;
            try
            {
                int index = FindID((byte)eParams.SamplingReadingPeriod);
                // get value
                byte val = GetByte(index);

                // get dividor by 4
                // The value returned will be period * 4
                // to have real period you have to divide the returned value by 4
                period = (byte)(val >> 2);
                // get unit 2 less significant bits
                unit = (eSamplingTimeUnit)(val & 0x3);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // sampling reading period

        #region sampling activation type

        /// <summary>
        /// Add table element to be read or written.
        /// Read the sampling activation type.
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddSamplingActivationType(out string error)
        {
            error = null;
            return AddParam(eParams.SamplingActivationType, (byte)1, out error);
        }


        /// <summary>
        /// Add table element to be written.
        /// </summary>
        /// <param name="type">sampling activation type</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool AddSamplingActivationType(eSamplingActivation type, out string error)
        {
            error = null;
            byte val = (byte)type;
            return AddParam(eParams.SamplingActivationType, val, out error);
        }


        /// <summary>
        /// Get value of sampling activation type after reading operation
        /// </summary>
        /// <param name="type">sampling type</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool GetSamplingActivationType(out eSamplingActivation type, out string error)
        {
            error = null;
            type = eSamplingActivation.NotUsed;
            try
            {
                // 0x08 is the ID looked up for the sampling activation type.
                int index = FindID((byte)eParams.SamplingActivationType);

                // get value
                byte val = GetByte(index);
                // Only the two low bits are kept, so any higher bits in the reply are dropped.
                type = (eSamplingActivation)(val & 0x3);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // sampling activation type

        #region group polling mode

        /// <summary>
        /// Add table element to be read or written.
        /// Read the group polling mode.
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddGroupPollingMode(out string error)
        {
            error = null;
            return AddParam(eParams.GroupPollingMode, (byte)0, out error);
        }


        /// <summary>
        /// Add table element to be written.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool AddGroupPollingMode(byte value, out string error)
        {
            error = null;

            return AddParam(eParams.GroupPollingMode, value, out error);
        }


        /// <summary>
        /// Get value of polling mode after reading operation
        /// </summary>
        /// <param name="value">value to return</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool GetGroupPollingMode(out byte value, out string error)
        {
            error = null;
            value = 0;
            try
            {
                int index = FindID((byte)eParams.GroupPollingMode);

                value = GetByte(index);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        #endregion // group polling mode

        #region group multicast mode

        /// <summary>
        /// Add table element to be read or written.
        /// Read the group multicast mode.
        /// </summary>
        /// <param name="error">error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddGroupMulticastMode(out string error)
        {
            error = null;
            return AddParam(eParams.GroupMulticastMode, (byte)0, out error);
        }


        /// <summary>
        /// Add table element to be written.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool AddGroupMulticastMode(byte value, out string error)
        {
            error = null;

            return AddParam(eParams.GroupMulticastMode, value, out error);
        }


        /// <summary>
        /// Get value of multicast mode after reading operation
        /// </summary>
        /// <param name="value">value to return</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool GetGroupMulticastMode(out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int index = FindID((byte)eParams.GroupMulticastMode);

                value = GetByte(index);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        #endregion // group multicast mode

        #endregion // Samplings and groups

        #region Datalogging

        #region measurement period

        /// <summary>
        /// Request for the measurement period parameter with the function 'readwaterflow:ReadData'
        /// </summary>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingMeasurementPeriod(out string error)
        {
            error = null;
            return AddParam(eDatalogging.MeasurementPeriod, (byte)1, out error);
        }


        /// <summary>
        /// Use this function to write the Datalogging measurement period
        /// </summary>
        /// <param name="value">value from 1 to 255</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingMeasurementPeriod(byte value, out string error)
        {
            error = null;

            return AddParam(eDatalogging.MeasurementPeriod, value, out error);
        }


        /// <summary>
        /// Get value of measurement period after reading operation
        /// The measurement period depends on the unit setup by another function
        /// </summary>
        /// <param name="value">result, value to return</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read correctly</returns>
        public bool GetDataloggingMeasurementPeriod(out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = FindID((byte)eDatalogging.MeasurementPeriod);
                value = GetByte(offset);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        #endregion // measurement period

        #region day/Date of measurement

        /// <summary>
        /// Add the request to read the parameter DayOfWeekOrMonth in the next communication
        /// </summary>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingDayOfWeekOrMonth(out string error)
        {
            error = null;
            return AddParam(eDatalogging.DayOfWeekOrMonth, (byte)1, out error);
        }


        /// <summary>
        /// Add value day of measurement to be written with the next communication
        /// </summary>
        /// <param name="value">day from 1 to 31</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingDayOfWeekOrMonth(byte value, out string error)
        {
            error = null;

            return AddParam(eDatalogging.DayOfWeekOrMonth, value, out error);
        }


        /// <summary>
        /// To be called after a reading operation, to get the DayOfWeekOrMonth value
        /// </summary>
        /// <param name="value">result, day of measurement</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read correctly</returns>
        public bool GetDataloggingDayOfWeekOrMonth(out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = FindID((byte)eDatalogging.DayOfWeekOrMonth);
                value = GetByte(offset);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }
        #endregion // day/Date of measurement

        #region hour of measurement

        /// <summary>
        /// Add the request to read the datalogging hour of measurement
        /// </summary>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingHourOfMeasurement(out string error)
        {
            error = null;
            return AddParam(eDatalogging.HourOfMeasurement, (byte)1, out error);
        }


        /// <summary>
        /// Add the value of the datalogging hour of measurement to be written in the next communication
        /// </summary>
        /// <param name="value">value of hour from 1 to 24</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingHourOfMeasurement(byte value, out string error) 
        {
            error = null;

            return AddParam(eDatalogging.HourOfMeasurement, value, out error);
        }


        /// <summary>
        /// Called after a reading operation to get the value of the datalogging hour of measurement
        /// </summary>
        /// <param name="value">result, hour</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read correctly</returns>
        public bool GetDataloggingHourOfMeasurement(out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = FindID((byte)eDatalogging.HourOfMeasurement);
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // hour of measurement

        #region number of records

        /// <summary>
        /// Add the request to read the datalogging number of records
        /// </summary>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddDataloggingNumberOfRecords(out string error)
        {
            error = null;
            // A ushort makes the read request carry length 2, matching the 2-byte value that
            // GetUShort expects.
            return AddParam(eDatalogging.NumberOfRecords, (ushort)0, out error);
        }


        /// <summary>
        /// Called after a reading operation to get the value of the datalogging number of records
        /// </summary>
        /// <param name="value">result, number of records</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read correctly</returns>
        public bool GetDataloggingNumberOfRecords(out ushort value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = FindID((byte)eDatalogging.NumberOfRecords);
                value = GetUShort(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // number of records

        #endregion // datalogging

        #region TOU buckets

        /// <summary>
        /// Request in the next reading the TOU buckets.
        /// </summary>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        public bool AddTOUBuckets(out string error)
        {
            error = null;
            // Seven bytes make the read request carry length 7; the content is not sent in a read
            // request.
            return AddParam(eParams.TOUBuckets, new byte[] {1, 3, 0, 0, 0, 0, 0}, out error);
        }

        /// <summary>
        /// Add a request to write the TOU Buckets
        /// </summary>
        /// <param name="value">array of 7 bytes hexa</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read correctly</returns>
        public bool AddTOUBuckets(byte[] value, out string error)
        {
            error = null;
            // A wrong length fails with error still null, so callers must test the return value
            // and not only the error text.
            if (value.Length != 7) return false;

            return AddParam(eParams.TOUBuckets, value, out error);
        }


        /// <summary>
        /// Called after a reading operation to get the value of the TOU buckets
        /// </summary>
        /// <param name="value">result, array of 7 bytes hexa</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read correctly</returns>
        public bool GetTOUBuckets(out byte[] value, out string error)
        {
            value = null;
            error = null;
            try
            {
                int offset = FindID((byte)eParams.TOUBuckets);
                // This checks the total frame length only, not the length byte of this parameter;
                // Array.Copy throws if fewer than 7 value bytes follow the offset.
                if (m_readingFrame == null || m_readingFrame.Length < 9) throw new Exception("Invalid reading frame");

                value = new byte[7];
                Array.Copy(m_readingFrame, offset+2, value, 0, 7);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // TOU buckets

        #region pulse parameters

        /// <summary>
        /// Add the request to read the 'model' of the meter connected on Port A, B, C or D of the Wationband module
        /// </summary>
        /// <param name="port">value between 0 and 3. The value 0 is the port A, 1 is port B, 2 is port C, 3 is port D</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if added correctly</returns>
        // read meter model
        public bool AddPulseMeterModel(byte port, out string error)
        {
            error = null;
            // Zero is only a placeholder that sets the queued type to byte for the read request.
            return AddPulseMeterModel(port, 0, out error);
        }

        /// <summary>
        /// Add the value of the meter model, to be written in the next communication
        /// </summary>
        public bool AddPulseMeterModel(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(ePulse.MeterModelPortA, value, out error);
                case 1:
                    return AddParam(ePulse.MeterModelPortB, value, out error);
                case 2:
                    return AddParam(ePulse.MeterModelPortC, value, out error);
                case 3:
                    return AddParam(ePulse.MeterModelPortD, value, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }


        /// <summary>
        /// Called after a reading operation to get the value of the meter model
        /// </summary>
        public bool GetPulseMeterModel(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)ePulse.MeterModelPortA);
                        break;
                    case 1:
                        offset = FindID((byte)ePulse.MeterModelPortB);
                        break;
                    case 2:
                        offset = FindID((byte)ePulse.MeterModelPortC);
                        break;
                    case 3:
                        offset = FindID((byte)ePulse.MeterModelPortD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }


        /// <summary>
        /// Add the request to read the value of the pulse, depending of the port
        /// </summary>
        public bool AddPulseValue(byte port, out string error)
        {
            error = null;
            // This early check and the default case both stop ports above 3.
            if (port > 3)
            {
                error = "Invalid port number";
                return false;
            }
            switch (port)
            {
                case 0:
                    return AddParam(ePulse.ValuePortA, (byte)21, out error);
                case 1:
                    return AddParam(ePulse.ValuePortB, (byte)21, out error);
                case 2:
                    return AddParam(ePulse.ValuePortC, (byte)21, out error);
                case 3:
                    return AddParam(ePulse.ValuePortD, (byte)21, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }


        /// <summary>
        /// Add the value of the pulse to be written next communication
        /// </summary>
        /// <param name="port">from 0 to 3</param>
        /// <param name="Unit">Unit unit of volume</param>
        /// <param name="PulseValue">value from 0 to 3</param>
        public bool AddPulseValue(byte port, eVolumeUnit Unit, byte PulseValue, out string error)
        {
            error = null;
            // Unit in the high nibble and pulse value in the low bits. For example, unit value 2
            // and PulseValue 3 give 0x23. A PulseValue above 15 carries into the unit bits.
            byte val = (byte)(PulseValue +((byte)Unit << 4)); // unit on 4 MSB bits

            switch (port)
            {
                case 0:
                    return AddParam(ePulse.ValuePortA, val, out error);
                case 1:
                    return AddParam(ePulse.ValuePortB, val, out error);
                case 2:
                    return AddParam(ePulse.ValuePortC, val, out error);
                case 3:
                    return AddParam(ePulse.ValuePortD, val, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        /// <summary>
        /// Called after a reading operation to get the value of the pulse
        /// </summary>
        /// <param name="port">from 0 to 3</param>
        /// <param name="Unit">result, unique unit of volume</param>
        /// <param name="PulseValue">number of bytes pulse in the unit</param>
        /// <param name="error">result, error message</param>
        /// <returns>True if read value correctly</returns>
        public bool GetPulseValue(byte port, out eVolumeUnit Unit, out byte PulseValue, out string error)
        {
            Unit = eVolumeUnit.CubicMeters;
            PulseValue = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)ePulse.ValuePortA);
                        break;
                    case 1:
                        offset = FindID((byte)ePulse.ValuePortB);
                        break;
                    case 2:
                        offset = FindID((byte)ePulse.ValuePortC);
                        break;
                    case 3:
                        offset = FindID((byte)ePulse.ValuePortD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;
                }
                // get values of Unit and PulseValue
                // See documentation
                byte val = GetByte(offset);
                // Only bits 1-0 are taken as the pulse value and bits 7-4 as the unit; bits 3-2
                // are ignored.
                PulseValue = (byte)(val & 0x03);
                Unit = (eVolumeUnit)(val>>4);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        #endregion // pulse parameters

        #region encoder parameters
        /// <summary>
        /// Add the request to read the encoder model on port 0 or 1
        /// </summary>
        public bool AddEncoderModel(byte port, out string error)
        {
            error = null;
            // 0xFFFF is typed as UInt16, so the read request carries length 2.
            return AddEncoderModel(port, 0xFFFF, out error);
        }

        /// <summary>
        /// Add the value of the encoder model to be written next communication
        /// </summary>
        public bool AddEncoderModel(byte port, UInt16 value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eEncoder.ModelPortA, value, out error);
                case 1:
                    return AddParam(eEncoder.ModelPortB, value, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }


        /// <summary>
        /// called after a reading operation, to get the value of encoder model
        /// </summary>
        public bool GetEncoderModel(byte port, out UInt16 value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eEncoder.ModelPortA);
                        break;
                    case 1:
                        offset = FindID((byte)eEncoder.ModelPortB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                value = GetUShort(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }


        /// <summary>
        /// Add the request to read the encoder unit on port 0 or 1
        /// </summary>
        public bool AddEncoderUnit(byte port, out string error)
        {
            error = null;
            return AddEncoderUnit(port, 255, out error);
        }

        /// <summary>
        /// Add the value of the encoder unit to be written next communication
        /// </summary>
        public bool AddEncoderUnit(byte port, UInt16 value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eEncoder.UnitPortA, value, out error);
                case 1:
                    return AddParam(eEncoder.UnitPortB, value, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }


        /// <summary>
        /// Called after a reading operation to get the value of encoder unit
        /// </summary>
        public bool GetEncoderUnit(byte port, out UInt16 value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eEncoder.UnitPortA);
                        break;
                    case 1:
                        offset = FindID((byte)eEncoder.UnitPortB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                value = GetUShort(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        #endregion // encoder parameters

        #region leakage parameters
        /// <summary>
        /// Add the request to read the leakage residual cconsumption on port 0, 1, 2 or 3
        /// </summary>
        public bool AddLeakageResidualConsumption(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ResidualConsumptionA, (byte)15, out error);
                case 1:
                    return AddParam(eLeakage.ResidualConsumptionB, (byte)15, out error);
                case 2:
                    return AddParam(eLeakage.ResidualConsumptionC, (byte)15, out error);
                case 3:
                    return AddParam(eLeakage.ResidualConsumptionD, (byte)15, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the leakage_residual_cconsumption to be written next communication
        /// </summary>
        public bool AddLeakageResidualConsumption(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ResidualConsumptionA,  value, out error);
                case 1:
                    return AddParam(eLeakage.ResidualConsumptionB,  value, out error);
                case 2:
                    return AddParam(eLeakage.ResidualConsumptionC,  value, out error);
                case 3:
                    return AddParam(eLeakage.ResidualConsumptionD,  value, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        public bool GetLeakageResidualConsumption(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eLeakage.ResidualConsumptionA);
                        break;
                    case 1:
                        offset = FindID((byte)eLeakage.ResidualConsumptionB);
                        break;
                    case 2:
                        offset = FindID((byte)eLeakage.ResidualConsumptionC);
                        break;
                    case 3:
                        offset = FindID((byte)eLeakage.ResidualConsumptionD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the leakage residual period on port 0, 1, 2 or 3
        /// </summary>
        public bool AddLeakageResidualPeriod(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ResidualPeriodA, (byte)0xA8, out error);
                case 1:
                    return AddParam(eLeakage.ResidualPeriodB, (byte)0xA8, out error);
                case 2:
                    return AddParam(eLeakage.ResidualPeriodC, (byte)0xA8, out error);
                case 3:
                    return AddParam(eLeakage.ResidualPeriodD, (byte)0xA8, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the leakage_residual_period on port 0, 1, 2 or 3 to be written next communication
        /// </summary>
        public bool AddLeakageResidualPeriod(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ResidualPeriodA, value, out error);
                case 1:
                    return AddParam(eLeakage.ResidualPeriodB,value,  out error);
                case 2:
                    return AddParam(eLeakage.ResidualPeriodC, value, out error);
                case 3:
                    return AddParam(eLeakage.ResidualPeriodD, value, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        public bool GetLeakageResidualPeriod(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eLeakage.ResidualPeriodA);
                        break;
                    case 1:
                        offset = FindID((byte)eLeakage.ResidualPeriodB);
                        break;
                    case 2:
                        offset = FindID((byte)eLeakage.ResidualPeriodC);
                        break;
                    case 3:
                        offset = FindID((byte)eLeakage.ResidualPeriodD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the leakage extreme consumption on port 0, 1, 2, 3
        /// </summary>
        public bool AddLeakageExtremeConsumption(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    // The UInt16 cast makes the request length 2, matching the GetUShort read.
                    return AddParam(eLeakage.ExtremeConsumptionA, (UInt16)1000, out error);
                case 1:
                    return AddParam(eLeakage.ExtremeConsumptionB, (UInt16)1000, out error);
                case 2:
                    return AddParam(eLeakage.ExtremeConsumptionC, (UInt16)1000, out error);
                case 3:
                    return AddParam(eLeakage.ExtremeConsumptionD, (UInt16)1000, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the leakage_extreme_cconsumption at port 0, 1, 2 or 3 to be written next communication
        /// </summary>
        public bool AddLeakageExtremeConsumption(byte port, UInt16 value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ExtremeConsumptionA, value, out error);
                case 1:
                    return AddParam(eLeakage.ExtremeConsumptionB, value,  out error);
                case 2:
                    return AddParam(eLeakage.ExtremeConsumptionC, value, out error);
                case 3:
                    return AddParam(eLeakage.ExtremeConsumptionD, value, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
}

        public bool GetLeakageExtremeConsumption(byte port, out UInt16 value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eLeakage.ExtremeConsumptionA);
                        break;
                    case 1:
                        offset = FindID((byte)eLeakage.ExtremeConsumptionB);
                        break;
                    case 2:
                        offset = FindID((byte)eLeakage.ExtremeConsumptionC);
                        break;
                    case 3:
                        offset = FindID((byte)eLeakage.ExtremeConsumptionD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;

                }
                value = GetUShort(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the leakage extreme period on port 0, 1, 2, 3
        /// </summary>
        public bool AddLeakageExtremePeriod(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ExtremePeriodA, (byte)3, out error);
                case 1:
                    return AddParam(eLeakage.ExtremePeriodB, (byte)3, out error);
                case 2:
                    return AddParam(eLeakage.ExtremePeriodC, (byte)3, out error);
                case 3:
                    return AddParam(eLeakage.ExtremePeriodD, (byte)3, out error);
                // An invalid port returns false with error left null.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the leakage_extreme_period on port 0, 1, 2 or 3 to be written next communication
        /// </summary>
        public bool AddLeakageExtremePeriod(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eLeakage.ExtremePeriodA, value, out error);
                case 1:
                    return AddParam(eLeakage.ExtremePeriodB,  value, out error);
                case 2:
                    return AddParam(eLeakage.ExtremePeriodC, value, out error);
                case 3:
                    return AddParam(eLeakage.ExtremePeriodD, value, out error);
                default:
                    return false;
            }
        }

        public bool GetLeakageExtremePeriod(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eLeakage.ExtremePeriodA);
                        break;
                    case 1:
                        offset = FindID((byte)eLeakage.ExtremePeriodB);
                        break;
                    case 2:
                        offset = FindID((byte)eLeakage.ExtremePeriodC);
                        break;
                    case 3:
                        offset = FindID((byte)eLeakage.ExtremePeriodD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // leakage parameters

        #region backflow parameters

        /// <summary>
        /// Add the request to read the backflow detection date at port 0 or 1
        /// </summary>
        public bool AddBackflowDetectionDate(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    // Seven bytes give length 7, the same length as a clock value, which the
                    // getter requires.
                    return AddParam(eBackflow.DetectionDateA, new byte[] { 1, 1, 1, 1, 1, 1, 1 }, out error);
                case 1:
                    return AddParam(eBackflow.DetectionDateB, new byte[] { 1, 1, 1, 1, 1, 1, 1 }, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the backflow_detection_date at port 0 or 1 to be written next communication
        /// </summary>
        public bool AddBackflowDetectionDate(byte port, RTC date, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.DetectionDateA, date, out error);
                case 1:
                    return AddParam(eBackflow.DetectionDateB, date, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Called after a reading operation to get the value of the backflow_detection_date at port 0 or 1
        /// </summary>
        public bool GetBackflowDetectionDate(byte port, out IRTC value, out string error)
        {
            value = null;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eBackflow.DetectionDateA);
                        break;
                    case 1:
                        offset = FindID((byte)eBackflow.DetectionDateB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                byte[] readings = new byte[7];
                // The date is valid only when its length byte is exactly 7.
                if (m_readingFrame[offset + 1] != 7) throw new Exception("Invalid Frame length");
                Array.Copy(m_readingFrame, offset + 2, readings, 0, readings.Length);
                value = new RTC(readings);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read backflow detection period at port 0 or 1
        /// </summary>
        public bool AddBackflowDetectionPeriod(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.DetectionPeriodA, (byte)1, out error);
                case 1:
                    return AddParam(eBackflow.DetectionPeriodB, (byte)1, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the backflow_detection_period to be written next communication at port 0 or 1
        /// </summary>
        public bool AddBackflowDetectionPeriod(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.DetectionPeriodA, value, out error);
                case 1:
                    return AddParam(eBackflow.DetectionPeriodB, value, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Called after a reading operation to get the value of the backflow_detection_period at port 0 or 1
        /// </summary>
        public bool GetBackflowDetectionPeriod(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eBackflow.DetectionPeriodA);
                        break;
                    case 1:
                        offset = FindID((byte)eBackflow.DetectionPeriodB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the backflow_detection_before_indication at port 0 or 1
        /// </summary>
        public bool AddBackflowDetectionBeforeIndication(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.DetectionBeforeIndicationA, (byte)2, out error);
                case 1:
                    return AddParam(eBackflow.DetectionBeforeIndicationB, (byte)2, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the backflow_detection_before_indication at port 0 or 1 to be written next communication
        /// </summary>
        public bool AddBackflowDetectionBeforeIndication(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.DetectionBeforeIndicationA, value, out error);
                case 1:
                    return AddParam(eBackflow.DetectionBeforeIndicationB, value, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Called after a reading operation to get the value of the backflow_detection_before_indication at port 0 or 1
        /// </summary>
        public bool GetBackflowDetectionBeforeIndication(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eBackflow.DetectionBeforeIndicationA);
                        break;
                    case 1:
                        offset = FindID((byte)eBackflow.DetectionBeforeIndicationB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the backflow_detection_threshold at port 0 or 1
        /// </summary>
        public bool AddBackflowThreshold(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.ThresholdA, (byte)10, out error);
                case 1:
                    return AddParam(eBackflow.ThresholdB, (byte)10, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the backflow_detection_threshold,  at port 0 or 1 to be written next communication
        /// </summary>
        public bool AddBackflowThreshold(byte port, byte value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.ThresholdA, value, out error);
                case 1:
                    return AddParam(eBackflow.ThresholdB, value, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Called after a reading operation to get the value of the backflow_detection_threshold at port 0 or 1
        /// </summary>
        public bool GetBackflowThreshold(byte port, out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eBackflow.ThresholdA);
                        break;
                    case 1:
                        offset = FindID((byte)eBackflow.ThresholdB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read backflow detection flags at port 0 or 1
        /// </summary>
        public bool AddBackflowDetectionFlags(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    // The UInt16 cast makes the request length 2, matching the GetUShort read.
                    return AddParam(eBackflow.DetectionFlagsA, (UInt16)0, out error);
                case 1:
                    return AddParam(eBackflow.DetectionFlagsB, (UInt16)0, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the backflow_detection_flags at port 0 or 1 to be written next communication
        /// </summary>
        public bool AddBackflowDetectionFlags(byte port, UInt16 value, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eBackflow.DetectionFlagsA, value, out error);
                case 1:
                    return AddParam(eBackflow.DetectionFlagsB, value, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Called after a reading operation to get the value of the backflow_detection_flags at port 0 or 1
        /// </summary>
        public bool GetBackflowDetectionFlags(byte port, out UInt16 value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eBackflow.DetectionFlagsA);
                        break;
                    case 1:
                        offset = FindID((byte)eBackflow.DetectionFlagsB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;

                }
                value = GetUShort(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // backflow parameters

        #region pulse_error parameters

        /// <summary>
        /// Add the request to read the pulse_tamper_detection_date for the port is 0, 1, 2 or 3.
        /// </summary>
        public bool AddPulseTamperDetectionDate(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(ePulseError.TamperDetectionDateA, new RTC(), out error);
                case 1:
                    return AddParam(ePulseError.TamperDetectionDateB, new RTC(), out error);
                case 2:
                    return AddParam(ePulseError.TamperDetectionDateC, new RTC(), out error);
                case 3:
                    return AddParam(ePulseError.TamperDetectionDateD, new RTC(), out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the pulse_tamper_detection_date on port 0, 1, 2 or 3 to be written next communication.
        /// </summary>
        public bool AddPulseTamperDetectionDate(byte port, RTC date, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(ePulseError.TamperDetectionDateA, date, out error);
                case 1:
                    return AddParam(ePulseError.TamperDetectionDateB, date, out error);
                case 2:
                    return AddParam(ePulseError.TamperDetectionDateC, date, out error);
                case 3:
                    return AddParam(ePulseError.TamperDetectionDateD, date, out error);
                default:
                    error = "Invalid port number, range is 0-3";
                    return false;
            }
        }

        /// <summary>
        /// Used for the function of reading process to get the values of date that tamper has been discoverd on 
        /// port 0, 1, 2 or 3.
        /// </summary>
        public bool GetPulseTamperDetectionDate(byte port, out RTC value, out string error)
        {
            value = null;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)ePulseError.TamperDetectionDateA);
                        break;
                    case 1:
                        offset = FindID((byte)ePulseError.TamperDetectionDateB);
                        break;
                    case 2:
                        offset = FindID((byte)ePulseError.TamperDetectionDateC);
                        break;
                    case 3:
                        offset = FindID((byte)ePulseError.TamperDetectionDateD);
                        break;
                    default:
                        error = "Invalid port number, range is 0-3";
                        return false;
                }
                byte[] readings = new byte[7];
                if (m_readingFrame[offset + 1] != 7) throw new Exception("Invalid Frame length");
                Array.Copy(m_readingFrame, offset + 2, readings, 0, readings.Length);
                value = new RTC(readings);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        #endregion // pulse_error parameters

        #region encoder_error parameters

        /// <summary>
        /// Add the request to read the encoder_communication_errors_date
        /// </summary>
        /// <param name="port">port 0 or 1</param>
        public bool AddEncoderCommunicationErrorDate(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eEncoderError.CommunicationA, new RTC(), out error);
                case 1:
                    return AddParam(eEncoderError.CommunicationB, new RTC(), out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Add the value of the encoder_communication_errors_date to be written in next communication
        /// </summary>
        /// <param name="port">port 0 or 1</param>
        public bool AddEncoderCommunicationErrorDate(byte port, RTC date, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eEncoderError.CommunicationA, date, out error);
                case 1:
                    return AddParam(eEncoderError.CommunicationB, date, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// After a reading operation call this function to get the values of encoder_communication_errors_dates 
        /// on port 0 or 1
        /// </summary>
        /// <param name="port">port 0 or 1</param>
        /// <param name="value">result</param>
        public bool GetEncoderCommunicationErrorDate(byte port, out RTC value, out string error)
        {
            value = null;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eEncoderError.CommunicationA);
                        break;
                    case 1:
                        offset = FindID((byte)eEncoderError.CommunicationB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;
                }
                byte[] readings = new byte[7];
                if (m_readingFrame[offset + 1] != 7) throw new Exception("Invalid Frame length");
                Array.Copy(m_readingFrame, offset + 2, readings, 0, readings.Length);
                value = new RTC(readings);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Used for the reading process to get the time of detection of encoder_misread_error_date on one 
        /// of the two meters connected on Wationband module.
        /// </summary>
        /// <param name="port">port 0 or 1</param>
        public bool AddEncoderMisreadErrorDate(byte port, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eEncoderError.MisreadA, new RTC(), out error);
                case 1:
                    return AddParam(eEncoderError.MisreadB, new RTC(), out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Used to write the time of detection of encoder_misread_error_date.
        /// </summary>
        /// <param name="port">port 0 or 1</param>
        public bool AddEncoderMisreadErrorDate(byte port, RTC date, out string error)
        {
            error = null;
            switch (port)
            {
                case 0:
                    return AddParam(eEncoderError.MisreadA, date, out error);
                case 1:
                    return AddParam(eEncoderError.MisreadB, date, out error);
                default:
                    error = "Invalid port number, range is 0-1";
                    return false;
            }
        }

        /// <summary>
        /// Used for the function of reading process to get the time of detection of encoder_misread_error_date on one 
        /// of the two meters connected on Wationband module.
        /// </summary>
        /// <param name="port">port 0 or 1</param>
        public bool GetEncoderMisreadErrorDate(byte port, out RTC value, out string error)
        {
            value = null;
            error = null;
            try
            {
                int offset = 0;
                switch (port)
                {
                    case 0:
                        offset = FindID((byte)eEncoderError.MisreadA);
                        break;
                    case 1:
                        offset = FindID((byte)eEncoderError.MisreadB);
                        break;
                    default:
                        error = "Invalid port number, range is 0-1";
                        return false;
                }
                byte[] readings = new byte[7];
                if (m_readingFrame[offset + 1] != 7) throw new Exception("Invalid Frame length");
                Array.Copy(m_readingFrame, offset + 2, readings, 0, readings.Length);
                value = new RTC(readings);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        #endregion // encoder errors

        #region battey life
        /// <summary>
        /// Add the request to read the battery_life_duration_counter in next reading command
        /// </summary>
        public bool AddBatteyLifeDurationCounter(out string error)
        {
            error = null;
            // Three bytes make the request length 3, which GetUInt requires.
            return AddParam(eBatteryLife.Duration, new byte[] { 0, 0, 0 }, out error);
        }

        /// <summary>
        /// Used after a reading operation to get the battery_life_duration_counter
        /// </summary>
        public bool GetBatteyLifeDurationCounter(out UInt32 value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = FindID((byte)eBatteryLife.Duration);

                value = GetUInt(offset);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Add the request to read the battery_life_end_date in next reading command
        /// </summary>
        public bool AddBatteyLifeEndDate(out string error)
        {
            error = null;
            return AddParam(eBatteryLife.EndDate, new RTC(), out error);
        }

        /// <summary>
        /// Add the value of the battery_life_end_date to be written in the next communication.
        /// </summary>
        /// <param name="date">End date of the battery. Type IRTC</param>
        public bool AddBatteyLifeEndDate(IRTC date, out string error)
        {
            error = null;
            return AddParam(eBatteryLife.EndDate, date as RTC, out error);
        }


        /// <summary>
        /// Get the value of battery life end date, called after a read operation.
        /// </summary>
        public bool GetBatteyLifeEndDate(out IRTC value, out string error)
        {
            value = null;
            error = null;
            try
            {
                int index = FindID((byte)eBatteryLife.EndDate);
                byte[] readings = new byte[7];
                if (m_readingFrame[index + 1] != 7) throw new Exception("Invalid Frame length");
                Array.Copy(m_readingFrame, index + 2, readings, 0, readings.Length);
                value = new RTC(readings);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // battery life

        #region alarm
        /// <summary>
        /// Add the request to read alarm configuration
        /// </summary>
        public bool AddAlarmConfiguration(out string error)
        {
            error = null;
            return AddParam(eAlarm.Configuration, new AlarmConfiguration(), out error);
        }

        /// <summary>
        /// Add the configuration to write next communication
        /// </summary>
        public bool AddAlarmConfiguration(IAlarmConfiguration alarmConfiguration, out string error)
        {
            error = null;
            return AddParam(eAlarm.Configuration, alarmConfiguration as AlarmConfiguration, out error);
        }


        /// <summary>
        /// Add in the reading modification query to read the parameters of alarm window
        /// </summary>
        public bool AddAlarmWindow(out string error)
        {
            error = null;
            return AddParam(eAlarm.Window, (byte)0, out error);
        }

        /// <summary>
        /// Define the configuration of alarm gradularity, duration and enabled
        /// </summary>
        /// <param name="granularity">Time slots</param>
        /// <param name="duration">Duration</param>
        /// <param name="Enabled">Enabled or not</param>
        public bool AddAlarmWindow(eAlarmWindowTimeSlotGranularity granularity, eAlarmWindowTimeSlotDuration duration, bool Enabled, out string error)
        {
            int enabled_value = 0;
            if (Enabled)
            {
                enabled_value = 0x01;
            }
            // Granularity in bits 7-5, duration in bits 4-2, enable flag in bit 0; bit 1 is always
            // clear. For example, granularity 1, duration 3 and enabled give 0x20 | 0x0C | 0x01 =
            // 0x2D.
            byte value = (byte)(((byte)granularity << 5) | ((byte)duration << 2) | enabled_value);

            return AddParam(eAlarm.Window, value, out error);
        }

        /// <summary>
        /// Add the request to read the alarm recipient
        /// </summary>
        public bool AddAlarmRecipient(out string error)
        {
            error = null;
            return AddParam(eAlarm.AlarmRecipient, new byte[] {0, 0, 0, 0, 0, 0 }, out error);
        }

        /// <summary>
        /// Add the value of alarm recipient
        /// </summary>
        /// <param name="WavePort">radio address, 12 hexa characters</param>
        public bool AddAlarmRecipient(string WavePort, out string error)
        {
            error = null;

            if ((WavePort == null) || (WavePort.Length != 12))
            {
                error = "Radio address is invalid";
                return false;
            }
            // Twelve hex characters become the 6 bytes checked by the byte-array overload.
            return AddAlarmRecipient(ConvertHexaToByteArray(WavePort), out error);
        }

        /// <summary>
        /// Add the value of the alarm recipient
        /// </summary>
        /// <param name="WavePort">6 bytes</param>
        public bool AddAlarmRecipient(byte[] WavePort, out string error)
        {
            error = null;
            if ((WavePort == null) || (WavePort.Length != 6))
            {
                error = "Radio address is invalid";
                return false;
            }

            return AddParam(eAlarm.AlarmRecipient, WavePort, out error);
        }

        /// <summary>
        /// Get the value of alarm recipient
        /// </summary>
        /// <param name="WavePort">Radio link</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool GetAlarmRecipient(out string WavePort, out string error)
        {
            error = null;
            WavePort = null;
            byte[] recipient = null;
            bool ret = GetAlarmRecipient(out recipient, out error);
            if (ret)
            {
                WavePort = ConvertByteArrayToHexaString(recipient);
            }
            return ret;
        }

        /// <summary>
        /// Get the value of alarm recipient
        /// </summary>
        /// <param name="WavePort">radio link</param>
        /// <param name="error">error message</param>
        /// <returns></returns>
        public bool GetAlarmRecipient(out byte[] WavePort, out string error)
        {
            error = null;
            WavePort = null;
            try
            {
                byte offset = FindID((byte)eAlarm.AlarmRecipient);
                // Requires at least 7 bytes from the ID byte onwards, so the 6 address bytes at
                // offset + 2 to offset + 7 can still run past the end by one byte and throw in
                // Array.Copy.
                if (m_readingFrame.Length <= (offset + 6))
                {
                    throw new Exception("Invalid reading frame");
                }

                WavePort = new byte[6];

                Array.Copy(m_readingFrame, offset + 2, WavePort, 0, 6);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }


        /// <summary>
        /// Take value of the received alarm
        /// </summary>
        /// <param name="profile">IProfil</param>
        /// <param name="alarmConfiguration">Current alarm</param>
        /// <returns></returns>
        public bool Get(IProfile profile, out IAlarmConfiguration alarmConfiguration, out string error)
        {
            alarmConfiguration = null;
            error = null;
            if (profile == null)
            {
                error = "Profile must be defined.";
                return false;
            }
            try
            {
                int offset = FindID((byte)eAlarm.Configuration);
                
                byte value = GetByte(offset);

                if (profile.Value == eProfile.Encoder)
                {
                    alarmConfiguration = new AlarmConfigurationEncoder(value);
                }
                else
                {
                    alarmConfiguration = new AlarmConfigurationPulse(value);
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Get the value of alarm windows,
        /// This function must be called after reading
        /// </summary>
        /// <param name="granularity">Time slots</param>
        /// <param name="duration">Duration</param>
        /// <param name="enabled">Enabled or not</param>
        public bool GetAlarmWindow(out eAlarmWindowTimeSlotGranularity granularity,
                                   out eAlarmWindowTimeSlotDuration duration,
                                   out bool enabled,
                                   out string error)
        {
            granularity = eAlarmWindowTimeSlotGranularity.Min15;
            duration = eAlarmWindowTimeSlotDuration.Sec30;
            enabled = false;
            error = null;
            try
            {
                int offset = FindID((byte)eAlarm.Window);

                //test length/Value of this parameter 
                byte val = GetByte(offset);
                // Decodes the same bit layout used by AddAlarmWindow.
                granularity = (eAlarmWindowTimeSlotGranularity)(val >> 5);
                duration = (eAlarmWindowTimeSlotDuration)((val >> 2) & 0x7);
                enabled = (0x01 == (val & 0x1));

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Request to read the current number of repeaters
        /// </summary>
        public bool GetAlarmNumberOfRepeaters(out byte value, out string error)
        {
            value = 0;
            error = null;
            try
            {
                int offset = FindID((byte)eAlarm.NumberOfRepeaters);

                // get value
                value = GetByte(offset);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Used only for Pulse profile
        /// Call this function to ask for allocation of repeaters w/o having Renvetra addresses,
        /// the initializer will provide a link generated by default
        /// </summary>
        /// <param name="NumberOfRepeaters">0 to 3</param>
        public bool AddAlarmRepeaters(byte NumberOfRepeaters, out string error)
        {
            error = null;
            // All 0xFF is the address queued for each repeater when none is given.
            byte[] RadioAddress = new byte[] { 255, 255, 255, 255, 255, 255 };

            try
            {
                if (NumberOfRepeaters > 3)
                {
                    throw new Exception("NumberOfRepeaters out of range");
                }
                // add the number of repeaters
                if (!AddParam(eAlarm.NumberOfRepeaters, NumberOfRepeaters, out error))
                {
                    return false;
                }
                // add first repeater
                if (NumberOfRepeaters > 0)
                {
                    // Nested checks queue Repeater1, then 2, then 3, so entry n is added only when
                    // the count is at least n.
                    if (!AddParam(eAlarm.Repeater1, RadioAddress, out error))
                    {
                        return false;
                    }
                    // add second repeater
                    if (NumberOfRepeaters > 1)
                    {
                        if (!AddParam(eAlarm.Repeater2, RadioAddress, out error))
                        {
                            return false;
                        }
                        // add third repeater
                        if (NumberOfRepeaters > 2)
                        {
                            if (!AddParam(eAlarm.Repeater3, RadioAddress, out error))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Used only for Pulse profile
        /// Call this function to define the repeaters of the alarm route with their Renvetra addresses
        /// </summary>
        /// <param name="repeater1">Renvetra address of the first repeater, following instructions will be ignored if null</param>
        /// <param name="repeater2">address of the second repeater, following instructions will be ignored if null</param>
        /// <param name="repeater3">address of the third repeater</param>
		public bool AddAlarmRepeaters(Byte[] repeater1, Byte[] repeater2, Byte[] repeater3, out string error)
        {
            error = null;
            try
            {
                // nb is the number of leading non-null repeaters and is what the count parameter
                // sends.
                byte nb = 0;

                // Repeaters count only as a chain: repeater2 is ignored when repeater1 is null,
                // and repeater3 when repeater2 is null.
                if (repeater1 != null)
                {
                    if (repeater1.Length != 6)
                    {
                        throw new Exception("Invalid radio address for repeater 1");
                    }
                    nb++;
                    if (repeater2 != null)
                    {
                        if (repeater2.Length != 6)
                        {
                            throw new Exception("Invalid radio address for repeater 2");
                        }
                        nb++;
                        if (repeater3 != null)
                        {
                            if (repeater3.Length != 6)
                            {
                                throw new Exception("Invalid radio address for repeater 3");
                            }
                            nb++;
                        }
                    }
                }
                // add the number of repeaters first
                if (!AddParam(eAlarm.NumberOfRepeaters, nb, out error))
                {
                    return false;
                }
                if (nb < 1)
                {
                    return true;
                }
                if (!AddParam(eAlarm.Repeater1, repeater1, out error))
                {
                    return false;
                }
                if (nb < 2)
                {
                    return true;
                }
                if (!AddParam(eAlarm.Repeater2, repeater2, out error))
                {
                    return false;
                }

                if (nb < 3)
                {
                    return true;
                }
                if (!AddParam(eAlarm.Repeater3, repeater3, out error))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Return the parameters of a adding repeater r.
        /// </summary>
        /// <param name="index">Index of the repeater, 0 for the first etc</param>
        /// <param name="value">Access to the provided Renvetra address, array of 6 bytes hexa</param>
        public bool GetAlarmRepeater(byte index, out byte[] value, out string error)
        {
            value = null;
            error = null;
            byte offset = 0;
            try
            {
                // based on the paramaters FindID
                switch (index)
                {
                    case 0:
                        offset = FindID((byte)eAlarm.Repeater1);
                        break;
                    case 1:
                        offset = FindID((byte)eAlarm.Repeater2);
                        break;
                    case 2:
                        offset = FindID((byte)eAlarm.Repeater3);
                        break;
                    default:
                        error = "Maximum number of repeaters is 3";
                        return false;
                }
                // check frame and length
                if (m_readingFrame == null || (offset + 7 > m_readingFrame.Length) || m_readingFrame[offset + 1] != 6)
                {
                    error = "reading frame is invalid";
                    return false;
                }

                value = new byte[6];
                Array.Copy(m_readingFrame, offset + 2, value, 0, 6);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // alarm

        #region bubble up

        /// <summary>
        /// Add the request to read the bubble up starting hour
        /// </summary>
        public bool AddBubbleUpStartingHour(out string error)
        {
            error = null;
            return AddParam(eBubbleUp.StartingHour, new byte[] { 8, 0, 0 }, out error);
        }

        /// <summary>
        /// Add the bubble up starting hour to the list to be written
        /// </summary>
        public bool AddBubbleUpStartingHour(byte hour, byte minute, byte second, out string error)
        {
            error = null;

            if (hour < 0 || hour > 23) return false;
            if (minute < 0 || minute > 59) return false;
            if (second < 0 || second > 59) return false;

            return AddParam(eBubbleUp.StartingHour, new byte[] { hour, minute, second }, out error);
        }


        /// <summary>
        /// To be called after a reading operation to get the bubble up starting hour
        /// </summary>
        public bool GetBubbleUpStartingHour(out byte hour, out byte minute, out byte second , out string error)
        {

            hour = 9;
            minute = 0;
            second = 0;
            error = null;
            try
            {
                int index = FindID((byte)eBubbleUp.StartingHour);
                // The three time bytes sit at offset + 2 to offset + 4; the length byte itself is
                // not checked.
                if (m_readingFrame.Length <= (index + 4))
                {
                    throw new Exception("Invalid reading frame");
                }
                hour = m_readingFrame[index + 2];
                minute = m_readingFrame[index + 3];
                second = m_readingFrame[index + 4];
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the bubble up step time parameter
        /// </summary>
        public bool AddBubbleUpStepTime(out string error)
        {
            error = null;
            return AddParam(eBubbleUp.StepTime, (byte)2, out error);
        }

        /// <summary>
        /// Add the value of bubble up step time to be written in the reading/modification query
        /// </summary>
        public bool AddBubbleUpStepTime(byte time, out string error)
        {
            error = null;
            return AddParam(eBubbleUp.StepTime, time, out error);
        }

        /// <summary>
        /// Get the parameter step time after a read operation
        /// </summary>
        public bool GetBubbleUpStepTime(out byte time, out string error)
        {
            time = 0;
            error = null;
            try
            {
                int index = FindID((byte)eBubbleUp.StepTime);
                if (m_readingFrame.Length <= (index + 2))
                {
                    throw new Exception("Invalid reading frame");
                }
                time = m_readingFrame[index + 2];
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the command associated to the Bubble up message
        /// </summary>
        public bool AddBubbleUpCommand(out string error)
        {
            error = null;
            return AddParam(eBubbleUp.Command, new byte[] { 0, 0, 0, 0, 0, 0, 0 }, out error);
        }

        /// <summary>
        /// Add the value of a command to be executed next in Bubble up mode, this value
        /// will be written in the next communication
        /// </summary>
        public bool AddBubbleUpCommand(byte[] value, out string error)
        {
            error = null;
            if (value == null || value.Length != 7)
            {
                return false;
            }
            return AddParam(eBubbleUp.Command, value, out error);
        }

        /// <summary>
        /// Get the command associated to the Bubble up message, to be called after a reading operation
        /// </summary>
        public bool GetBubbleUpCommand(out byte[] value , out string error)
        {
            value = null;
            error = null;
            try
            {
                int index = FindID((byte)eBubbleUp.Command);
                // Both the length byte (7) and the frame size are checked before the copy.
                if (m_readingFrame.Length <(index + 8) || m_readingFrame[index + 1] != 7)
                {
                    throw new Exception("Invalid reading frame");
                }
                value = new byte[7];
                Array.Copy(m_readingFrame, index + 2, value, 0, 7);
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Add the request to read the max cancel timeout parameter
        /// </summary>
        public bool AddBubbleUpMaxCancelTimeout(out string error)
        {
            error = null;
            return AddParam(eBubbleUp.MaxCancelTimeout, (byte)5, out error);
        }

        /// <summary>
        /// Add the value of the max cancel timeout to be written in the next communication
        /// </summary>
        /// <param name="seconds">From 1 to 10 seconds</param>
        public bool AddBubbleUpMaxCancelTimeout(byte seconds, out string error)
        {
            error = null;
            // 1 to 10 seconds; other values are refused with an error.
            if (seconds < 1 || seconds > 10)
            {
                error = "timeout range must be between 1 and 10";
                return false;
            }
            return AddParam(eBubbleUp.MaxCancelTimeout, seconds, out error);
        }
        /// <summary>
        /// To be called after a read operation, to get the value of the max cancel timeout parameter
        /// </summary>
        /// <returns></returns>
        public bool GetBubbleUpMaxCancelTimeout(out byte seconds, out string error)
        {
            seconds = 0;
            error = null;
            try
            {
                int index = FindID((byte)eBubbleUp.MaxCancelTimeout);
                if (m_readingFrame == null || m_readingFrame.Length < (index + 3))
                {
                    throw new Exception("Invalid reading buffer");
                }
                seconds = m_readingFrame[index + 2];
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }
        #endregion // bubble up

        /// <summary>
        /// Make the reading frame, after the list of the parameters or params has been added to be read
        /// </summary>
        /// <param name="error">error message about the type of the parameters </param>
        /// <returns>Frame with bytes ready to send next communication</returns>
        public byte[] GetReadingFrame(out string error)
        {
            error = null;
            if (_hash == null)
            {
                error = "Parameters list is empty";
                return null;
            }
            // A fixed 256-byte scratch buffer; each parameter adds 2 bytes (ID and length) and no
            // value bytes.
            byte[] tmpFrame = new byte[256];
            int frameLength = 0;
            byte paramCount = 0;

            // Keys and values of the same Hashtable are enumerated in matching order, which pairs
            // each ID with its value. That order is the table's own order, not the order of the
            // Add calls.
            IEnumerator enType = _hash.Keys.GetEnumerator();
            IEnumerator enValue = _hash.Values.GetEnumerator();

            while (enType.MoveNext())
            {
                if (enValue.MoveNext() == false)
                {
                    break;
                }

                paramCount++;
                // get param iD
                tmpFrame[frameLength++] = Convert.ToByte(enType.Current);

                int paramID = Convert.ToInt32(enType.Current);

                // if control byte
                if (paramID == Profile.parameterID || paramID == AlarmConfiguration.parameterID ||
                    paramID == OperatingMode.parameterID || paramID == ApplicationStatus.parameterID ||
                    paramID == LeakageDetectionStatus.parameterID || paramID == RTC.parameterID)
                {
                    ControlByte param = (ControlByte)enValue.Current;
                    tmpFrame[frameLength++] = param.Length;
                }
                else if (enValue.Current.GetType().Equals(typeof(RTC)))
                {
                    RTC param = (RTC)enValue.Current;
                    tmpFrame[frameLength++] = param.Length;
                }
                else if (enValue.Current.GetType().Equals(typeof(Byte[])))
                {
                    Byte[] param = (Byte[])enValue.Current;
                    tmpFrame[frameLength++] = (byte)param.Length;
                }
                else if (enValue.Current.GetType().Equals(typeof(UInt16)))
                {
                    tmpFrame[frameLength++] = 2;
                }
                else if (enValue.Current.GetType().Equals(typeof(byte)))
                {
                    tmpFrame[frameLength++] = 1;
                }
                else
                {
                    // Any type other than ControlByte, RTC, byte[], UInt16 or byte stops the
                    // build, so the getters only ever see lengths of these types.
                    error = "Unexpected type in the Hastable";
                    return null;
                }
            }
            // 2 bytes for the type of command (0x18) and the number of parameters
            byte[] readingFrame = new byte[frameLength + 2];
            // copy values in the right length bytes 
            Array.Copy(tmpFrame, 0, readingFrame, 2, frameLength);
            // add the type of command
            readingFrame[0] = 0x18;
            // add the alllowed number of parameters
            readingFrame[1] = paramCount;

            return readingFrame;
        }

        /// <summary>
        /// Make the writing frame, after the list of the parameters or params has been added to be written
        /// </summary>
        /// <param name="operatingMode">operating mode object,containing the ControlByte</param>
        /// <param name="error">error message about the type of the parameters </param>
        /// <returns>Frame with bytes ready to send next communication</returns>
        public byte[] GetWritingFrame(IOperatingMode operatingMode, out string error)
        {
            error = null;
            if (operatingMode == null)
            {
                error = "Operating mode must be defined";
                return null;
            }
            if (_hash == null)
            {
                error = "Parameters list is empty";
                return null;
            }
            IEnumerator enType = _hash.Keys.GetEnumerator();
            IEnumerator enValue = _hash.Values.GetEnumerator();

            // set length to 6 :
            // 1 byte header, 2 bytes operating mode, 2 bytes mask, 1 byte parameters count
            int length = 6;
            byte paramCount = 0;
            while (enType.MoveNext())
            {
                if (enValue.MoveNext() == false)
                {
                    break;
                }

                paramCount++;
                int paramID = Convert.ToInt32(enType.Current);
                if (paramID == Profile.parameterID || paramID == AlarmConfiguration.parameterID ||
                    paramID == OperatingMode.parameterID || paramID == ApplicationStatus.parameterID ||
                    paramID == LeakageDetectionStatus.parameterID || paramID == RTC.parameterID)
                {
                    ControlByte param = (ControlByte)enValue.Current;
                    // A null control-byte object is refused here, before the second pass would
                    // dereference it.
                    if (param == null)
                    {
                        error = "Control byte undefined (" + paramID.ToString() + ")";
                        return null;
                    }
                    // add 2 bytes for each parameter ID and length fields, plus controlByte length
                    length += 2 + param.Length;
                }
                else if (enValue.Current.GetType().Equals(typeof(RTC)))
                {
                    RTC param = (RTC)enValue.Current;
                    length += 2 + param.Length;
                }
                else if (enValue.Current.GetType().Equals(typeof(Byte[])))
                {
                    Byte[] param = (Byte[])enValue.Current;
                    length += 2 + param.Length;
                }
                else if (enValue.Current.GetType().Equals(typeof(UInt16)))
                {
                    // ushorts are 2 bytes long
                    length += 4;
                }
                else if (enValue.Current.GetType().Equals(typeof(byte)))
                {
                    // bytes are one byte long
                    length += 3;
                }
                else
                {
                    error = "Unexpected type in the Hastable";
                    return null;
                }
            }
            byte[] writingFrame = new byte[length];
            // Write request layout: 0x19, 2 operating-mode bytes, 2 mask bytes, the parameter
            // count, then an ID, a length and the value bytes for each parameter.
            writingFrame[0] = 0x19;    // writing frame id
            Array.Copy((operatingMode as IControlByte).GetBytes(), 0, writingFrame, 1, 2);    // operating mode field
            Array.Copy(operatingMode.Mask, 0, writingFrame, 3, 2);          // operating mode mask
            writingFrame[5] = paramCount;   // number of parameters field

            // reset enumerators to zero
            enType.Reset();
            enValue.Reset();

            // copy parameters
            int index = 6;
            while (enType.MoveNext())
            {
                if (enValue.MoveNext() == false)
                {
                    break;
                }

                int paramID = Convert.ToInt32(enType.Current);

                // if control byte
                if (paramID == Profile.parameterID || paramID == AlarmConfiguration.parameterID ||
                    paramID == OperatingMode.parameterID || paramID == AlarmConfiguration.parameterID 
                    || paramID == ApplicationStatus.parameterID || paramID == LeakageDetectionStatus.parameterID 
                    || paramID == RTC.parameterID)
                {
                    ControlByte param = (ControlByte)enValue.Current;
                    // For control-byte parameters the ID written comes from the object, not from
                    // the hashtable key.
                    writingFrame[index++] = param.ID;
                    writingFrame[index++] = param.Length;
                    // get bytes
                    byte[] val = param.GetBytes();
                    Array.Copy(val, 0, writingFrame, index, val.Length);
                    index += param.Length;
                }
                else
                {
                    // save param iD
                    writingFrame[index++] = Convert.ToByte(enType.Current);

                    object value = enValue.Current;
                    // check parameter value type
                    if (value.GetType().Equals(typeof(RTC)))
                    {
                        // Real Time Clock
                        RTC param = (RTC)enValue.Current;
                        // save param length
                        writingFrame[index++] = param.Length;
                        // get param bytes
                        Array.Copy(param.GetBytes(), 0, writingFrame, index, param.Length);
                        index += param.Length;
                    }
                    else if (value.GetType().Equals(typeof(Byte[])))
                    {
                        // array of bytes
                        Byte[] bytes = (Byte[])value;
                        // save length of the array
                        writingFrame[index++] = (byte)bytes.Length;
                        // save the value
                        Array.Copy(bytes, 0, writingFrame, index, bytes.Length);
                        index += bytes.Length;
                    }
                    else if (value.GetType().Equals(typeof(UInt16)))
                    {
                        // 2 bytes unsigned integer, called UShort in .Net
                        // Most significant bit first
                        Byte[] bytes = new Byte[2];
                        UInt16 val = (UInt16)value;
                        // Most significant byte first, matching GetUShort. For example, 1000 is
                        // written as 0x03 0xE8.
                        bytes[0] = (byte)(val / 0x100);
                        bytes[1] = (byte)(val & 0xFF);

                        // save value length
                        writingFrame[index++] = 2;
                        // save value bytes
                        Array.Copy(bytes, 0, writingFrame, index, 2);
                        index += 2;
                    }
                    else if (value.GetType().Equals(typeof(byte)))
                    {
                        // Byte
                        // save length
                        writingFrame[index++] = 1;
                        // save paramter as 1 Byte
                        byte param = (byte)value;
                        // save value
                        writingFrame[index++] = param;
                    }
                }
            }
            return writingFrame;
        }

        public byte GetWritingErrors(out string error)
        {
            error = null;
            // 0x00 no error
            byte nbErrors = 0;
            // Write reply layout: byte 0 is 0x99, byte 3 the parameter count, then an ID and a
            // status byte per parameter, where any nonzero status counts as an error. 0xFF is
            // returned when the frame is not a write reply.
            if (m_writingFrame == null || m_writingFrame[0] != 0x99)
            {
                error = "Invalid response frame";
                return 0xFF;
            }
            // A reply with zero parameters returns 0 errors but still sets an error message.
            if (m_writingFrame[3] == 0)
            {
                error = "Response frame without parameters";
                return 0;
            }
            int index = 4;
            for (byte count = 0; count < m_writingFrame[3]; count++)
            {
                byte paramID = m_writingFrame[index++];
                byte val = m_writingFrame[index++];
                if (val != 0) nbErrors++;
            }
            return nbErrors;
        }
        public object GetWritingError(byte index, out string error)
        {
            error = null;
            byte errorCount = 0;
            if (m_writingFrame == null || m_writingFrame[0] != 0x99)
            {
                error = "Invalid response frame";
                return null;
            }
            if (m_writingFrame[3] == 0)
            {
                error = "Response frame without parameters";
                return null;
            }
            int frameOffset = 4;
            for (byte count = 0; count < m_writingFrame[3]; count++)
            {
                byte paramID = m_writingFrame[frameOffset++];
                byte val = m_writingFrame[frameOffset++];
                if (val != 0)
                {
                    // return error when it differs from 0
                    if (errorCount == index)
                    {
                        IEnumerator enType = _hash.Keys.GetEnumerator();
                        IEnumerator enValue = _hash.Values.GetEnumerator();

                        while (enType.MoveNext())
                        {
                            if (enValue.MoveNext() && Convert.ToByte(enType.Current) == paramID)
                            {
                                if (enValue.Current is ControlByte)
                                {
                                    return (ControlByte)enValue.Current;
                                }
                                return enType.Current;
                            }
                        }
                    }
                    errorCount++;
                }
            }
            error = "error not found";
            return null;
        }

        #region utilities

        /// <summary>
        /// Tell if string is empty or null
        /// </summary>
        /// <param name="input">investigated string</param>
        /// <returns>true if is null or empty, else false</returns>
        private static bool StringIsNullOrEmpty(string input)
        {
            // test null or empty string
            return input == null || 0 == input.Length;
        }

        /// <summary>
        /// Convert a string in byte array
        /// </summary>
        /// <param name="str">Input string</param>
        /// <returns>Include byte table</returns>
        public static byte[] ConvertHexaToByteArray(String str)
        {
            // Null or empty input gives a single zero byte, not an empty array.
            if (StringIsNullOrEmpty(str)) return new byte[1] { 0 };

            // manage non valid hexa entries
            if (str.Length % 2 == 1)
                str = "0" + str;

            str = str.Replace("-", "");
            str = str.Replace(" ", "");

            int i = 0;
            int nbChar = 0;
            byte[] barray = new byte[str.Length / 2];
            for (; i < barray.Length; i++)
            {
                try
                {
                    if (str.Length >= (i * 2 + 2))
                    {
                        barray[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
                        nbChar++;
                    }
                    else
                    {
                        barray[i] = 0;
                    }
                }
                catch (Exception) { }
            }
            return barray;
        }

        /// <summary>
        /// Convert a byte array in a hexa string
        /// </summary>
        public static string ConvertByteArrayToHexaString(byte[] Bytes)
        {
            // Null or empty input gives null, not "", so ReadingValues returns "" only when no
            // frame was set at all.
            if (Bytes == null || Bytes.Length == 0)
            {
                return null;
            }
            string str = "";

            for (int i = 0; i < Bytes.Length; i++)
            {
                // Digits are lowercase with two digits per byte. For example, 0x0A 0xBC becomes
                // "0abc".
                string s = Convert.ToString(Bytes[i], 16);
                while (s.Length < 2) s = "0" + s;
                str += s;
            } 
            return str;
        }

        /// <summary>
        /// Give the right timeout according to the number of repeaters
        /// </summary>
        public static int GetRouteTimeout(string[] route)
        {
            // The base is 6000 plus 4000 per non-empty route entry. For example, two repeaters
            // give 6000 + 2 × 4000 = 14000. Null or empty entries add nothing.
            int TIME_OUT = 6000;
            if (route != null)
            {
                for (int i = 0; i < route.Length; i++)
                {
                    if (!StringIsNullOrEmpty(route[i]))
                        TIME_OUT += 4000;
                }
            }
            return TIME_OUT;
        }
        #endregion // utilities
    }
}
