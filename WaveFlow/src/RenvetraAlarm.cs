/*
 * Base for alarm objects: holds the alarm packet as a hex string, records the local time the
 * object was created, and reads the sender's address from the packet.
 */
namespace Renvetra
{
	using System;
	using Renvetra;

	public abstract class RenvetraAlarm
	{
		#region Public members

		internal virtual bool Valid
		{
			get
			{
				return false;
			}
		}


		public string Packet
		{
			get
			{
				return Data;
			}
			set
			{
				Data = value;
			}
		}

		/// <summary>
		/// Characters 2 to 13 of the packet, or an empty string when the packet is null or shorter
		/// than 14 characters.
		/// </summary>
		public virtual string SensorAddress
		{
			get
			{
				if (Data == null)
					return "";
				
				if (14 <= Data.Length)
					return Data.Substring(2, 12);
				else
					return "";
			}
		}


		public virtual DateTime DateTime
		{
			get
			{
				return m_time;
			}
		}
		#endregion

		#region Protected members
		protected string	Data = null;
		
		private	DateTime	m_time = DateTime.Now;
		#endregion
	}


}
