using System;
using System.IO.Ports;
using System.Threading;
using System.Collections;

namespace libSelrotra
{
	/// <summary>
	/// Owns one serial port; a background thread files each reply by its command byte and wakes the
	/// caller waiting on that slot.
	/// </summary>
	public class SelrotraIO{
		//_____________________________________________________
		// constants
		const	int	NUM_CMDS						= 256;
		const	int	CMD_GATEWAY_CONFIGURATION 		= 0x30;
		const	int	CMD_CHECKIN_MESSAGE		  		= 0x1F;
		const	int	CMD_MAP_PULL					= 0xF0;
		const	int	CMD_MAP_PUSH					= 0xF1;
		const	int	INDEX_PAYLOAD					= 2;
		const	int	EXPECT_RESPONSE_WITHIN			= 1000; // ms
		const	int	TRL8080_MAX_ENTRIES				= 1408;
		
		//_____________________________________________________
		// instance vars
		string				_name	= null;
		SerialPort			_port	= null;				// opened and closed as needed
		Thread				_ioThread;					// background thread for port data reception
		Hashtable			_props	= null;				// holds listvew data
		MapFA2EN			_map	= new MapFA2EN();	// built when map is read from board
		/// <summary>
		/// One slot per possible command byte.
		/// </summary>
		PacketBuffer[]		_responses = new PacketBuffer[NUM_CMDS];
		
		//_____________________________________________________
		// ctor's
		public SelrotraIO(){
			initialize(null);
		}
		
		public SelrotraIO(string name){
			initialize(name);
		}
		
		public void initialize(string name){
			_port = new SerialPort();
			_name = name;
			_props = new Hashtable();
			for(int i=0; i<NUM_CMDS; i++)
				_responses[i] = new PacketBuffer();
		}
		
		//_____________________________________________________
		// I/O functions

		/// <summary>
		/// Open the gateway, and get all nodes ready for communication.
		/// </summary>
		/// <returns>True if successful, false on failure</returns>
		public bool connect(){
			disconnect();
			if( _name == null )
				return false;
			_port.PortName				= _name;
			_port.BaudRate				= 9600;
			_port.Handshake				= Handshake.None;
			_port.ReadTimeout			= EXPECT_RESPONSE_WITHIN;
			_port.WriteTimeout			= EXPECT_RESPONSE_WITHIN;
			try{
				_port.Open();
			} catch(System.IO.IOException e){
				Dbg.putLine("SelrotraIO.connect(); Exception: {0}", e.ToString());
				return false;
			} catch{
				return false;
			}
			// Wakes any waiter; each request resets its own slot first, so this cannot satisfy a
			// later wait.
			_eSetAll();
			_ioThread = new Thread(new ThreadStart(_ioProc));
			_ioThread.Start();
			return true;
		}

		/// <summary>
		/// Shutdown the port/thread, and all nodes throughout the installation.
		/// </summary>
		public void disconnect(){
			Dbg.putLine("selrotraIO::disconnect()");
			_eSetAll();
			if( isConnected() )
				_port.Close();
			if( _ioThread != null ){
				// The receive loop breaks on any non-I/O exception, letting the abort end it; the
				// join is bounded so disconnect cannot hang.
				_ioThread.Abort();
				_ioThread.Join(EXPECT_RESPONSE_WITHIN);
				_ioThread = null;
			}
		}
		
		/// <summary>
		/// Scoping exercise to quise sponsor's request to be able to ping the TRL8080
		/// without opening its communication port, in case they wanted to regularly hit
		/// the board with pings while not wanting to take the COM port hostage.
		/// </summary>
		public bool pingTRL8080(){
			// Opens only when closed and closes again afterwards, leaving a caller's connection as
			// it was.
			bool alreadyOpen = isConnected();
			if( !alreadyOpen ) connect();
			bool i	= _pingTRL8080(100);
			if( !alreadyOpen )
				disconnect();
			Dbg.putLine("selrotraIO::ping() // {0} is {1}", _port.PortName, i);
			return i;
		}
		
		public bool isConnected(){
			return _port != null && _port.IsOpen;
		}

		public void sendPayload(int packetType, int dummy, byte[] payload){
			SelrotraPacket p;
			p = new SelrotraPacket(packetType);
			for(int i=0; i<payload.Length; i++)
				p.writeByte(payload[i]);
			_sendPacket(p.dupAsCookedPacketBytes());
		}
		
		public void writeMapTableToTRL8080(MapFA2EN m){
			setProp("total_progress", m.Count.ToString());
			m.foreachFA2EN(new MapFA2EN.FA2ENDelegate(_sendEntryFA2EN));
		}
		
		public MapFA2EN readMapTableFromTRL8080(){
			return _requestMap();
		}

		//_____________________________________________________
		// property methods
		
		public string getProp(string key){
			// Progress is written by the transferring thread and may be read from another; a
			// missing key gives "" rather than null.
			lock(_props){
				if(_props.ContainsKey(key))
					return (string) _props[key];
			}
			return "";
		}
		
		public void setProp(string key, string value){
			lock(_props){
				if(!_props.ContainsKey(key))
					_props.Add(key, value);
				else
					_props[key] = value;
			}
		}
		
		//_____________________________________________________
		// comm link methods
		
		public int recvByte(){
			try{
				return _port.ReadByte();
			} catch(System.IO.IOException e){
				Dbg.putLine("SelrotraIO._sendPacket(); I/O exception: {0}", e.ToString());
			} catch(System.TimeoutException e){
				Dbg.putLine("SelrotraIO._sendPacket(); Timeout exception: {0}", e.ToString());
			} catch{
				Dbg.putLine("SelrotraIO._sendPacket(); Undeterminable exception");
			}
			return 0;
		}
		
		public int sendBytes(byte[] bytes, int iOffset, int iCount){
			try{
				Dbg.putLine("send>>{0}", Dbg.asString(bytes));
				// The receive thread sends the gateway configuration while a caller may already be
				// sending its first request; one write at a time keeps both whole.
				lock(_port){
					_port.Write(bytes, iOffset, iCount);
				}
				return iCount;
			} catch(System.IO.IOException e){
				Dbg.putLine("SelrotraIO._sendPacket(); I/O exception: {0}", e.ToString());
			} catch(System.TimeoutException e){
				Dbg.putLine("SelrotraIO._sendPacket(); Timeout exception: {0}", e.ToString());
			} catch{
				Dbg.putLine("SelrotraIO._sendPacket(); Undeterminable exception");
			}
			return 0;
		}
		
		private void _sendPacket(byte[] bytes){
			if( isConnected() )
				sendBytes(bytes, 0, bytes.Length);
		}
		
		/// <summary>
		/// Replies are matched by the request's first byte, the command id. The slot is reset
		/// before sending so an older signal cannot end this wait; a timeout or closed port gives
		/// false.
		/// </summary>
		private bool _sendRequestAndWaitForResponse(byte[] requestBytes, int msExpectResponse){
			if( isConnected() ){
				int	cmdID = (int) requestBytes[0];
				_eReset(cmdID);
				_sendPacket(requestBytes);
				return _eWait(cmdID, msExpectResponse);
			}
			return false;
		}
		
		private bool _sendRequestAndWaitForResponse(byte[] requestBytes){
			return _sendRequestAndWaitForResponse(requestBytes, EXPECT_RESPONSE_WITHIN);
		}
		
		/// <summary>
		/// EN goes before FA. Success needs a reply whose first payload byte is nonzero;
		/// tally_progress moves only on a reply.
		/// </summary>
		private bool _sendEntryFA2EN(int idx, int fa, int en){
			int	cmdID = CMD_MAP_PUSH;
			SelrotraPacket p = new SelrotraPacket(cmdID);
			p.writeTriple(en);
			p.writeTriple(fa);
			if( _sendRequestAndWaitForResponse(p.dupAsCookedPacketBytes()) ){
				PacketBuffer rsp = _responses[cmdID];
				bool success = rsp.peek(INDEX_PAYLOAD) != 0x00;
				setProp("tally_progress", idx.ToString());
				return success;
			}
			return false;
		}
		
		/// <summary>
		/// The index is a little-endian word at the payload offset; the reply holds EN then FA.
		/// Both outputs stay 0 unless this returns true.
		/// </summary>
		private bool _queryMapping(int idx, out int en, out int fa){
			int	cmdID = CMD_MAP_PULL;
			SelrotraPacket p = new SelrotraPacket(cmdID);
			p.seek(INDEX_PAYLOAD);
			p.writeWordLittleEndian(idx);
			en = fa = 0;
			if( _sendRequestAndWaitForResponse(p.dupAsCookedPacketBytes()) ){
				PacketBuffer rsp = _responses[cmdID];
				if( rsp.size() > 0 ){
					rsp.seek(INDEX_PAYLOAD);
					en = rsp.readTriple();
					fa = rsp.readTriple();
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The TRL8080 provides methods for iterating over the EN/FA mapping table
		/// but does not provide facilities to determine the number of entries in 
		/// in the table except by binary search, which is what this function does.
		/// 
		/// (note that there's a section in the API document that discusses how to do
		/// this that seem to intimate how an indefinite number of nodes can be associated
		/// with an TRL8080 board... *hmph*!)
		/// </summary>
		private int _binarySearchForSize(int iMin, int iMax){
			int	en, fa, i;
			i = iMin;
			while( iMax >= iMin ){
				i = iMin + ((iMax-iMin) / 2);
				bool good = _queryMapping( i, out en, out fa )
					&& en != 0 && fa != 0;
				if( !good )	iMax = i - 1;
				else		iMin = i + 1;
			}
			// The first index that failed, which is the number of entries.
			return iMin;
		}
		
		/// <summary>
		/// The TRL8080 has a built-in array of mapping entries, each of which maps a 
		/// "fire address" (#define'd as equal to the EN by the TRL API) to a user-specified
		/// "entry number"... that is, a mapping table.  This method reads that table
		/// into this object's working MapFA2EN.
		/// </summary>
		private MapFA2EN _requestMap(){
			// The same map instance is cleared and refilled on every read, so a map returned
			// earlier changes too.
			_map.Clear();
			int sz = _binarySearchForSize(0, TRL8080_MAX_ENTRIES);
			setProp("total_progress", sz.ToString());
			int i;
			// Stops at the first zero FA or EN; an index whose query fails is skipped, not taken
			// as the end.
			for(i=0; i<TRL8080_MAX_ENTRIES; i++){
				int fa, en;
				if( _queryMapping( i, out en, out fa ) ){
					if( fa == 0 || en == 0)
						break;
					setProp("tally_progress", i.ToString());
					_map.AddFA2EN(fa, en);
				}
			}
			// Replaces the estimate with where the scan stopped, so tally and total match at the
			// end.
			setProp("tally_progress", i.ToString());
			setProp("total_progress", i.ToString());
			return _map;
		}

		/// <summary>
		/// The board counts as present when a read of entry 0 gets a reply.
		/// </summary>
		private bool _pingTRL8080(int msWaitForResponse){
			int	en, fa;
			return _queryMapping(0, out en, out fa);
		}
		
		
		
		//_____________________________________________________
		// communication thread loop
		// :: also inside thread loop are transceiver functions
		// founded on the basis of selrotraPacket.cs

		private void _ioProc(){
			sendPayload ( 
				  CMD_GATEWAY_CONFIGURATION
				, 0
				, new byte[] { 0x01, CMD_GATEWAY_CONFIGURATION, 0x01 } 
				);
			while( isConnected() ){
				// handle i/o exceptions at thread level
				try{
					int		cmd, len, val;
					int		checksum=0;
					// A frame is cmd, len, payload up to index len-1, then a checksum byte; len
					// counts cmd and len but not the checksum. With len 5: cmd, len, three payload
					// bytes, checksum, six bytes in all, hence capacity len+1.
					checksum += cmd = recvByte();
					checksum += len = recvByte();
					int		i;
					int		lenExclusive	= len;
					int		lenWithChecksum = len + 1;
					PacketBuffer buff = _responses[cmd];
					buff.setCapacity(len+1);
					buff.rewind();
					buff.writeByte(cmd);
					buff.writeByte(len);
					for(i=2; i<lenExclusive; i++){
						checksum += val = recvByte();
						buff.writeByte(val);
					}
					buff.writeByte(val = recvByte());
					checksum += val;
					// The sum is never truncated and no byte is below 0, so it is zero only when
					// every read gave 0, which recvByte returns on failure: nothing arrived, or the
					// port has closed, which ends the loop at its test.
					if( checksum == 0 ) continue;
					
					if( isConnected() ){
						byte[]	bdata		= buff.dupBytes();
						// A checksum mismatch is only logged; the reply is still stored and
						// signalled.
						int		initialber	= SelrotraPacket.calcChecksum(bdata, 0, lenExclusive);
						string	sstatus		= "";
						if( val != initialber )
							sstatus = string.Format("  (FYI:checksum is 0x{0:X2} and expected 0x{1:X2})", val, initialber);
						Dbg.putLine("recv<<{0}{1}", Dbg.asString(bdata), sstatus);
					}
						
					isConnected();
					// Signalled only after the whole frame is buffered, so the waiter reads a
					// complete reply.
					_eSet(cmd);
				} catch(System.IO.IOException e){
					// happens when the port is closed while reading it
					if( !isConnected() )
						Dbg.putLine("SelrotraIO._ioProc(); Exception: {0}", e.ToString());
					break;
				} catch {
					// ensure that Abort() works
					break;
				}
			}
		}
		
		//_____________________________________________________
		// inter-thread communication

		private bool _inRange(int index){ return index>=0 && index<NUM_CMDS; }
		/// <summary>
		/// Ids outside 0..255 are ignored, and waiting on one returns false.
		/// </summary>
		private void _eReset(int index)			{ if( _inRange(index) ) _responses[index].Reset(); }
		private void _eSet(int index)			{ if( _inRange(index) ) _responses[index].Set(); }
		private bool _eWait(int index, int msWait){ return _inRange(index) && _responses[index].WaitOne(msWait); }
		private void _eSetAll(){
			foreach( PacketBuffer b in _responses )
				b.Set();
		}
	}
}
