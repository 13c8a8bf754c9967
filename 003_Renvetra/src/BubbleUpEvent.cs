using System;
using System.Net.Sockets;
using WPCS;
using System.Runtime.InteropServices;

namespace Renvetra
{
	#region IBubbleUpEvent

	/// <summary>
	/// interface définissant l'objet "trame remontée"
	/// <para>les trames remontées captées par le concentrateur sont envoyées sous forme d'objet BubbleUpEvent</para>
	/// <para>l'application peut traiter directement les trames remontées à l'aide de cet objet</para>
	/// <para>les informations longues ou complexes énivrées dans les trames sont exposées en propriétées en spécifiant la signification</para>
	/// </summary>
	[Guid("4D1E67A0-32E2-4a6d-B4FE-6A85EF82B090"),ComVisible(false)]
	public interface IBubbleUpEvent
	{
    /// <summary>
    /// Sensor address of the sensor that has sent the bubble up frame
    /// </summary>
    string SensorAddress { get; }
    /// <summary>
    /// Data value of the bubble up frame
    /// </summary>
    string Data { get; }
	}

	#endregion

	//------------------------------------------------------------------------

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
