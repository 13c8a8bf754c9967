/*
 * Talks to a local server over one TCP connection, using one-byte command codes. Each request
 * method packs a code and its arguments with BinaryWriter and sends them through SocketWrite,
 * which waits for a four-byte acknowledgement. It then takes the reply from SocketRead, and the
 * reply's first byte must echo the code. Connect opens the link and starts a thread running
 * WaitForAlarm, which reads unsolicited messages starting with 0xFF between commands and hands
 * their fields to the parent WavePort's SendAlarm. Every exchange runs inside lock(nStream), so
 * the alarm thread can't take bytes in the middle of a command; Connect must succeed before any
 * command does anything, and Close ends the alarm loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace Renvetra
{
	/// <summary>
	/// Holds one socket and one stream for its whole life. The socket is built only in the
	/// constructor, and a closed socket can't connect again, so a new CService is needed after
	/// Close.
	/// </summary>
	public class CService
	{
		private Socket       m_ClientSocket    ;
		/// <summary>
		/// Created by Connect and used as the lock object for every exchange. It stays null until
		/// Connect succeeds, and locking null throws. Each command tests Connected first, which
		/// keeps it from reaching the lock before then.
		/// </summary>
		private NetworkStream nStream = null;
		/// <summary>
		/// Receives each decoded alarm from WaitForAlarm through SendAlarm.
		/// </summary>
		private WavePort ParentWPort = null;
		/// <summary>
		/// Set by Close; WaitForAlarm tests it before each pass, so the loop ends after its current
		/// sleep and any exchange already in progress.
		/// </summary>
		private bool Disposing = false;
		private byte [] Ack = null;


		public AsyncCallback pfnWorkerCallBack ;


		public CService(WavePort parentWPort)
		{
			ParentWPort = parentWPort;
			Ack =new byte[4];
			Ack[0]=0x01;Ack[1]=0x02;Ack[2]=0x03;Ack[3]=0x04;

			// IPv4 stream socket, matching the IPv4 loopback endpoint used in Connect.
			m_ClientSocket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);	
		}



		public bool IsConnected
		{
			get
			{
				// Socket.Connected reports the state as of the last send or receive. A peer that
				// has gone away can still read as connected until the next exchange fails.
				return m_ClientSocket.Connected;
			}
		}

		public void Connect()
		{
			try
			{
				// Only a server on the local machine is reached; host and port can't be chosen by
				// the caller.
				IPEndPoint ep=new IPEndPoint(IPAddress.Parse("127.0.0.1"),1983);				
				m_ClientSocket.Connect(ep);
				// Reads and writes block. The wait loops in SocketWrite and SocketRead poll
				// DataAvailable first, so Read is called only when bytes are already there.
				m_ClientSocket.Blocking=true;
				nStream = new NetworkStream(m_ClientSocket);

				// thread pour attendre aram venant des radios
				Thread T=new Thread(new ThreadStart(WaitForAlarm));
				// The thread is a foreground thread by default, so it keeps the process alive
				// until Close sets Disposing. It starts only after nStream exists, because
				// WaitForAlarm locks on it.
				T.Start();
			}
			catch(SocketException SE)
			{
				// Only a SocketException is caught here. On failure the stream stays null, no
				// alarm thread starts and IsConnected stays false, so every command returns false,
				// null or 0.
				System.Console.WriteLine(SE.Message);
			}
		}


		/// <summary>
		/// Sends one request and waits for the server's acknowledgement bytes 01 02 03 04; callers
		/// then read the real reply with SocketRead. Returns false when nothing arrives within ten
		/// polls of 200 ms (about 2 s), when the bytes read are not exactly those four, or on a
		/// socket or I/O error.
		/// </summary>
		private bool SocketWrite(byte [] sArray)
		{
			try
			{
				// Callers already hold this lock. Monitor locks are re-entrant on the same thread,
				// so this nested lock returns at once instead of blocking.
				lock(nStream)
				{	
					// Adds a fixed 100 ms to every command before anything is sent.
					Thread.Sleep(100);
					nStream.Flush();
					// The whole array goes out, padding included: a 256-byte request buffer is
					// sent as 256 bytes even when its content is shorter.
					nStream.Write(sArray,0,sArray.Length);

					int tps = 0;
					// Example: if no byte shows up, tps reaches 10 after about 2000 ms of sleeping
					// and the method returns false without reading.
					while (!nStream.DataAvailable)
					{
						Thread.Sleep(200);
						tps++;
						if (10==tps)
							return false;		
					}

					// Sized from Socket.Available, so it takes exactly what has arrived at this
					// moment; bytes still in transit are left for a later read.
					byte [] result = new byte[m_ClientSocket.Available];
					int receibytes = nStream.Read(result, 0, result.Length);

					// Only a read of exactly four bytes equal to 01 02 03 04 counts as
					// acknowledged. A read of, say, six bytes fails even when its first four are
					// the ack.
					if(4==receibytes && 0x01==result[0] && 0x02==result[1] && 0x03==result[2] && 0x04==result[3])
					{
						nStream.Flush();
						return true;
					}
					else
						return false;
				
				}
			}
			catch(SocketException SE)
			{
				System.Console.WriteLine(SE.Message);
			}	
			catch(IOException IOE)
			{
				System.Console.WriteLine(IOE.Message);
			}

			// Reached after a logged SocketException or IOException; any other exception type
			// propagates to the caller.
			return false;		
		}

		/// <summary>
		/// Runs on the thread started by Connect until Disposing is set. Every 500 ms it takes the
		/// stream lock and reads whatever is waiting, which can only be data that arrived outside a
		/// command exchange. A message longer than 8 bytes that starts with 0xFF is decoded and
		/// passed to SendAlarm; anything else read here is discarded.
		/// </summary>
		internal void WaitForAlarm()
		{			
			while(!Disposing)
			{
				try
				{
					// The sleep is outside the lock, so command methods can take the stream
					// between polls.
					Thread.Sleep(500);

					lock(nStream)
					{
						// Tested under the lock, so a command's ack or reply is never consumed
						// here while that command is running.
						if(nStream.DataAvailable)
						{
							byte[] arrayData= SocketRead();					

							// The length test is only a minimum. A message that passes it but is
							// cut short makes one of the BinaryReader calls throw, and the catch
							// below drops it.
							if(arrayData!=null && arrayData.Length>8 && 0xFF==arrayData[0])
							{
								// Wire order: marker byte, serial number, Int16 payload count,
								// first payload value, first payload name, address, timestamp
								// text, group. Each string carries the length prefix that
								// BinaryWriter writes.
								BinaryReader binReader=new BinaryReader(new MemoryStream(arrayData));
								// Skips the 0xFF marker already tested above.
								binReader.ReadByte();
								string serialNumber = binReader.ReadString();
								// Only one payload is decoded, whatever this count says; the count
								// itself is passed on unchanged.
								short nbrPayload = binReader.ReadInt16();
								string payload0Value = binReader.ReadString();
								string payload0Name = binReader.ReadString();
								string address = binReader.ReadString();
								// The timestamp travels as text and is parsed with the current
								// culture; a string that does not parse throws FormatException,
								// and the handler below drops that alarm.
								DateTime timeStamp = DateTime.Parse(  binReader.ReadString());
								string group = binReader.ReadString();

								// The argument order differs from the wire order: the name is
								// passed before the value, and the address before the timestamp.
								ParentWPort.SendAlarm(serialNumber,address,timeStamp,nbrPayload,group,payload0Name,payload0Value);
							}
						}
					}
				}
				catch(Exception E)
				{
					// Any exception, including one thrown by SendAlarm, is logged and the loop
					// continues; only Disposing ends it.
					System.Console.WriteLine(E.Message.ToString());
				}
			}
		}


		/// <summary>
		/// Waits up to 200 polls of 200 ms (40 s) for data, then reads everything available. It has
		/// three outcomes: the bytes read, a one-element array holding 0 on timeout, or null on a
		/// socket or I/O error. Callers compare the first byte with their command code, and none of
		/// them uses 0, so a timeout looks like a wrong reply.
		/// </summary>
		private byte[] SocketRead()
		{
			byte[] result=null;

			try
			{
				lock(nStream)
				{
					int tps = 0;	
					while (!nStream.DataAvailable)
					{
						Thread.Sleep(200);
						tps++;
						if (200==tps)			
							return new byte[1];
					}

					// Reads only what has arrived so far, so a reply split over several TCP
					// segments comes back partial and its missing fields make the caller's
					// BinaryReader throw.
					result=new byte[m_ClientSocket.Available];					
					nStream.Read(result, 0, result.Length);								
				}

				nStream.Flush();	
				return result;
			}
			catch(SocketException SE)
			{
				System.Console.WriteLine(SE.Message);
				return null;
			}
			catch(IOException IOE)
			{
				System.Console.WriteLine(IOE.Message);
				return null;
			}
		}


		/// <summary>
		/// Sends command 0xA0 with five numeric settings and reports whether the server accepted
		/// them. The wire order is bauds, data, stop, parity, dcb, which differs from the parameter
		/// order (parity comes before stop here). Open sends the same layout with 0xA1.
		/// </summary>
		internal bool Init(int bauds,short data,short parity,short stop,int dcb)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					// 15 bytes of content (1 + 4 + 2 + 2 + 2 + 4) in a 19-byte buffer, so the last
					// 4 bytes go out as zeros.
					byte []arrayData=new byte[19];		
					MemoryStream m=new MemoryStream(arrayData) ;
					BinaryWriter binWriter=new BinaryWriter(m);
					binWriter.Write((byte)0xa0);
					binWriter.Write(bauds);
					binWriter.Write(data);
					binWriter.Write(stop);
					binWriter.Write(parity);
					binWriter.Write(dcb);
					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
							return false;

						// One-second pause between the ack and reading the reply; only Init and
						// Open wait here.
						Thread.Sleep(1000);
						
						byte[] result=SocketRead();		
					
						// A null or empty reply means failure, as in Open.
						if(null==result || 0==result.Length)
							return false;

						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						// A timed-out SocketRead yields first byte 0, which fails this test. A
						// reply holding only 0xA0 makes ReadBoolean throw EndOfStreamException,
						// which the SocketException handler below doesn't catch, so it reaches the
						// caller.
						if(0xa0==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
								return true;
							else
								return false;
						}
						else
							return false;
					}
					catch(SocketException SE)
					{
						System.Console.WriteLine(SE.Message);
						return false;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// The same exchange as Init with code 0xA1, and the reply must echo 0xA1. Here the
		/// parameters are already in wire order.
		/// </summary>
		internal bool Open(int bauds,short data,short stop,short parity,int dcb)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					// Same 15 bytes of content and 4 zero bytes of padding as Init.
					byte []arrayData=new byte[19];		
					MemoryStream m=new MemoryStream(arrayData) ;
					BinaryWriter binWriter=new BinaryWriter(m);
					binWriter.Write((byte)0xa1);
					binWriter.Write(bauds);
					binWriter.Write(data);
					binWriter.Write(stop);
					binWriter.Write(parity);
					binWriter.Write(dcb);
					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
							return false;

						Thread.Sleep(1000);
						byte[] result=SocketRead();	

						if(null==result || 0==result.Length)
							return false;

						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						// The same checks as Init: a timeout byte of 0 or any other code gives
						// false, and a reply cut after the code byte throws out of the method.
						if(0xa1==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
								return true;
							else
								return false;
						}
						else
							return false;
					}
					catch(SocketException SE)
					{
						System.Console.WriteLine(SE.Message);
						return false;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Disposing is set first, even when the link is already lost, so the alarm loop stops on its
		/// next pass; the socket is closed even when the 0xA2 command gets no acknowledgement, and
		/// every error is swallowed.
		/// </summary>
		internal void Close()
		{
			Disposing = true;

			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					// Holds the code byte followed by four zero bytes.
					byte[] arrayData=new byte[5];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xa2);
					binWriter.Close();

					try
					{
						// The acknowledgement result is ignored, and no reply is read before the
						// socket is closed.
						SocketWrite(arrayData);

						// nStream itself is not closed and stays the lock object for the alarm
						// thread's last pass.
						m_ClientSocket.Close();
					}
					catch{}
				}
			}
		}


		/// <summary>
		/// Asks with code 0xA3 and returns the Int16 that follows the echoed code. Every failure
		/// returns 0, so a port number 0 in a reply looks the same to the caller as a failed
		/// exchange.
		/// </summary>
		internal short GetCommPortNumber()
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					// Holds the code byte followed by three zero bytes.
					byte []arrayData=new byte[4];		
					MemoryStream m=new MemoryStream(arrayData) ;
					BinaryWriter binWriter=new BinaryWriter(m);
					binWriter.Write((byte)0xa3);
					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
							return 0;

						byte[] result=SocketRead();	
						if(null==result || 0==result.Length)
							return 0;
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xa3==binReader.ReadByte())
						{
							short res = binReader.ReadInt16();
							System.Console.WriteLine("GetCommPortNumber success : "+res);
							return res;
						}

					}
					catch(SocketException SE)
					{
						// Only socket errors are caught here. An EndOfStreamException from a reply
						// cut short after the code byte reaches the caller.
						System.Console.WriteLine(SE.Message);
					}
					
				}
			}
			return 0;
		}


		/// <summary>
		/// Sends code 0xA4 with the Int16 and returns without reading a reply. The only outcome
		/// checked is the ack, and the caller isn't told whether it arrived.
		/// </summary>
		internal void SetCommPortNumber(short Number)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					// 3 bytes of content (code plus Int16) in a 4-byte buffer.
					byte []arrayData=new byte[4];		
					MemoryStream m=new MemoryStream(arrayData) ;
					BinaryWriter binWriter=new BinaryWriter(m);
					binWriter.Write((byte)0xa4);
					binWriter.Write(Number);
					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
							return;

					}
					catch(SocketException SE)
					{
						System.Console.WriteLine(SE.Message);
					}
				
				}
			}
		}


		/// <summary>
		/// Sends code 0xA5 with address, trame, repeater, the Int32 timeout and the caller's error
		/// text. It returns the answer string from the reply, or null. When the reply code matches,
		/// error is replaced by the server's second string, and an empty answer becomes null.
		/// </summary>
		internal string RadioExchange(string address,string trame,string repeater,int timeout,ref string error)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
				
					try
					{
						// The stream wraps a fixed 256-byte array and can't grow, so if the
						// encoded strings need more room a write throws NotSupportedException,
						// which the bare catch handles. Each string costs a 7-bit length prefix
						// plus its UTF-8 bytes; for example "AB" takes 3 bytes.
						byte []arrayData=new byte[256];		
						BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
						binWriter.Write((byte)0xa5);
						// Null strings are replaced by empty ones because
						// BinaryWriter.Write(string) rejects null.
						if(null==address)
							address="";
						binWriter.Write(address);
						if(null==trame)
							trame="";
						binWriter.Write(trame);
						if(null==repeater)
							repeater="";
						binWriter.Write(repeater);
						binWriter.Write(timeout);
						// The error text is sent as well, so the argument is both input and
						// output.
						if(null==error)
							error="";
						binWriter.Write(error);

						binWriter.Close();

						if(!SocketWrite(arrayData))
						{
							error="Socket TimeOut";
							return null;
						}

						byte[] result=SocketRead();	
					
						// A null result from SocketRead makes this MemoryStream constructor throw,
						// and the catch below handles it.
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						// If the first byte isn't 0xA5 (including the 0 of a timed-out read),
						// control leaves the try and the method returns null.
						if(0xa5==binReader.ReadByte())
						{
							string answer=binReader.ReadString();
						
							error=binReader.ReadString();

							if(""==answer)
								answer=null;

							return answer;
						}
					}
					catch
					{
						error="Socket encountered an error";
					}
				}
			}
			error="Socket not connected";
			return null;
		}



		/// <summary>
		/// The same exchange as RadioExchange with code 0xA6. After the three strings, the request
		/// adds an 8-byte timeout and two flags, then the error text.
		/// </summary>
		internal string RadioExchangeEcho(string address,string trame,string repeater,long timeout,bool bEchoExpected,bool bResultExpected,ref string error)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
				
					try
					{
						// Content: one code byte, three strings, 8 bytes of timeout, 2 flag bytes
						// and the error string, all of which must fit in 256 bytes.
						byte []arrayData=new byte[256];		
						BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
						binWriter.Write((byte)0xa6);
						if(null==address)
							address="";
						binWriter.Write(address);
						if(null==trame)
							trame="";
						binWriter.Write(trame);
						if(null==repeater)
							repeater="";
						binWriter.Write(repeater);

						binWriter.Write(timeout);
						binWriter.Write(bEchoExpected);
						binWriter.Write(bResultExpected);

						if(null==error)
							error="";
						binWriter.Write(error);

						binWriter.Close();

						if(!SocketWrite(arrayData))
						{
							error="Socket TimeOut";
							return null;
						}

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						// The reply layout matches RadioExchange's: code, answer, error. A wrong
						// code or an exception gives null.
						if(0xa6==binReader.ReadByte())
						{
							string answer=binReader.ReadString();
						
							error=binReader.ReadString();

							if(""==answer)
								answer=null;

							return answer;
						}
					}
					catch
					{
						error="Socket encountered an error";
					}
				}
			}
			error="Socket not connected";
			return null;
		}



		/// <summary>
		/// Code 0xA7. The request carries address, trame, repeater and the error text with no
		/// timeout, and the reply is handled exactly as in RadioExchange.
		/// </summary>
		internal string RadioMessage(string address,string trame,string repeater,ref string error)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
				
					try
					{
						byte []arrayData=new byte[256];		
						BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
						binWriter.Write((byte)0xa7);
						if(null==address)
							address="";
						binWriter.Write(address);
						if(null==trame)
							trame="";
						binWriter.Write(trame);
						if(null==repeater)
							repeater="";
						binWriter.Write(repeater);
						if(null==error)
							error="";
						binWriter.Write(error);

						binWriter.Close();

						if(!SocketWrite(arrayData))
						{
							error="Socket TimeOut";
							return null;
						}

						byte[] result=SocketRead();	
					
						// A null or timed-out read fails here or at the code test, and the method
						// returns null.
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xa7==binReader.ReadByte())
						{
							string answer=binReader.ReadString();
						
							error=binReader.ReadString();

							if(""==answer)
								answer=null;

							return answer;
						}
					}
					catch
					{
						error="Socket encountered an error";
					}
				}
			}
			error="Socket not connected";
			return null;
		}


		/// <summary>
		/// Code 0xA8, with the same request layout as RadioExchange, including the 4-byte Int32
		/// timeout.
		/// </summary>
		internal string RadioPacket(string address,string trame,string repeater,int timeout,ref string error)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
				
					try
					{
						byte []arrayData=new byte[256];		
						BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
						binWriter.Write((byte)0xa8);
						if(null==address)
							address="";
						binWriter.Write(address);
						if(null==trame)
							trame="";
						binWriter.Write(trame);
						if(null==repeater)
							repeater="";
						binWriter.Write(repeater);
					
						binWriter.Write(timeout);

						if(null==error)
							error="";
						binWriter.Write(error);

						binWriter.Close();

						if(!SocketWrite(arrayData))
						{
							error="Socket TimeOut";
							return null;
						}

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						// The same reply handling as RadioExchange: the answer comes back, and
						// error is replaced only when the code matches.
						if(0xa8==binReader.ReadByte())
						{
							string answer=binReader.ReadString();
						
							error=binReader.ReadString();

							if(""==answer)
								answer=null;

							return answer;
						}
					}
					catch
					{
						error="Socket encountered an error";
					}
				}
			}
			error="Socket not connected";
			return null;
		}



		/// <summary>
		/// Code 0xA9. The request carries only the polling string and the error text, and the reply
		/// is code, answer and error.
		/// </summary>
		internal string RadioExchangePolling(string polling, ref string error)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
				
					try
					{
						byte []arrayData=new byte[256];		
						BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
						binWriter.Write((byte)0xa9);
						if(null==polling)
							polling="";
						binWriter.Write(polling);

						if(null==error)
							error="";
						binWriter.Write(error);

						binWriter.Close();

						if(!SocketWrite(arrayData))
						{
							error="Socket TimeOut";
							return null;
						}

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xa9==binReader.ReadByte())
						{
							string answer=binReader.ReadString();
						
							error=binReader.ReadString();

							if(""==answer)
								answer=null;

							return answer;
						}
					}
					catch
					{
						error="Socket encountered an error";
					}
				}
			}
			error="Socket not connected";
			return null;
		}


		/// <summary>
		/// Code 0xAA with address, repeater, status and the error text. Unlike the radio methods,
		/// the request is built before the try, so strings too long for 256 bytes throw
		/// NotSupportedException out to the caller.
		/// </summary>
		internal string ResetAlarm(string address,string repeater,string status,ref string error)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xaa);
					if(null==address)
						address="";
					binWriter.Write(address);
					if(null==repeater)
						repeater="";
					binWriter.Write(repeater);
					if(null==status)
						status="";
					binWriter.Write(status);

					if(null==error)
						error="";
					binWriter.Write(error);

					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
						{
							error="Socket TimeOut";
							return null;
						}

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						// Reply handling as in RadioExchange. A failed ack is reported through
						// error, and a null read throws inside the try and is caught.
						if(0xaa==binReader.ReadByte())
						{
							string answer=binReader.ReadString();
						
							error=binReader.ReadString();

							if(""==answer)
								answer=null;

							return answer;
						}
					}
					catch
					{
						error="Socket encountered an error";
					}
				}
			}
			error="Socket not connected";
			return null;
		}



		/// <summary>
		/// This is the pattern of the Get methods below. The ref argument's current value is sent
		/// after the code, and the reply must be the code, a success flag and, when the flag is
		/// set, the new value that replaces the argument. A wrong code, a cleared flag or any
		/// swallowed exception returns false and leaves the argument as sent (here with null turned
		/// into empty).
		/// </summary>
		internal bool GetPollingTable(ref string PollingTable)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xab);
					if(null==PollingTable)
						PollingTable="";
					binWriter.Write(PollingTable);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xab==binReader.ReadByte())
						{
							// A set flag with no string after it makes ReadString throw, and the
							// empty catch turns that into false.
							if(binReader.ReadBoolean())
							{
								PollingTable=binReader.ReadString();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			// Reached when the reply code doesn't match or an exception was swallowed.
			return false;
			
		}

		/// <summary>
		/// Code 0xAC. Sends the Int16 argument, and on success replaces it with the Int16 from the
		/// reply.
		/// </summary>
		internal bool GetPollingTime(ref short PollingTime)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xac);
					binWriter.Write(PollingTime);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xac==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								PollingTime=binReader.ReadInt16();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
			
		}


		/// <summary>
		/// Code 0xAD. Returns the flag from the reply, and false on a wrong code or any exception.
		/// </summary>
		internal bool SetPollingTable(string PollingTable)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xad);
					if(null==PollingTable)
						PollingTable="";
					binWriter.Write(PollingTable);
					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xad==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}

				}
			}
			else
				return false;

			return false;
		}

		
		/// <summary>
		/// Code 0xAE with the Int16 value; the result is the reply's flag.
		/// </summary>
		internal bool SetPollingTime(short PollingTime)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{
			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xae);
					binWriter.Write(PollingTime);
					binWriter.Close();

					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xae==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		/// <summary>
		/// Code 0xAF. The string sent is the argument's current value, and on success the reply's
		/// string replaces it.
		/// </summary>
		internal bool GetFirmware(ref string firmware)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xaf);
					if(null==firmware)
						firmware="";
					binWriter.Write(firmware);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xaf==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								firmware=binReader.ReadString();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}

		/// <summary>
		/// Code 0xB0, with the same string pattern as GetFirmware.
		/// </summary>
		internal bool GetRadioAddress(ref string RadioAddress)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb0);
					if(null==RadioAddress)
						RadioAddress="";
					binWriter.Write(RadioAddress);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb0==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								RadioAddress=binReader.ReadString();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}

		/// <summary>
		/// Code 0xB1. The value travels as a 4-byte Int32 in both directions, unlike the Int16
		/// fields of the neighbouring methods.
		/// </summary>
		internal bool GetWakeUp(ref int WakeUp)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb1);
					binWriter.Write(WakeUp);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb1==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								WakeUp=binReader.ReadInt32();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}

		/// <summary>
		/// Code 0xB2 with an Int16. Returning true needs both the flag and an Int16 after it: a
		/// reply that stops after the flag makes ReadInt16 throw, and the method returns false.
		/// </summary>
		internal bool SetWakeUp(short WakeUpInterval)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb2);
					binWriter.Write(WakeUpInterval);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb2==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								WakeUpInterval=binReader.ReadInt16();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}

		
		/// <summary>
		/// Code 0xB3. Sends and, on success, receives the value as an Int16.
		/// </summary>
		internal bool GetWakeUpLength(ref short WakeUpLength)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb3);
					binWriter.Write(WakeUpLength);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb3==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								WakeUpLength=binReader.ReadInt16();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}


		
		/// <summary>
		/// Code 0xB4 with an Int16 value; the result is the reply's flag.
		/// </summary>
		internal bool SetWakeUpLength(short WakeUpLength)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb4);
					binWriter.Write(WakeUpLength);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb4==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}



		/// <summary>
		/// Code 0xB5. The value is a one-byte bool in both directions.
		/// </summary>
		internal bool GetWakeUpLong(ref bool WakeUpLong)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb5);
					binWriter.Write(WakeUpLong);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb5==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								WakeUpLong=binReader.ReadBoolean();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}


		/// <summary>
		/// Code 0xB6 with a one-byte bool; the result is the reply's flag.
		/// </summary>
		internal bool SetWakeUpLong(bool WakeUpLong)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb6);
					binWriter.Write(WakeUpLong);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb6==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		/// <summary>
		/// Code 0xB7. The argument is sent as a bool, and on success it is replaced by the bool
		/// that follows the flag.
		/// </summary>
		internal bool GetSwitchMode(ref bool SwitchModeStatus)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb7);
					binWriter.Write(SwitchModeStatus);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb7==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								SwitchModeStatus=binReader.ReadBoolean();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}


		/// <summary>
		/// Code 0xB8 with a bool; the result is the reply's flag.
		/// </summary>
		internal bool SetSwitchMode(bool SwitchModeStatus)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb8);
					binWriter.Write(SwitchModeStatus);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb8==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}

		/// <summary>
		/// Code 0xB9. The Int16 argument is sent, and on success it is replaced by the reply's
		/// Int16.
		/// </summary>
		internal bool GetExchangeStatus(ref short ExchangeStatus)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xb9);
					binWriter.Write(ExchangeStatus);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xb9==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								ExchangeStatus=binReader.ReadInt16();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}

		/// <summary>
		/// Code 0xBA with an Int16; the result is the reply's flag.
		/// </summary>
		internal bool SetExchangeStatus(short ExchangeStatus)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xba);
					binWriter.Write(ExchangeStatus);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xba==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;

		}


		/// <summary>
		/// Code 0xBB. Int16 in, Int16 out on success.
		/// </summary>
		internal bool GetTimeOutRS232(ref short TimeOut)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xbb);
					binWriter.Write(TimeOut);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xbb==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								TimeOut=binReader.ReadInt16();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		/// <summary>
		/// Code 0xBC with an Int16; the result is the reply's flag.
		/// </summary>
		internal bool SetTimeOutRS232(short Timeout)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xbc);
					binWriter.Write(Timeout);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xbc==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		/// <summary>
		/// Code 0xBD. Int16 in, Int16 out on success.
		/// </summary>
		internal bool GetGroupNumber(ref short GroupNumber)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xbd);
					binWriter.Write(GroupNumber);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xbd==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								GroupNumber=binReader.ReadInt16();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		/// <summary>
		/// Code 0xBE with an Int16; the result is the reply's flag.
		/// </summary>
		internal bool SetGroupNumber(short GroupNumber)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xbe);
					binWriter.Write(GroupNumber);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xbe==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		/// <summary>
		/// Code 0xBF. Unlike the other Get methods, the argument's value is not sent: the request
		/// is the code and four zero bytes, and on success the bool after the flag replaces
		/// RadioAck.
		/// </summary>
		internal bool GetRadioAck(ref bool RadioAck)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[5];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xbf);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xbf==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								RadioAck=binReader.ReadBoolean();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}

		/// <summary>
		/// Code 0xC0 with one flag byte, leaving three zero bytes in the 5-byte buffer; the result
		/// is the reply's flag.
		/// </summary>
		internal bool SetRadioAck(bool RadioAck)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[5];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xc0);
					binWriter.Write(RadioAck);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xc0==binReader.ReadByte())
						{
							return binReader.ReadBoolean();
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}



		/// <summary>
		/// Code 0xC1. Sends the Int16 selector and the string, and on success the reply's string
		/// replaces address.
		/// </summary>
		internal bool ReadRadioParam(short param,ref string address)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xc1);
					binWriter.Write(param);
					if(null==address)
						address="";
					binWriter.Write(address);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xc1==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								address=binReader.ReadString();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}


		
		/// <summary>
		/// Code 0xC2. Sends the Int16 command and cmdVal, and on success cmdVal is replaced by the
		/// string from the reply.
		/// </summary>
		internal bool WriteRadioParam(short command,ref string cmdVal)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[256];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xc2);
					binWriter.Write(command);
					if(null==cmdVal)
						cmdVal="";
					binWriter.Write(cmdVal);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xc2==binReader.ReadByte())
						{
							if(binReader.ReadBoolean())
							{
								cmdVal=binReader.ReadString();
								return true;
							}
							else
								return false;
						}
					}
					catch
					{
					}
				}
			}
			else
				return false;

			return false;
		}
		
		

		/// <summary>
		/// The 5-byte buffer fits the code and the 4-byte delay exactly.
		/// </summary>
		internal bool ResetWavePort(int Tempo)
		{
			if(!m_ClientSocket.Connected)
				return false;

			lock(nStream)
			{			
				byte []arrayData=new byte[5];		
				BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
				// Code 0xC4 followed by Tempo as an Int32. The result is the reply's flag, and
				// false on any failure.
				binWriter.Write((byte)0xc4);
				binWriter.Write(Tempo);
				binWriter.Close();
					
				try
				{
					if(!SocketWrite(arrayData))
						return false;

					byte[] result=SocketRead();	
				
					BinaryReader binReader=new BinaryReader(new MemoryStream(result));
					if(0xc4==binReader.ReadByte())
					{
						return binReader.ReadBoolean();
					}
				}
				catch
				{
				}
			}
			return false;

		}

		
		/// <summary>
		/// Code 0xC7 and the Int16 selector fill the 3-byte buffer exactly. sValue changes only
		/// when the reply's flag is set, and that flag is what is returned.
		/// </summary>
		internal bool GetParam(short sParam,ref short sValue)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					byte []arrayData=new byte[3];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xc7);
					binWriter.Write(sParam);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xc7==binReader.ReadByte())
						{
							bool r=binReader.ReadBoolean();
							if(r)
							{
								sValue=binReader.ReadInt16();
							}
							return r;
						}
					}
					catch
					{
					}
				}
			}
			return false;

		}

		/// <summary>
		/// Code 0xC8, selector and value take 1 + 2 + 2 bytes, exactly the size of the buffer; the
		/// result is the reply's flag.
		/// </summary>
		internal bool SetParam(short sParam,short sValue)
		{
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{		
					byte []arrayData=new byte[5];		
					BinaryWriter binWriter=new BinaryWriter(new MemoryStream(arrayData));
					binWriter.Write((byte)0xc8);
					binWriter.Write(sParam);
					binWriter.Write(sValue);
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(arrayData))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						if(0xc8==binReader.ReadByte())
						{
							return binReader.ReadBoolean();						
						}
					}
					catch
					{
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Code 0xC9 with the address. On success the reply carries four Int16 values in the order
		/// equipment type, rssi, wake-up period, host type; on failure it carries a string that
		/// goes to error. Every out value is first set to 0 or null, so a false result leaves them
		/// at those values unless error was filled.
		/// </summary>
		internal bool GetRemoteType(string address,out short equipmentType,out short rssi,out short wakeupPeriod,out short hostType,out string error)
		{
			equipmentType=0;
			rssi=0;
			wakeupPeriod=0;
			hostType=0;
			error=null;
			
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					// A growable stream: ToArray sends only the bytes written, so there is no
					// padding and no 256-byte limit.
					MemoryStream m=new MemoryStream();
					BinaryWriter binWriter=new BinaryWriter(m);
					binWriter.Write((byte)0xc9);
					// address must not be null: BinaryWriter.Write(string) throws
					// ArgumentNullException, and this write is outside the try, so the exception
					// reaches the caller.
					binWriter.Write(address);
					binWriter.Flush();
					binWriter.Close();
					
					try
					{
						// A failed ack returns false with error still null, the same as the
						// not-connected case.
						if(!SocketWrite(m.ToArray()))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						
						if(0xc9==binReader.ReadByte())
						{
							bool _result=binReader.ReadBoolean();
							
							if(!_result)
							{
								error=binReader.ReadString();
								return false;
							}
							
							equipmentType=binReader.ReadInt16();
							rssi=binReader.ReadInt16();
							wakeupPeriod=binReader.ReadInt16();
							hostType=binReader.ReadInt16();
							
							return true;
						}else
						{
							error="Wrong response message from server";
						}
					}
					catch(Exception e)
					{
						// Every exception inside the try ends here, including a null or short
						// reply, and error takes its message.
						error=e.Message;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Code 0xCA with the address, built like GetRemoteType's request. On success protocol and
		/// version are read as two strings; otherwise error takes the server's text or an
		/// exception's message.
		/// </summary>
		internal bool GetRemoteFirmwareVersion(string address, out string protocol,out string version,out string error)
		{
			protocol=null;
			version=null;
			error=null;
			
			if(m_ClientSocket.Connected)
			{
				lock(nStream)
				{			
					MemoryStream m=new MemoryStream();
					BinaryWriter binWriter=new BinaryWriter(m);
					binWriter.Write((byte)0xca);
					// As in GetRemoteType, a null address throws here, before the try.
					binWriter.Write(address);
					binWriter.Flush();
					binWriter.Close();
					
					try
					{
						if(!SocketWrite(m.ToArray()))
							return false;

						byte[] result=SocketRead();	
					
						BinaryReader binReader=new BinaryReader(new MemoryStream(result));
						
						if(0xca==binReader.ReadByte())
						{
							bool _result=binReader.ReadBoolean();
							
							if(!_result)
							{
								error=binReader.ReadString();
								return false;
							}
							
							// A set flag with fewer than two strings after it throws, the catch
							// fills error, and the method returns false with protocol possibly
							// already set.
							protocol=binReader.ReadString();
							version=binReader.ReadString();
							return true;
						}else
						{
							error="Wrong response message from server";
						}
					}
					catch(Exception e)
					{
						error=e.Message;
					}
				}
			}
			return false;
		}
	}
}
