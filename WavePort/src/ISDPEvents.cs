/*
 * Declares the interfaces that SDP event objects expose. Each interface carries a fixed Guid for
 * COM interop. All of them share the transaction ID, raw data and XML members of ISDPEvent, and
 * each derived interface adds the fields of one event kind: change, error, init, pairing, search
 * or unpairing. The classes in SDPEvents.cs implement them.
 */
using System.Runtime.InteropServices;

namespace Renvetra
{
    /// <summary>
    /// The Guid attribute fixes the identity that COM sees for this interface, so changing it
    /// changes that identity.
    /// </summary>
    [Guid("13505D52-1F43-4744-BAD9-48DE800C19DA")]
    public interface ISDPEvent
    {
        /// <summary>
        /// Every SDP event interface begins with these two members.
        /// </summary>
        int     GetTransactionID();
        /// <summary>
        /// Returns the event data; out xml gives it as XML too.
        /// </summary>
        string  GetData( out string xml);
        /// <summary>
        /// The same text that GetData hands out through its out parameter.
        /// </summary>
        string  InnerXml  {get;}
    }

    // this SDP event is for changing a remote
    [Guid("A91CE733-DB01-4002-9B47-80CC4A901B9A")]
    public interface ISDPChange : ISDPEvent
    {
        /// <summary>
        /// In the implementation, true exactly when the reason code is zero.
        /// </summary>
        bool GetChangeAccepted();
        /// <summary>
        /// Numeric reason code; out text gives its readable form.
        /// </summary>
        short GetChangeReason(out string text);
        /// <summary>
        /// A property despite its name. It returns the readable text of the reason code.
        /// </summary>
        string GetReason {get;}
    }

    [Guid("8A1C0B5E-2487-424c-ACA6-864FE95601A8")]
    public interface ISDPError: ISDPEvent
    {
        /// <summary>
        /// Returns the error code, with its description in text.
        /// </summary>
        int  GetError(out string text);
    }

    [Guid("5A976A18-705D-4688-A44C-ADB57568D974")]
    public interface ISDPInit: ISDPEvent
    {
        /// <summary>
        /// Reports whether the initialisation request was answered positively.
        /// </summary>
        bool GetResponse();
    }

    //this SDP event is for pairing a new object
    [Guid("BDC19B70-D75C-4080-837E-13B4040250A7")]
    public interface ISDPPairing: ISDPEvent
    {
        /// <summary>
        /// Link quality comes as three Int16 values: RSSI, Bi and count.
        /// </summary>
        void GetParameters( out string terminalDevice, out string pairingDevice, out string terminalClassOfDevice,
            out short productCode, out string userFriendlyProductCode, out short linkQoSRssi,
            out short linkQoSBi, out short linkQoSCount
            );
        /// <summary>
        /// Route of the paired device as a string.
        /// </summary>
        string GetRoute();
    }

    /// <summary>
    /// The search result, with the same link quality fields as pairing.
    /// </summary>
    [Guid("9BE5FE46-DCC8-4b38-ABEC-3F87999C8F35")]
    public interface ISDPSearch : ISDPEvent
    {
        /// <summary>
        /// status tells whether the searched device was found; rootDevice and classOfRootDevice
        /// describe the device that answered.
        /// </summary>
        void GetParameters( out string terminalDevice, out bool status, out string rootDevice, out string classOfRootDevice,
            out short linkQoSRssi, out short linkQoSBi, out short linkQoSCount);
        /// <summary>
        /// In the implementation, the route addresses joined by commas, or null when there are
        /// none.
        /// </summary>
        string GetRoute();
    }

    /// <summary>
    /// The unpairing result. The reason code and its text both come from one stored number.
    /// </summary>
    [Guid("976436DE-9774-41a9-9624-FF02736DA2DF")]
    public interface ISDPUnpairing : ISDPEvent
    {
        /// <summary>
        /// Reason is given twice, as the code sReason and the text strReason.
        /// </summary>
        void GetParameters( out string terminalDevice, out string unpairingDevice, out bool accepted, out short sReason, out string strReason);
        /// <summary>
        /// Comma-separated route addresses, or null when there are none, as in pairing and search.
        /// </summary>
        string GetRoute();
    }

}
