using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Renvetra
{
	#region Header
	[GuidAttribute("0E29C787-6B2A-4f3c-9C9A-7F8C3549F0AA")]
	public class Header : IHeader
	{
		public Profile profile;
		public OperatingMode operatingMode;
		public ApplicationStatus applicationStatus;
		public LeakageDetectionStatus leakageDetectionStatus;
		public RTC currentRTC;
		public readonly byte QoS;
		public readonly ushort LifeCounter = 0;
		byte[] data;

		/// <summary>
		/// Frame layout: profile, two bytes operating mode, application status, leak status, seven
		/// RTC bytes from offset 5, QoS at 12, big-endian life counter at 13 to 14, then eight
		/// profile-specific bytes from 15. The frame must hold at least 23 bytes.
		/// </summary>
		public Header(byte[] frame)
		{
			profile = new Profile(frame[0]);
			if (profile.Value == eProfile.Encoder)
			{
				operatingMode = new OperatingModeEncoder(new byte[2] { frame[1], frame[2] });
				applicationStatus = new ApplicationStatusEncoder(frame[3]);
				leakageDetectionStatus = new LeakageDetectionStatusEncoder(frame[4]);
			}
			else
			{
				operatingMode = new OperatingModePulse(new byte[2] { frame[1], frame[2] });
				applicationStatus = new ApplicationStatusPulse(frame[3]);
				leakageDetectionStatus = new LeakageDetectionStatusPulse(frame[4]);
			}

			byte[] data = new byte[7];
			Array.Copy(frame, 5, data, 0, 7);
			// A bad clock must not stop decoding the rest of the header, so currentRTC stays null
			// when the RTC bytes fail to parse.
			try
			{
				currentRTC = new RTC(data);
			}
			catch
			{
			}

			QoS = frame[12];
			LifeCounter = (ushort)((frame[13] << 8) + frame[14]);
			this.data = new byte[8];
			Array.Copy(frame, 15, this.data, 0, 8);
		}


		/// <summary>
		/// Method used to get volume per pulse
		/// </summary>
		/// <param name="port">Port must be 0 to 3</param>
		/// <param name="Unit">MeterMode of volume unit</param>
		/// <param name="PulseValue">Pulse value</param>
		/// <param name="error">error</param>
		/// <returns>true if success</returns>
		public bool GetPulseValue(byte port, out eVolumeUnit Unit, out byte PulseValue, out string error)
		{
			error = null;
			Unit = eVolumeUnit.CubicMeters;
			PulseValue = 0;
			try
			{
				if (profile.Value.Equals(eProfile.Encoder))
					throw new Exception("Encoder profile");

				if (port > 3)
					throw new Exception("Invalid port parameter. Range is 0-3");

				// Bytes 0 to 3 of the trailing block hold one byte per port: pulse value in bits 0
				// to 1 and unit in bits 4 to 7; e.g. 0x12 gives pulse value 2 and unit 1.
				byte b = data[port];

				PulseValue = (byte)(b & 0x3);
				Unit = (eVolumeUnit)(b >> 4);
				return true;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			return false;
		}

		/// <summary>
		/// Provides the pulse meter model corresponding to the designated port
		/// </summary>
		/// <param name="port">Port must be 0 to 1</param>
		/// <param name="MeterModel">User defined pulse meter model value</param>
		/// <param name="error">error</param>
		/// <returns>true if success</returns>
		public bool GetPulseMeterModel(byte port, out byte MeterModel, out string error)
		{
			error = null;
			MeterModel = 0;
			try
			{
				if (profile.Value.Equals(eProfile.Encoder))
					throw new Exception("Encoder profile");

				if (port > 1)
					throw new Exception("Invalid port parameter. Range is 0-1");

				// Meter models follow the four per-port pulse bytes, at offsets 4 and 5.
				MeterModel = data[port + 4];

				return true;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			return false;
		}

		/// <summary>
		/// Provides the model configured in EEPROM for each port
		/// If this value is different from the model, this means that an appropriate model is automatically detected.
		/// </summary>
		/// <param name="port">Port must be 0 to 1</param>
		/// <param name="Unit">Unit number corresponding to the designated port</param>
		/// <param name="Model">Model number corresponding to the designated port</param>
		/// <param name="error">error</param>
		/// <returns>true if success</returns>
		public bool GetEncoderProfile(byte port, out ushort Unit, out ushort Model, out string error)
		{
			error = null;

			Unit = 0;
			Model = 0;

			// Ports are limited to 0 and 1 because each port takes four bytes of the eight-byte
			// block.
			if (port > 1)
			{
				error = "Invalid port parameter. Range is 0-1";
				return false;
			}

			byte[] u = new byte[2];
			byte[] m = new byte[2];

			Array.Copy(data, port * 4, u, 0, 2);
			Array.Copy(data, 2 + (port * 4), m, 0, 2);

			// Unit is big-endian, while Model puts the first byte in the hundreds; e.g. bytes 3
			// and 7 give model 307.
			Unit = (ushort)(u[0] * 256 + u[1]);
			Model = (ushort)(m[0] * 100 + m[1]);

			return true;
		}
	}
	#endregion
}
