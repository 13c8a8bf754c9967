/*
 * Holds the byte values that frame and name the messages exchanged with a radio module: BSC
 * control bytes, request function codes sent to the module, response codes it returns, and
 * product-family codes as two-character hexadecimal strings.
 */
using System;

namespace Renvetra
{
    /// <summary>
    /// STX, ETX, ACK and NACK hold the standard ASCII control-code values for start of text, end of
    /// text, acknowledge and negative acknowledge.
    /// </summary>
    struct BSC
    {
        public static Byte STX = 0x02;
        public static Byte ETX = 0x03;
        public static Byte ACK = 0x06;
        public static Byte NACK = 0x15;
        public static Byte RETRY = 0x01;
    }

    #region Fonctions REQUEST envoyees au module radio
    struct REQ
    {
        public static Byte SEND_FRAME = 0x20;

        public static Byte SEND_MESSAGE = 0x22;
        
        public static Byte SEND_POLLING = 0x26;
        
        public static Byte Send_Broadcast = 0x28;
        
        public static Byte Receive_Broadcast = 0x34;

        public static Byte RECEIVED_FRAME = 0x30;

        public static Byte RECEIVED_FRAME_POLLING = 0x32;

        public static Byte WRITE_RADIO_PARAM = 0x40;
        
        public static Byte READ_RADIO_PARAM = 0x50;
        
        public static Byte FIRMWARE_VERSION = 0xA0;
        
        public static Byte MODE_TEST = 0xB0;

        /// <summary>
        /// Same value as SEND_FRAME, so a function byte of 0x20 alone cannot tell the two requests
        /// apart.
        /// </summary>
        public static Byte SEND_MULTIFRAME = 0x20;

        public static Byte RECEIVED_MULTIFRAME = 0x36;

        public static Byte SEND_SERVICE = 0x80;
    }
    #endregion
    #region Fonctions RESPONSE envoyees par le module radio
    /// <summary>
    /// Most responses are the request code plus one, e.g. WRITE_RADIO_PARAM 0x40 is answered by
    /// 0x41; Receive_Broadcast keeps 0x34 in both directions.
    /// </summary>
    struct RES
    {
        public static Byte SEND_FRAME = 0x21;

        public static Byte Receive_Broadcast = 0x34;

        public static Byte WRITE_RADIO_PARAM = 0x41;

        public static Byte READ_RADIO_PARAM = 0x51;

        public static Byte FIRMWARE_VERSION = 0xA1;

        public static Byte SEND_MULTIFRAME = 0x21;

        public static Byte SEND_SERVICE = 0x81;

        public static Byte SERVICE_RESPONSE = 0x82;

    }
    #endregion
    #region code Familles produits
    /// <summary>
    /// Family codes are uppercase two-digit hexadecimal pairs, for example "1B" for WavePortUSB.
    /// </summary>
    struct Famille
    {
        public static string IsXPortUSB = "10";
        public static string IsXPortRS232 = "0A";
        public static string IsXPort500RS232 = "0C";
        public static string WavePortUSB = "1B";
        public static string WavePortRS232 = "12";
        public static string WavePort500RS232 = "18";
        public static string WavePortBBande = "11";
        public static string WavePortUSA_RS232 = "2E";
        public static string WavePortUSA_TTL = "2F";
        public static string WavePortUSA_USB = "31";
    }
    #endregion
}
