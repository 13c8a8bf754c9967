/*
 * Carries one event to listeners in one of two shapes: a decoded reading (address, status, time,
 * day of week, value, type, sensor) or a raw event code with its frame bytes. Each constructor
 * fills only its own fields. The other shape's fields keep their defaults: null strings,
 * DateTime's default, code 0 and a null buffer. The Get methods return the same fields as the
 * properties.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// Fixes the class's COM identity for interop callers.
    /// </summary>
    [GuidAttribute("E35480BC-CC39-477d-96E7-F4200527F55B")]
    public  class RenvetraEvent : EventArgs, IRenvetraEvent
    {
        
        private string m_address = null;
        private string m_status = null;
        private DateTime m_time;
        private short m_dayofweek;
        private string m_strValue = null;
        private string m_strType = null;
        private string m_sensor = null;
        private byte m_codeEvent = 0;
        /// <summary>
        /// Keeps the array passed in, not a copy, so later changes by the caller show through.
        /// </summary>
        private byte[] m_buffer;
        public byte codeEvent { get { return m_codeEvent; } }
        public byte[] buffer { get { return m_buffer; } }
        public  RenvetraEvent(string address, string status, DateTime time, short dayofweek,string strValue,string strType,string sensor )
        {
            m_address = address;
            m_status = status;
            m_time = time;
            m_dayofweek = dayofweek;
            m_strValue = strValue;
            m_strType = strType;
            m_sensor = sensor;
        }
        internal RenvetraEvent(byte eventCode, byte[] frame)
        {
            m_codeEvent = eventCode;
            m_buffer = frame;
        }
        public string address { get { return m_address; } }
        public string status { get { return m_status; } }
        public DateTime time { get { return m_time; } }
        public short dayofweek { get { return m_dayofweek; } }
        public string strValue { get { return m_strValue; } }
        public string sensorType { get { return m_strType; } }
        public string sensorName { get { return m_sensor; } }
        public string GetAddress() { return m_address; }
        public string GetStatus() { return m_status; }
        /// <summary>
        /// Puts the day first and uses a 24-hour clock; the slashes become the current culture's
        /// date separator.
        /// </summary>
        public string GetTime() { return m_time.ToString("dd/MM/yyyy HH:mm"); }
        public short GetDayOfWeek() { return m_dayofweek; }
        public string GetValue() { return m_strValue; }
        public string GetSensorType() { return m_strType; }
        public string GetSensor() { return m_sensor; } 
    }
}
