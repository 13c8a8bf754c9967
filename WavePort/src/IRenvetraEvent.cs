/*
 * Declares an event contract with a fixed COM interface identifier, whose getters return an
 * event's fields mostly as strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region IRenvetraEvent

    #region IRenvetraEvent definition
    // interface IRenvetraEvent
    [Guid("D34F06BA-29EB-4307-8EC5-268586DE89C7")]
    public interface IRenvetraEvent
    {
        string GetAddress();
        string GetStatus();
        string GetTime();
        /// <summary>
        /// Day of week is the one numeric getter, returned as Int16.
        /// </summary>
        Int16 GetDayOfWeek();
        string GetValue();
        string GetSensorType();
        string GetSensor();
    }
    #endregion
    #endregion

}
