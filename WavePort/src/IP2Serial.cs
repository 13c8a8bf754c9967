/*
 * Carries protocol frames to and from a device over a single TCP socket. A caller opens it with an
 * endpoint, or first parses one through the name setter, then calls Send and Receive. Send adds a
 * 0xFF byte in front of each frame. Receive reads a 3-byte header plus the body length that the
 * header declares, strips the first byte and drops a frame that exactly repeats the previous one.
 * The two methods share state: Receive turns on acknowledgements once it sees a particular frame,
 * and Send reads that flag and also resets the repeat check. Failures never throw to the caller;
 * they set the error text and return false or 0.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Renvetra
{
    /// <summary>
    /// IP2serial class (TCP)
    /// </summary>
    public class IP2Serial : ISerial
    {
        /// <summary>
        /// The only socket. Open replaces it each time and Close never sets it back to null, so
        /// IsOpen depends on Connected alone.
        /// </summary>
        Socket  _Client            = null;
        /// <summary>
        /// Holds the message of the last caught exception. It is never cleared on success, so it
        /// can be older than the last call.
        /// </summary>
        string       _Error        = null;
        IPEndPoint   _IpWavePort;
        /// <summary>
        /// A copy of the last frame Receive accepted, including its first byte. Receive compares
        /// against it to drop an identical repeat, and Send empties it before any frame that is not
        /// an acknowledgement.
        /// </summary>
        byte[]       _LastReceivedPacket = new byte[0];
        /// <summary>
        /// Starts false and is set only by Receive, once, when the fixed 7-byte frame arrives.
        /// Nothing in this class sets it back to false.
        /// </summary>
        bool         _ApplyAcknowledgements = false;

        /// <summary>
        /// Connects synchronously. On failure it returns false and stores the message, while
        /// _Client keeps the new unconnected socket and the endpoint keeps its earlier value.
        /// </summary>
        public bool Open(IPEndPoint IpWavePort)
        {
            // Close if already openned
            if( null != _Client && _Client.Connected) {
                // An already connected socket is closed first so that replacing _Client does not
                // leave it open.
                Close();
            }

            _Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                _Client.Connect(IpWavePort);
                // The endpoint is recorded only after a successful connect. This makes name report
                // the endpoint last connected, or the one last given to the setter.
                _IpWavePort = IpWavePort;
                return true;
            }
            catch(Exception e) {
                _Error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Returns true when there is no socket or it is not connected. It returns false only when
        /// Close itself throws.
        /// </summary>
        public bool Close()
        {
            if (_Client == null)
            {
                return true;
            }

            if( _Client.Connected) {
                try {
                    _Client.Close();
                    return true;
                }
                catch(Exception e) {
                    _Error = e.Message;
                    return false;
                }
            }

            return true;
        }


        public string error
        {
            get
            {
                return( _Error); 
            }
        }

        public bool IsOpen()
        {
            if( null != _Client && _Client.Connected)
            {
                return true;
            }

            return false;
        }

        public String name
        {
            get
            {
                return null == _IpWavePort ? null : _IpWavePort.ToString();
            }
            set
            {
                // Only text that contains both a '.' and a ':' and splits into exactly two parts
                // on ':' is accepted. An address with several colons is therefore ignored. A
                // rejected or unparsable value leaves the endpoint unchanged, and parse failures
                // also set the error text. The setter never connects.
                if( null != value && -1 < value.IndexOf('.') && -1 < value.IndexOf(':')) {
                    String[] Args = value.Split(new char[1]{':'});
                    if( 2 != Args.Length)
                    {
                        return; // error
                    }

                    IPAddress IpAddress = null;
                    int       iPort = 0;

                    try
                    {
                        IpAddress = IPAddress.Parse(Args[0]);
                    }

                    catch(Exception e) {
                        _Error = e.Message;
                        return;
                    }

                    try
                    {
                        iPort = int.Parse(Args[1]);
                    }

                    catch(Exception e) {
                        _Error = e.Message;
                        return;
                    }

                    _IpWavePort = new IPEndPoint( IpAddress, iPort);
                }
            }

        }

        public bool AcksEnabled
        {
            get
            {
                return _ApplyAcknowledgements;
            }
        }

        /// <summary>
        /// Returns false right away only when no byte at all has arrived by the end of the wait.
        /// Otherwise it reads a whole frame, and it keeps reading further frames while each one is
        /// an exact repeat of the last accepted frame.
        /// </summary>
        public bool Receive(ref byte[] baBuf, ref uint iSize,long lTimeOut)
        {
            try
            {
                // Receive header

                int iElapsed;
                byte[] RecvBuffer;
                int iRead;
                byte cbToread;
                int i;

                do {
                    // Time is counted in 5 ms sleep steps, not by a clock. For example, lTimeOut
                    // 100 allows at most 20 sleeps.
                    for( iElapsed = 0; 3 > _Client.Available && iElapsed < lTimeOut; iElapsed += 5) {
                        System.Threading.Thread.Sleep(5);
                    } 

                    // When one or two bytes have arrived, the code still goes on, and the 3-byte
                    // Receive blocks until the rest of the header comes.
                    if (0 == _Client.Available)
                    {
                        return false;
                    }

                    // Large enough for the 3-byte header plus the largest body that a one-byte
                    // length can declare.
                    RecvBuffer = new byte[3 + byte.MaxValue];
                    iRead = _Client.Receive(RecvBuffer, 3, SocketFlags.None);

                    // The third header byte is the body length, so the frame holds 3 plus that
                    // many bytes. For example, a length byte of 4 means reading until iRead is 7.
                    // A Receive that returns zero bytes ends the loop early.
                    cbToread = RecvBuffer[2];
                    // A frame split over TCP segments is read until its body is complete
                    for( int iPart = 1; iRead < 3 + cbToread && 0 < iPart; iRead += iPart) {
                        iPart = _Client.Receive(RecvBuffer, iRead, 3 + cbToread - iRead, SocketFlags.None);
                    }


                    // The caller gets the frame without its first byte. For example, 7 bytes read
                    // gives a 6-byte baBuf and iSize 6.
                    baBuf = new byte[iRead - 1];
                    Array.Copy(RecvBuffer, 1, baBuf, 0, iRead - 1);
                    iSize = (uint)iRead - 1;

                    // The 8-byte read covers the seven frame bytes plus index 7, which is still
                    // zero from the freshly allocated buffer.
                    if (7 == iRead && 0x00030256060402FF == BitConverter.ToInt64( RecvBuffer, 0)) {
                        _ApplyAcknowledgements = true;
                    }

                    // A frame of a different length cannot be a repeat, so it is accepted at once.
                    if( iRead != _LastReceivedPacket.Length) {
                        break;
                    }

                    //check if we received the same message
                    for( i = 0; i < _LastReceivedPacket.Length; i++) {
                        if( RecvBuffer[i] != _LastReceivedPacket[i]) {
                            break;
                        }
                    }
                } while( i == _LastReceivedPacket.Length);

                // Kept for the repeat check on the next call.
                _LastReceivedPacket = new byte[iRead];
                Array.Copy( RecvBuffer, 0, _LastReceivedPacket, 0, iRead);


                return(0 != iRead);
            }
            catch(Exception e) {
                _Error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Does nothing with tempo and always returns false.
        /// </summary>
        public bool ResetWavePort( int tempo)
        {
            return false;
        }

        public  int Send(ref byte[] baBuf, uint sSize)
        {
            // A frame counts as an acknowledgement when it is exactly 6 bytes long and its third
            // byte is BSC.ACK or BSC.NACK.
            bool bAckFrame = 6 == sSize && (BSC.ACK == baBuf[2] || BSC.NACK == baBuf[2]);

            // Acknowlegment are not configured, don't ack
            if( bAckFrame && false == _ApplyAcknowledgements) {
                // Reports 6 bytes as though they were sent, but nothing is written to the socket.
                return 6;
            }

            if( !bAckFrame) {
                // Clearing the last frame lets the reply to a new command through, even if it is
                // byte-for-byte the same as the previous reply.
                _LastReceivedPacket = new byte[0];
            }

            try
            {
                byte[] baToSend = new byte[sSize+1];
                // Because of the added 0xFF, a successful return is sSize + 1, for example 11 for
                // a 10-byte frame. The method returns 0 on an exception.
                baToSend[0] = 0xFF;
                Array.Copy(baBuf,0, baToSend, 1, (int)sSize);

                return _Client.Send(baToSend);
            }
            catch(Exception e) {
                _Error = e.Message;
                return 0;
            }
        }

        public uint timeout
        {
            get
            {
                // A fixed value that does not depend on the connection.
                return 3100;
            }
        }

        /// <summary>
        /// Writes hex digit pairs into byteArray from startIndex and returns how many bytes it
        /// wrote. For example, "0A-1B" becomes "0A1B" and writes 0x0A and 0x1B, returning 2.
        /// </summary>
        public uint stringToBin(string str, ref byte[] byteArray, uint startIndex)
        {
	        uint i = startIndex;

            if(str.Length == 0)
            {
                return 0;
            }

            if(str.Length == 1)
            {
                // A single digit is padded so that it still forms one byte, for example "A"
                // becomes "0A".
                str = "0" + str;
            }

            int index = str.IndexOf("-");

            // Every '-' and then every space is removed before pairing.
            while( index >= 0)
            {
                str = str.Substring(0, index) + str.Substring(index + 1, str.Length - index -1);
                index = str.IndexOf("-");
            }

            index = str.IndexOf(" ");
            while( index >= 0)
            {
                str = str.Substring(0, index) + str.Substring(index + 1, str.Length - index -1);
                index = str.IndexOf(" ");
            }

            byte abyteToAdd = 0;

            // With j < Length - 1, an odd trailing digit is ignored. For example, "ABC" writes
            // only 0xAB.
            for(int j = 0; j < str.Length - 1; j += 2)
            {
                try
                {
                    abyteToAdd = Convert.ToByte(str.Substring(j, 2), 16);
                }
                catch( OverflowException)
                {
                    Console.WriteLine("Conversion from string to byte overflowed.");
                }
                catch( FormatException)
                {
                    Console.WriteLine("The string is not formatted as a byte.");
                }
                catch( ArgumentNullException)
                {
                    Console.WriteLine("The string is null.");
                }

                // Stops at the end of the array. For example, a 4-byte array with startIndex 2 and
                // "0102030405" writes 0x01 and 0x02 and returns 2.
                if ( i >= byteArray.Length)
                {
                    break;
                }
                else
                {
                    byteArray[i] = abyteToAdd;
                    i++;
                }
            }

            return i - startIndex;
        }
    }
}
