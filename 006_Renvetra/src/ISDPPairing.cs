using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPPairing

    #region ISDPPairing definition

    //this SDP event is for pairing a new object
    [Guid("BDC19B70-D75C-4080-837E-13B4040250A7")]
    public interface ISDPPairing
    {
        string GetData(out string xml);
        int GetTransactionID();
        /// <summary>
        /// Link quality comes as three Int16 values: RSSI, Bi and count.
        /// </summary>
        void GetParameters(out string terminalDevice, out string pairingDevice, out string terminalClassOfDevice, out Int16 productCode, out string userFriendlyProductCode, out Int16 LinkQoSRssi, out Int16 linkQoSBi, out Int16 linkQosCount);
        /// <summary>
        /// Route of the paired device as a string.
        /// </summary>
        string GetRoute();
    }
    #endregion
    #endregion
}
