using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPInit
    #region ISDPInit definition
    [Guid("5A976A18-705D-4688-A44C-ADB57568D974")]
    public interface ISDPInit
    {
        string GetData(out string xml);
        int GetTransactionID();
        /// <summary>
        /// Reports whether the initialisation request was answered positively.
        /// </summary>
        bool GetResponse();
    }
    #endregion
    #endregion

}
