/*
 * Declares the COM-visible contract for a component that talks to addressed modules through an
 * IWavePort. It covers serial setup and connection, network-table and alarm-route commands,
 * E2PROM, error-table and RSSI reads, and parameter reads and writes. Most calls return a bool for
 * success and report failure text through an error string. Methods taking string arrays are
 * marshaled as SafeArrays, and each has a VB6 twin that passes the same data as single strings.
 */
namespace Renvetra
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// This fixed GUID identifies the interface to COM clients, so changing it breaks clients
	/// already bound to it.
	/// </summary>
	[Guid("0E97C2C7-5E60-4fd0-A366-C616CFBCE09F")]
	public interface IWaveCell
	{
		// Functions in "Init" group
		bool Init(short baudrate, short dataBits, short parity, short stopbit, int dcbMask);
		/// <summary>
		/// This overload attaches to an existing port using configuration text and reports success.
		/// </summary>
		bool Connect(IWavePort thisLan, string configXml);
		/// <summary>
		/// This overload returns the port itself, built from a directory and a port name.
		/// </summary>
		IWavePort Connect(string curDirectory, string comName);
		void Close();
		
		

		// Functions in "Command" group
		bool AddModule(string address, string module1Address, string module1Id, string module1Path, string module2Address, string module2Id, string module2Path, ref string error);
		bool EraseNetworkTable(string address, ref string error);
		bool GetFirmware(string address, ref string firmwareVersion, ref string error);
		bool RemoveModule(string address, string module1Address, string module2Address, ref string error);
		/// <summary>
		/// The status array is an out SafeArray, filled by the implementation for the caller.
		/// </summary>
		bool SetAlarmRelayRoute(string address, [In, MarshalAs(UnmanagedType.SafeArray)]string[] ModuleAddresses, string CommonPath, [In, MarshalAs(UnmanagedType.SafeArray)]string[] ModuleAlarmModeValues, [Out, MarshalAs(UnmanagedType.SafeArray)]out string[] ModuleAlarmModeStatus, ref string error);
		bool SetAlarmRelayRouteVB6(string address, string ModuleAddresses, string CommonPath, string ModuleAlarmModeValues, out string ModuleAlarmModeStatus, ref string error);
		
		bool SetNbRetry(int nbRetry);

		bool SetCallInterval(int nbMilliseconds);

		void SetLog(bool bSet);

		bool GetLog();

		
		#region Functions in "E2PROM" group
		bool ReadE2PROM(string address, int E2PROMNumber, string startAddress, int byteCount,ref string data, ref string error);
		bool ReadErrorTable(string address, [Out, MarshalAs(UnmanagedType.SafeArray)]out string[] counters, ref string error);
		bool ReadErrorTableVB6(string address, out string counters, ref string error);
		
		/// <summary>
		/// The RSSI array is passed in and out, and error is out rather than ref here, so every
		/// return path must assign it.
		/// </summary>
		bool ReadRSSI(string address, [In, MarshalAs(UnmanagedType.SafeArray)]string[] ModuleAddresses, string CommonPath, [In, Out, MarshalAs(UnmanagedType.SafeArray)]ref string[] ModuleRSSIValues, out string error);
		bool ReadRSSIVB6(string address, string ModuleAddresses, string CommonPath, ref string ModuleRSSIValues, out string error);
		bool WriteE2PROM(string address, int E2PROMNumber, string startAddress, int bytesCount, ref string data, ref string error);
		#endregion

		#region Functions in "Init" group
		bool ReadParameters(string address, out string SIMCardTelNumber, out string PINCode, [Out, MarshalAs(UnmanagedType.SafeArray)]out string[] authorizedCallers, out string uplinkAndSms, out string alertTelNumber, ref string error);
		bool ReadParametersVB6(string address, out string SIMCardTelNumber, out string PINCode, out string authorizedCallers, out string uplinkAndSms, out string alertTelNumber, ref string error);
		bool WriteParameters(string address, string SIMCardTelNumber, string PINCode, [ In, MarshalAs(UnmanagedType.SafeArray)]ref String[] AuthorizedCallers, string uplinkAndSms, string alertTelNumber, ref string error);
		bool WriteParametersVB6(string address, string SIMCardTelNumber, string PINCode, ref string AuthorizedCallers, string uplinkAndSms, string alertTelNumber, ref string error);
		#endregion
	}
}
