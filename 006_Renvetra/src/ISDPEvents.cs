namespace Renvetra
{
    public interface ISDPEvent
    {
        int     GetTransactionID();
        string  GetData( out string xml);
        string  InnerXml  {get;}
    }

    public interface ISDPChange : ISDPEvent
    {
        bool GetChangeAccepted();
        short GetChangeReason(out string text);
        string GetReason {get;}
    }

    public interface ISDPError: ISDPEvent
    {
        int  GetError(out string text);
    }

    public interface ISDPInit: ISDPEvent
    {
        bool GetResponse();
    }

    public interface ISDPPairing: ISDPEvent
    {
        void GetParameters( out string terminalDevice, out string pairingDevice, out string terminalClassOfDevice,
            out short productCode, out string userFriendlyProductCode, out short linkQoSRssi,
            out short linkQoSBi, out short linkQoSCount
            );
        string GetRoute();
    }

    public interface ISDPSearch : ISDPEvent
    {
        void GetParameters( out string terminalDevice, out bool status, out string rootDevice, out string classOfRootDevice,
            out short linkQoSRssi, out short linkQoSBi, out short linkQoSCount);
        string GetRoute();
    }

    public interface ISDPUnpairing : ISDPEvent
    {
        void GetParameters( out string terminalDevice, out string unpairingDevice, out bool accepted, out short sReason, out string strReason);
        string GetRoute();
    }

}
