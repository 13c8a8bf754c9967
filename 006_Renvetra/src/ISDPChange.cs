using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPChange

    #region ISDPChange definition

    // this SDP event is for changing a remote
    [Guid("A91CE733-DB01-4002-9B47-80CC4A901B9A")]
    public interface ISDPChange
    {
        /// <summary>
        /// Returns the event data; out xml gives it as XML too.
        /// </summary>
        string GetData(out string xml);
        int GetTransactionID();
        bool GetChangeAccepted();
        /// <summary>
        /// Numeric reason code; out text gives its readable form.
        /// </summary>
        Int16 GetChangeReason(out string text);
    }
    #endregion

    #endregion
}
