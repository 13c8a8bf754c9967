/*
 * Holds one TOU bucket record taken from a reply frame: a current reading followed by six
 * totalizers, seven big-endian 32-bit values (28 bytes) read from the given offset.
 */
namespace Renvetra
{
	using System.ComponentModel;
	using System.Runtime.InteropServices;

	[GuidAttribute("6E54F5B3-6ECE-4783-A3EA-53F2FB3463EA")]
	public class Totalizer : ITotalizer
	{
		private uint		m_Current;
		private uint[]		m_Totalizers;

		/// <summary>
		/// The frame needs 28 bytes from offset, because GetUInt moves offset on by four for each
		/// value; ToString later joins the seven values with commas, e.g. "5,1,2,3,4,0,0".
		/// </summary>
		internal Totalizer(byte[] frame, int offset)
		{
			m_Current = WaveFlowRTM.GetUInt(frame, ref offset);
			m_Totalizers = new uint[6];

			for (int i = 0; i <6; i++)
				m_Totalizers[i] = WaveFlowRTM.GetUInt(frame, ref offset);
		}

		#region public members (properties & methods)

		/// <summary>
		/// Returns the present reading of the external index
		/// </summary>
		[CategoryAttribute("Totalizer"),
		DescriptionAttribute("Current TOU Buckets reading")]
		public uint CurrentReading
		{
			get
			{ 
				return m_Current;
			}
		}

		/// <summary>
		/// Returns an array of uint that represents the values of the totalizers
		/// </summary>
		[CategoryAttribute("Totalizer"),
		DescriptionAttribute("TOU Buckets totalizers")]
		public uint[] Totalizers
		{
			get
			{ 
				return m_Totalizers;
			}
		}

		public override string ToString()
		{
			string s = m_Current.ToString();

			for (int i = 0; i < m_Totalizers.Length; i++)
				s += "," + m_Totalizers[i].ToString() ;
			return s;
		}
		#endregion
	}
}
