/*
 * Appends timestamped lines to a log file in a chosen folder. SetFolder closes any open writer and
 * sets the file path, and Log opens that file on first use afterwards and keeps it open until
 * Close or the next SetFolder. Until SetFolder has been called, Log writes nothing.
 */
using System;
using System.IO.Ports;
using System.IO;

namespace AldaRia {
    public class AuditFile {
        private StreamWriter _wFile;
        private string _sFilename;

        public void SetFolder( string path ) {
            Close();
            _sFilename = libSelrotra.StrUtils.joinPath( path, "RX900UT.LOG" );
        }

        public void Close() {
            if ( _wFile != null ) {
                _wFile.Close();
                _wFile = null;
            }
        }

        public void Log( string msg ) {
            if ( _wFile == null )
                if ( _sFilename != null ) {
                    bool append = true;
                    // Opened in append mode so earlier entries stay; AutoFlush puts each line on
                    // disk as soon as it is written.
                    _wFile = new StreamWriter( _sFilename, append );
                    _wFile.AutoFlush = true;
                }
            if ( _wFile != null ) {
                DateTime now = DateTime.Now;
                // Stamp is month/day/two-digit year and 24-hour time, followed by one space and
                // the message.
                _wFile.WriteLine( now.ToString( "MM/dd/yy HH:mm:ss" ) + " " + msg );
            }
        }
        public void Log( string fmt, params object[] parms ) {
            Log( String.Format( fmt, parms ) );
        }
    }
}
