/*
 * Holds one write-enable flag for each register index A to D and packs the flags into a mask byte
 * for use inside the assembly.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Renvetra
{
	[GuidAttribute("7860A1EE-0B1E-405e-856F-E705A761732F")]
	public class PulseWritingType : IPulseWritingType
	{

		/// <summary>
		/// Indexes 0 to 3 map to PortA through PortD, and the array is fixed at four entries.
		/// </summary>
		bool[] _Port = new bool[4] { false, false, false, false };

		[System.ComponentModel.DescriptionAttribute("Used to Write register index A in the module")]
		[System.ComponentModel.CategoryAttribute("Writing type")]
		public bool PortA
		{
			get { return _Port[0]; }
			set { _Port[0] = value; }
		}

		[System.ComponentModel.DescriptionAttribute("Used to Write register index B in the module")]
		[System.ComponentModel.CategoryAttribute("Writing type")]
		public bool PortB
		{
			get { return _Port[1]; }
			set { _Port[1] = value; }
		}

		[System.ComponentModel.DescriptionAttribute("Used to Write register index C in the module")]
		[System.ComponentModel.CategoryAttribute("Writing type")]
		public bool PortC
		{
			get { return _Port[2]; }
			set { _Port[2] = value; }
		}

		[System.ComponentModel.DescriptionAttribute("Used to Write register index D in the module")]
		[System.ComponentModel.CategoryAttribute("Writing type")]
		public bool PortD
		{
			get { return _Port[3]; }
			set { _Port[3] = value; }
		}

		/// <summary>
		/// Port n adds 2^n, which fills bits 0-3 and always leaves the upper four bits zero; PortA
		/// and PortC set give 1 + 4 = 0x05, and all four set give 0x0F.
		/// </summary>
		internal byte GetByte()
		{
			byte mask = 0;

			if (_Port[0])
				mask = (byte)(mask + 1);
			if (_Port[1])
				mask = (byte)(mask + 2);
			if (_Port[2])
				mask = (byte)(mask + 4);
			if (_Port[3])
				mask = (byte)(mask + 8);

			return mask;
		}

	}

}
