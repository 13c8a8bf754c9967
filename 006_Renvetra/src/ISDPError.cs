using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPError

    #region ISDPError definition
    [Guid("8A1C0B5E-2487-424c-ACA6-864FE95601A8")]
    public interface ISDPError
    {
        string GetData(out string xml);
        int GetTransactionID();
        /// <summary>
        /// Returns the error code, with its description in text.
        /// </summary>
        int GetError(out string text);
    }
    #endregion
    #endregion

}
