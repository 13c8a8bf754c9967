/*
 * Represents the leak alarm byte as low and high threshold flags per port. The base class, built
 * only through its subclasses, holds ports A and B and tags each instance with parameter ID 0x02.
 * The pulse variant adds ports C and D and maps all eight bits, while the encoder variant maps
 * only the low four. In each variant the internal byte constructor and GetBytes share one bit
 * layout, so a pulse byte decodes and re-encodes to the same value.
 */
using System.Runtime.InteropServices;

namespace Renvetra
{	
	#region Leakage
	[GuidAttribute("A6209E83-2EE7-4b20-8A55-F364390F8F83")]
	public class LeakageDetectionStatus : ControlByte, ILeakageDetectionStatus
	{
		/// <summary>
		/// Hidden from property grids, and shared by both subclasses because the protected
		/// constructor is the only way to build the base.
		/// </summary>
		[System.ComponentModel.BrowsableAttribute(false)]
		static public readonly byte parameterID = 0x02;

		protected LeakageDetectionStatus()
			: base()
		{
			// Both subclass constructors chain here through base(), so every instance carries this
			// ID whatever its byte form.
			m_ID = LeakageDetectionStatus.parameterID;
		}

		private bool _HighThresholdA = false;

		[System.ComponentModel.DescriptionAttribute("HighThreshold (Extreme leak)")]
		[System.ComponentModel.CategoryAttribute("Leakage detection status port A")]
		public bool HighThresholdA
		{
			get { return this._HighThresholdA; }
			set { this._HighThresholdA = value; }
		}

		private bool _LowThresholdA = false;

		[System.ComponentModel.DescriptionAttribute("LowThreshold (Residual leak)")]
		[System.ComponentModel.CategoryAttribute("Leakage detection status port A")]
		public bool LowThresholdA
		{
			get { return this._LowThresholdA; }
			set { this._LowThresholdA = value; }
		}

		private bool _HighThresholdB = false;

		[System.ComponentModel.DescriptionAttribute("HighThreshold (Extreme leak)")]
		[System.ComponentModel.CategoryAttribute("Leakage detection status port B")]
		public bool HighThresholdB
		{
			get { return this._HighThresholdB; }
			set { this._HighThresholdB = value; }
		}

		private bool _LowThresholdB = false;

		[System.ComponentModel.DescriptionAttribute("LowThreshold (Residual leak)")]
		[System.ComponentModel.CategoryAttribute("Leakage detection status port B")]
		public bool LowThresholdB
		{
			get { return this._LowThresholdB; }
			set { this._LowThresholdB = value; }
		}

		/// <summary>
		/// Returns false for both subclasses, since neither of them overrides it.
		/// </summary>
		public override bool IsReadonly
		{
			get { return false; }
		}

	}

	[GuidAttribute("EEC9D0F3-C897-4ce3-9A5B-3D5733F52CEE")]
	public class LeakageDetectionStatusPulse : LeakageDetectionStatus, ILeakageDetectionStatusPulse
	{
		public LeakageDetectionStatusPulse()
			: base()
		{
		}

		/// <summary>
		/// Layout per port k, with A=0 to D=3: bit 2k is the low threshold and bit 2k+1 is the high
		/// threshold. Example: 0x26 sets HighThresholdA (bit 1), LowThresholdB (bit 2) and
		/// HighThresholdC (bit 5).
		/// </summary>
		internal LeakageDetectionStatusPulse(byte data)
			: base()
		{
			LowThresholdA = (0 == (data & (1 << 0))) ? false : true;
			HighThresholdA = (0 == (data & (1 << 1))) ? false : true;
			LowThresholdB = (0 == (data & (1 << 2))) ? false : true;
			HighThresholdB = (0 == (data & (1 << 3))) ? false : true;
			LowThresholdC = (0 == (data & (1 << 4))) ? false : true;
			HighThresholdC = (0 == (data & (1 << 5))) ? false : true;
			LowThresholdD = (0 == (data & (1 << 6))) ? false : true;
			HighThresholdD = (0 == (data & (1 << 7))) ? false : true;
		}

		private bool _HighThresholdC = false;

		[System.ComponentModel.DescriptionAttribute("HighThreshold (Extreme leak)")]
		[System.ComponentModel.CategoryAttribute("Pulse port C")]
		public bool HighThresholdC
		{
			get { return this._HighThresholdC; }
			set { this._HighThresholdC = value; }
		}

		private bool _LowThresholdC = false;

		[System.ComponentModel.DescriptionAttribute("LowThreshold (Residual leak)")]
		[System.ComponentModel.CategoryAttribute("Pulse port C")]
		public bool LowThresholdC
		{
			get { return this._LowThresholdC; }
			set { this._LowThresholdC = value; }
		}

		private bool _HighThresholdD = false;

		[System.ComponentModel.DescriptionAttribute("HighThreshold (Extreme leak)")]
		[System.ComponentModel.CategoryAttribute("Pulse port D")]
		public bool HighThresholdD
		{
			get { return this._HighThresholdD; }
			set { this._HighThresholdD = value; }
		}

		private bool _LowThresholdD = false;

		[System.ComponentModel.DescriptionAttribute("LowThreshold (Residual leak)")]
		[System.ComponentModel.CategoryAttribute("Pulse port D")]
		public bool LowThresholdD
		{
			get { return this._LowThresholdD; }
			set { this._LowThresholdD = value; }
		}

		/// <summary>
		/// Rebuilds the byte with the same layout as the constructor. Each flag owns its own bit,
		/// so the additions never carry and act as a bitwise OR. With only LowThresholdA and
		/// HighThresholdD set, the result is 0x81.
		/// </summary>
		public override byte[] GetBytes()
		{
			byte[] data = new byte[1];

			data[0] = 0;

			if (LowThresholdA)
				data[0] += (1 << 0);

			if (HighThresholdA)
				data[0] += (1 << 1);

			if (LowThresholdB)
				data[0] += (1 << 2);

			if (HighThresholdB)
				data[0] += (1 << 3);

			if (LowThresholdC)
				data[0] += (1 << 4);

			if (HighThresholdC)
				data[0] += (1 << 5);

			if (LowThresholdD)
				data[0] += (1 << 6);

			if (HighThresholdD)
				data[0] += (1 << 7);

			return data;
		}
	}

	[GuidAttribute("91D4FFED-EDA9-461b-AF87-38E9832800F3")]
	public class LeakageDetectionStatusEncoder : LeakageDetectionStatus, ILeakageDetectionStatusEncoder
	{
		public LeakageDetectionStatusEncoder()
			: base()
		{
		}
		
		/// <summary>
		/// Only bits 0-3 are read and bits 4-7 of the input are ignored, so 0xF5 sets just
		/// LowThresholdA and LowThresholdB.
		/// </summary>
		internal LeakageDetectionStatusEncoder(byte data)
			: base()
		{
			LowThresholdA = (0 == (data & (1 << 0))) ? false : true;
			HighThresholdA = (0 == (data & (1 << 1))) ? false : true;
			LowThresholdB = (0 == (data & (1 << 2))) ? false : true;
			HighThresholdB = (0 == (data & (1 << 3))) ? false : true;
		}

		/// <summary>
		/// Writes bits 0-3 only, so the upper nibble is always zero; decoding 0xF5 and then calling
		/// this returns 0x05.
		/// </summary>
		public override byte[] GetBytes()
		{
			byte[] data = new byte[1];

			data[0] = 0;

			if (LowThresholdA)
				data[0] += (1 << 0);

			if (HighThresholdA)
				data[0] += (1 << 1);

			if (LowThresholdB)
				data[0] += (1 << 2);

			if (HighThresholdB)
				data[0] += (1 << 3);

			return data;
		}

	}
	#endregion
	
}
