using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Renvetra
{
	#region BubbleUpEvent


	/// <summary>
	/// Event sent when a bubble up frame is received
	/// </summary>
	[Guid("6E99F01E-E353-4939-915F-E76E8D22CE38")]
	public class BubbleUpEvent : IBubbleUpEvent
	{
		//delegate that must be implemented in the WavePort class
		public delegate void EventHandler(WavePort Sender, BubbleUpEvent WaveEvent);

		//Date of the bubble up frame reception
		protected DateTime m_Time = DateTime.Now;
    //Data
    protected string Data   = null;

    internal BubbleUpEvent(string frame)
		{
      // The frame is stored as given. Null is accepted, and ToString then returns null.
      Data = frame;
		}

    #region IBubbleUpEvent Membres

    /// <summary>
    /// Data frame
    /// </summary>
    internal string Packet {
      get { return Data; }
      set { Data = value; }
    }

    /// <summary>
    /// Text of Bubble Up Event
    /// </summary>
    /// <returns>The data value of the frame</returns>
		public override string ToString()
		{
			return Packet;
		}

		/// <summary>
		/// returns the sensor uniquer identifier of the sensor that has generated the bubble up event
		/// </summary>
		public string SensorAddress
		{
      // Characters 2 through 13 of the frame are taken as the sensor address, so a frame needs at
      // least 14 characters. A null or shorter frame yields an empty string rather than throwing.
      // For a 14-character frame, Substring(2, 12) returns everything after the first two
      // characters.
      get { return (Data != null && 14 <= Data.Length ? Data.Substring(2, 12) : ""); }
		}

		/// <summary>
		/// Date et heure de l'opération (timestamp system .net)
		/// </summary>
		public DateTime DateTime
		{
      // This is the construction time of the event object, set by the field initializer, not a
      // time carried inside the frame.
      get { return m_Time; }
		}

    #endregion
  }

	#endregion
}
