using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPSearch

    #region ISDPSearch definition

    [Guid("9BE5FE46-DCC8-4b38-ABEC-3F87999C8F35")]
    public interface ISDPSearch
    {
        string GetData(out string xml);
        int GetTransactionID();
        /// <summary>
        /// status tells whether the searched device was found; rootDevice and classOfRootDevice
        /// describe the device that answered.
        /// </summary>
        void GetParameters(out string terminalDevice, out bool status, out string rootDevice,
                                         out string classOfRootDevice,
                                         out Int16 linkQoSRssi, out Int16 linkQoSBi, out Int16 linkQoSCount);
                                 
        string GetRoute();
    }
    #endregion
    #endregion

}
