/*
 * Writes debug-trace lines stamped with date and milliseconds, and formats byte arrays as
 * two-digit hex separated by spaces, so {1, 171} gives "01 AB".
 */
using System;

namespace libSelrotra {
    public class Dbg {
        public static void putLine( string fmt, params object[] args ) {
            putLine( string.Format( fmt, args ) );
        }
        public static void putLine( string txt ) {
            System.Diagnostics.Debug.WriteLine( DateTime.Now.ToString( "MM/dd/yy HH:mm:ss.FFF" ) + " " + txt );
        }

        public static string asString( byte[] a ) {
            string s = "";
            for ( int i = 0; i < a.Length; i++ )
                s += string.Format( " {0:X2}", a[i] );
            return s.Trim();
        }
    }
}
