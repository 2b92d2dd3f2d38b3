/*
 * Wraps SerialPort behind a property interface. CommPort, Settings and InputLen are plain stored
 * values that take effect only when PortOpen is set to true, which builds the port name, parses
 * the comma-separated settings and opens the port. Setting PortOpen to false closes it. Input
 * reads bytes already waiting and Output writes a string, both converting through the system
 * default encoding via StrUtils.
 */
using System;
using System.IO.Ports;

namespace AldaRia {
    public class ComPort {
        private SerialPort _port = new SerialPort();
        private string _sPort = "COM?";
        /// <summary>
        /// Port number, turned into the name "COMn" only at open time, so a change made while the
        /// port is open is not applied until it is closed and reopened.
        /// </summary>
        private short _iPort;
        // Starts as the MSComm control did, so a port can be tried before any settings are set.
        private string _sSettings = "9600,N,8,1";
        /// <summary>
        /// Only matters as 1 or less versus more: 1 or less makes Input return one character per
        /// read, any larger value returns every byte waiting.
        /// </summary>
        private int _iInputLen;

        public short CommPort {
            get { return _iPort; }
            set { _iPort = value; }
        }

        public string Settings {
            get { return _sSettings; }
            set { _sSettings = value; }
        }

        public int InputLen {
            get { return _iInputLen; }
            set { _iInputLen = value; }
        }

        public bool PortOpen {
            get { return _isOpen(); }
            set {
                bool open = value;
                if ( open ) {
                    // Opening an already open port does nothing, so settings changed in the
                    // meantime are not applied.
                    if ( ! _isOpen() ) {
                        _sPort = String.Format( "COM{0}", _iPort );
                        _port.PortName = _sPort;
                        _port.Handshake = Handshake.None;
                        // Reads never time out, but Input only reads bytes already counted as
                        // waiting; a write that does not finish within 1000 ms throws a timeout.
                        _port.ReadTimeout = -1;
                        _port.WriteTimeout = 1000;

                        // Example: "9600,N,8,1" gives baud 9600, parity N, 8 data bits and 1 stop
                        // bit; fields after the fourth are ignored, and fewer than four throw the
                        // IOException below.
                        string[] parms = _sSettings.Split( ',' );
                        if ( parms.Length >= 4 ) {
                            int j = 0;
                            int b = 9600;
                            int.TryParse( parms[j++], out b );
                            string pr = parms[j++];
                            int d = 1;
                            int.TryParse( parms[j++], out d );
                            string stp = parms[j++];

                            _port.BaudRate = b;
                            // The letter is matched without regard to case; N and any letter other
                            // than E, O, M or S give no parity.
                            switch ( pr.ToUpper() ) {
                                case "E": _port.Parity = Parity.Even; break;
                                case "O": _port.Parity = Parity.Odd; break;
                                case "M": _port.Parity = Parity.Mark; break;
                                case "S": _port.Parity = Parity.Space; break;
                                default: _port.Parity = Parity.None; break;
                            }
                            _port.DataBits = d;
                            // Matched exactly as text; a value other than the four listed leaves
                            // the port's current StopBits in place.
                            switch ( stp ) {
                                case "0": _port.StopBits = StopBits.None; break;
                                case "1": _port.StopBits = StopBits.One; break;
                                case "2": _port.StopBits = StopBits.Two; break;
                                case "1.5": _port.StopBits = StopBits.OnePointFive; break;
                            }
                            libSelrotra.Dbg.putLine( "op=comOpen port={0} parms=\"{1},{2},{3},{4}\" parameters=\"{5}\"",
                                _sPort, _port.BaudRate, _port.Parity, _port.DataBits, _port.StopBits, _sSettings );

                            _port.Open();

                        } else {
                            throw new System.IO.IOException( String.Format( "Invalid Settings:\"{0}\"", _sSettings ) );
                        }
                    }
                } else {
                    if ( _isOpen() ) {
                        libSelrotra.Dbg.putLine( "op=comClose port={0}", _sPort );
                        _port.Close();
                    }
                }
            }
        }
        public string Input {
            get {
                // Returns null, not an empty string, when nothing is waiting.
                int n = _port.BytesToRead;
                if ( n <= 0 )
                    return null;
                if ( _iInputLen <= 1 )
                    n = 1;
                byte[] b = new byte[n];
                for ( int i = 0; i < n; i++ ) {
                    b[i] = (byte)(_port.ReadByte());
                }
                string s = libSelrotra.StrUtils.stringFromBytes( b );
                return s;
            }
        }
        public string Output {
            set {
                string s = value;
                byte[] b = libSelrotra.StrUtils.bytesFromString( s );
                // The whole encoded buffer is written in one call, subject to the 1000 ms write
                // timeout.
                _port.Write( b, 0, b.Length );
            }
        }
        private bool _isOpen() {
            return _port.IsOpen;
        }
    }

}
