/*
 * Decodes a datalogging settings block: the parameterless constructor leaves the field defaults,
 * and the byte-array constructor replaces every value from a buffer of at least seven bytes, with
 * bytes 0-4 as single settings and bytes 5-6 as the record count.
 */
using System.Runtime.InteropServices;

namespace Renvetra
{
	[GuidAttribute("6F303728-200F-408b-B23D-AD609CF91BCC")]
	public class DataloggingParams : IDataloggingParams
	{
		public readonly byte ReadingSamplingPeriod = 11;
		public readonly byte SamplingActivationType = 1;
		public readonly byte MeasurementPeriod = 1;
		public readonly byte DayOfWeekOrMonth = 1;
		public readonly byte HourOfMeasurement = 8;

		internal DataloggingParams()
		{
		}

		ushort m_NumberOfRecords = 0;

		[System.ComponentModel.DescriptionAttribute("Number of records in the datalogging table")]
		[System.ComponentModel.CategoryAttribute("Datalogging Parameters")]
		public ushort NumberOfRecords
		{
			get { return this.m_NumberOfRecords; }
		}

		internal DataloggingParams(byte[] data)
		{
			ReadingSamplingPeriod = data[0];
			SamplingActivationType = data[1];
			MeasurementPeriod = data[2];
			DayOfWeekOrMonth = data[3];
			HourOfMeasurement = data[4];
			// High byte first: bytes 0x01, 0x2C give 300 records.
			m_NumberOfRecords = (ushort)((data[5] << 8) + data[6]);
		}
	}
}
