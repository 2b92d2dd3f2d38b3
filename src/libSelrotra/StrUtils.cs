/*
 * Joins paths with backslashes, converts between strings and bytes with the system default
 * encoding, and writes bytes as hex escapes.
 */
using System;
using System.Text;

namespace libSelrotra {
    public class StrUtils {
        static public string joinPath( string path, string filename ) {
            // Exactly one backslash is left between the parts: joinPath("C:\logs\", "\a.log")
            // gives "C:\logs\a.log".
            path = path.TrimEnd( '\\' ) + '\\' + filename.TrimStart( '\\' ) ;
            path = path.TrimEnd( '\\' );
            return path ;
        }
        static public string strOfHex( byte[] a ) {
            string s = "";
            for ( int i = 0, n = a.Length; i < n; i++ )
                s += string.Format( "\\x{0:X2}", a[i] & 0xFF );
            return s;
        }
        static public string strOfHex( string s ) {
            byte[] a = bytesFromString( s );
            return strOfHex( a );
        }
        static public string stringFromBytes( byte[] a ) {
            return Encoding.Default.GetString( a );
        }
        static public byte[] bytesFromString( string s ) {
            return Encoding.Default.GetBytes( s );
        }
    }
}
