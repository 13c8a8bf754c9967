using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPUnpairing

    #region ISDPUnpairing definition
    [Guid("976436DE-9774-41a9-9624-FF02736DA2DF")]
    public interface ISDPUnpairing
    {
        string GetData(out string xml);
        int GetTransactionID();
        /// <summary>
        /// Reason is given twice, as the code sReason and the text strReason.
        /// </summary>
        void GetParameters(out string terminalDevice, out string unpairingDevice, out bool accepted, out Int16 sReason, out string strReason);
        string GetRoute();
    }
    #endregion
    #endregion
}
