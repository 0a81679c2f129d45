/*
 * Frames request messages for an ArcLinkXT object, exchanges them through the object's owner
 * socket and unpacks the reply payload. The full ArcLinkTransaction writes a fixed 28-byte header
 * and then the caller's payload into a reused send buffer. It sends the message, then checks the
 * reply's sequence number, message type and status before copying out the data bytes. Both buffers
 * and the sequence counter are per-connection state, so every exchange runs while holding
 * connectionSyncRoot. The short overload fills in peer-to-peer addressing, the general connection,
 * a fresh sequence number and non-group framing.
 */
using System;
using GARSAREX.ArcLinkXT;
using GARSAREX.ArcLink;

namespace GARSAREX
{
	public class GARSAREX_ALXTConnection : GARSAREX_Connection
	{
		/// <summary>
		/// Supplies the owner socket, its mapped flag and destination address, and the object
		/// address that goes into every request header.
		/// </summary>
		protected ArcLinkXTObject	xtObject;
		/// <summary>
		/// Wraps from 65535 to 0 on ushort overflow; ArcLinkTransaction reads and advances it only
		/// while holding connectionSyncRoot.
		/// </summary>
		private	  ushort			msgSequence;

		/// <summary>
		/// Shared by every transaction rather than allocated per call, so the 28 header bytes plus
		/// the payload have to fit in the 2048-byte send buffer.
		/// </summary>
		private	byte[]	sendBytes, recvBytes;

		public GARSAREX_ALXTConnection(ArcLinkXTObject xtObject) : base(false,false)
		{
			this.xtObject	=	xtObject;			


			// setup the message buffers ...
			sendBytes	=	new byte [2048];
			recvBytes	=	new byte [2048];
		}

		~GARSAREX_ALXTConnection()
		{
			// Runs when the object is finalized and passes false to Disconnect.
			Disconnect(false);
		}

		public override string Address 
		{
			get
			{
				return xtObject.Owner.DestIPAddress.ToString();
			}
		}

		public override int Timeout 
		{
			get 
			{
				return timeout;
			}
			set 
			{
				timeout = value;
				// The setter also pushes the value to the owner socket, which keeps the socket's
				// wait and the timeout field written into each request header in step.
				xtObject.Owner.Timeout  =  timeout;
			}
		}

		/// <summary>
		/// Returns the reply's data bytes. It returns an empty array for the two unconfirmed-event
		/// services and for replies whose length byte is zero. It throws ConnectionNotEstablished
		/// before taking the lock when the owner is not mapped.
		/// </summary>
		public byte[] ArcLinkTransaction(byte[] inBytes, int obj, Service service, ushort id, Property property, 
										 WeldSeqState state,AddressMode ADDrMd,ConnectionID connectionID,bool increment_seq_no,bool grpmsg)
		{
			byte[] outBytes = new byte[0];


			if ( xtObject.Owner.Mapped == false )
			    throw new GARSAREX.ServerException (GARSAREX.ServerError.ConnectionNotEstablished);		

			  lock( connectionSyncRoot )
			  {// serializes the requests/responses
				  ushort seq;
				  // The header is 28 bytes, so a 4-byte payload gives outLen 32, and the length
				  // field written below gets 22.
				  int		outLen			=	28+((inBytes == null)?(0):(inBytes.Length));
				  ushort	bitmask;
				  int		outPtr			=	0;

				  // Passing false reuses the previous sequence number; only an incremented
				  // request advances the counter.
				  if(increment_seq_no == true)
				  {
					  // Post-increment means the request carries the counter's old value. The seq
					  // chosen here is reused on every retry in the loop below. With false on the
					  // very first call, msgSequence - 1 wraps to 65535.
					  seq	=	msgSequence++;
				  }
				  else
					  seq = (ushort)(msgSequence - 1);

				  // auto-format the outBytes
				  if(grpmsg == true)
				  {
					  // The first header word depends only on the group flag: 6 for group messages
					  // and 2 otherwise.
					  Array.Copy( BitConverter.GetBytes(Functions.conv_endian((ushort)6)), 0, sendBytes, outPtr, 2);
					  outPtr	+=	2;
				  }
				  else
				  {
					  Array.Copy( BitConverter.GetBytes(Functions.conv_endian((ushort)2)), 0, sendBytes, outPtr, 2);
					  outPtr	+=	2;
				  }
				  
				  Array.Copy( BitConverter.GetBytes(Functions.conv_endian(seq)), 0, sendBytes, outPtr, 2);
				  outPtr	+=	2;
				  Array.Copy( BitConverter.GetBytes(Functions.conv_endian(0u)), 0, sendBytes, outPtr, 4);
				  outPtr	+=	4;
				  // The length counts the 18 header bytes that follow offset 10, plus the payload.
				  Array.Copy( BitConverter.GetBytes(Functions.conv_endian((ushort)(18+((inBytes == null)?(0):(inBytes.Length))))), 0, sendBytes, outPtr, 2);
				  outPtr	+=	2;
				  // The timeout is scaled by 75/1000 with integer division, so a Timeout of 2000
				  // writes 150.
				  Array.Copy( BitConverter.GetBytes(Functions.conv_endian((ushort)(((Timeout * 75) / 1000)))), 0, sendBytes, outPtr, 2);
				  outPtr	+=	2;
				  sendBytes[outPtr++]	=	(byte) 8;
				  sendBytes[outPtr++]	=	(byte) 0;
				  sendBytes[outPtr++]	=	(byte) 0;
				  sendBytes[outPtr++]	=	(byte) ADDrMd;
				  sendBytes[outPtr++]	=	(byte) connectionID;
				  sendBytes[outPtr++]	=	(byte) 1; //format
				  Array.Copy( BitConverter.GetBytes(Functions.conv_endian(id)), 0, sendBytes, outPtr, 2);
				  outPtr	+=	2;
				  sendBytes[outPtr++]	=	(byte) state;
				  sendBytes[outPtr++]	=	(byte) property;
				  sendBytes[outPtr++]	=	(byte) xtObject.objAddress;
				  sendBytes[outPtr++]	=	(byte) obj;
				  sendBytes[outPtr++]	=	(byte) service;
				  sendBytes[outPtr++]	=	(byte) 254;
				  sendBytes[outPtr++]	=	(byte) ((inBytes == null)?(0):(inBytes.Length));
				  // Steps over header byte 27 without writing it, so the payload starts at offset
				  // 28 as outLen assumes.
				  outPtr++;

				  if( inBytes != null && inBytes.Length > 0 )
					  {
					  Array.Copy( inBytes, 0, sendBytes, outPtr, inBytes.Length );
					  }

				    int recvLen		=	0;

				  // Retries counts extra attempts, so with Retries set to 2 the exchange runs up
				  // to three times.
				  int	retry	=	Retries;
				  while(true)
				  {
					  try
					  {
						  // Unconfirmed events go through SocketTransaction2, and their reply is
						  // neither checked nor returned.
						  if(service != GARSAREX.ArcLink.Service.BlockUnconfEvent && service != GARSAREX.ArcLink.Service.UnconfEvent)
						  {
							  xtObject.Owner.SocketTransaction(ref sendBytes, outLen, ref recvBytes, ref recvLen, Timeout);

							  // parse the response
							  if( recvLen <= 0 )
								  throw new GARSAREX.ServerException ( GARSAREX.ServerError.TimedOut );
							  else if ( recvLen < 10 )
								  throw new GARSAREX.ServerException ( GARSAREX.ServerError.DataFormatInvalid );

							  outPtr	=	0;
							  // The reply has the status word at 0, the sequence at 2, the error
							  // code at 4 and the bitmask at 8. Two bytes are skipped, the status
							  // byte is at 12, one byte is skipped, the data length is at 14, one
							  // more byte is skipped, and the data starts at 16.
							  ushort	status	=	Functions.conv_endian(BitConverter.ToUInt16(recvBytes, outPtr));
							  outPtr		+=	2;
							  ushort	rseq	=	Functions.conv_endian(BitConverter.ToUInt16(recvBytes, outPtr));
							  outPtr		+=	2;

							  // A reply carrying another sequence number is handled like any
							  // ServerException, so the catch below resets the connection and
							  // resends with the same seq.
							  if ( rseq != seq )
								  throw new GARSAREX.ServerException ( GARSAREX.ServerError.SequenceError );

							  uint	err	=	Functions.conv_endian(BitConverter.ToUInt32(recvBytes, outPtr));
							  outPtr			+=	4;
							  bitmask			=	Functions.conv_endian(BitConverter.ToUInt16(recvBytes, outPtr));
							  outPtr			+=	2;

							  // 101 reserved 3b
							  // 101 introspection  bits
							  // 100 timeout        1b
							  // 011 multicmd-reply 3b
							  // 001 event          1b
							  // 000 none           0b

							  int	msgType	=	(status>>13) & 0x07;

							  // The message type is the top three bits of status, so 0xA000 gives
							  // 5 and raises ArcLinkError with the reply's error code. Any other
							  // nonzero type raises ServerException with err cast to ServerError.
							  if ( msgType == 5 )
								  throw new ArcLinkError ( (ErrorCode) err,  obj,  service,  property,  id );
							  else if ( msgType != 0 )
								  throw new ServerException ( (GARSAREX.ServerError) err );

							  // skip over the error bitmask byte
							  outPtr++;
							  outPtr++;

							  // verify status is zero
							  byte errStatus	=	recvBytes[outPtr];
							  outPtr++;

							  // A nonzero status byte also becomes an ArcLinkError, using that
							  // byte as the error code.
							  if ( errStatus != 0 )
								  throw new ArcLinkError ( (ErrorCode) errStatus,  obj,  service,  property,  id);

							  // skip over the message offset
							  outPtr++;

							  byte	len	=	recvBytes[outPtr];
							  outPtr++;
							  outPtr++;

							  if ( len > 0 )
							  {
								  // The length is a single byte, so at most 255 data bytes are
								  // copied, starting at offset 16.
								  outBytes	=	new byte[len];
								  Array.Copy( recvBytes, outPtr, outBytes, 0, len );
							  }
						  }
						  else
						  {
							  xtObject.Owner.SocketTransaction2(ref sendBytes, outLen, ref recvBytes, ref recvLen, Timeout);
						  }

						  break;
					  }
					  catch ( GARSAREX.ArcLinkError ) 
					  {
						  // Protocol-level errors are resent without resetting the connection.
						  if ( --retry >= 0 )
							  continue;
						  else
							  throw;
					  }
					  catch ( GARSAREX.ServerException ) 
					  {
						  if ( --retry >= 0 )
						  {
							  try
							  {
								  // If ResetConnection itself throws, that exception is swallowed
								  // and the original ServerException is rethrown.
								  ResetConnection();
								  continue;
							  }
							  catch
							  {
							  }
						  }

						  throw;
					  }
					  catch ( Exception ex) 
					  {
						  // Any other failure gets the same reset-and-retry handling. After the
						  // last attempt it is rethrown as a WindowsError ServerException that
						  // carries the original message.
						  if ( --retry >= 0 )
						  {
							  try
							  {
								  ResetConnection();
								  continue;
							  }
							  catch
							  {
							  }
						  }

						  throw new GARSAREX.ServerException ( GARSAREX.ServerError.WindowsError, ex.Message );
					  }	

				  }
			  }

			return outBytes;
		}

		public override byte[] ArcLinkTransaction(byte[] inBytes, int obj, Service service, ushort id, Property property,WeldSeqState state)
		{
			return ArcLinkTransaction(inBytes,obj,service,id,property,state,AddressMode.PeerPeer,ConnectionID.General,true,false);
		}	
	}		
}
