using System;
using System.Runtime.InteropServices;

namespace Renvetra
{
    #region ISDPEvent

    #region ISDPEvent definition
    [Guid("13505D52-1F43-4744-BAD9-48DE800C19DA")]
    public interface ISDPEvent
    {
        /// <summary>
        /// Every SDP event interface begins with these two members.
        /// </summary>
        string GetData(out string xml);
        int GetTransactionID();
    }
    #endregion
    #endregion
}
