/*
 * Provides Visual Basic style helpers for code written in that style. Conversion turns a byte into
 * hex or an int and wraps Val. Strings mirrors Asc, Chr, Len, Mid, Right and UCase with 1-based
 * positions, and converts single characters through the system ANSI code page.
 */
using System;
using System.Text;

namespace AldaRia {
    public class Conversion {
        public static string Hex( byte b ) {
            // No zero padding: 10 gives "A", 255 gives "FF".
            return string.Format( "{0:X}", b );
        }
        public static int Int( byte b ) {
            return (int)b;
        }
        public static double Val( string s ) {
            // Visual Basic's Val: the leading number only, "&H" hex, blanks skipped, 0 for none.
            return Microsoft.VisualBasic.Conversion.Val( s );
        }
    }
    public class Strings {
        public static byte Asc( char ch ) {
            // The character's byte in the system ANSI code page, the reverse of Chr.
            return Encoding.Default.GetBytes( new char[]{ch} )[0];
        }
        public static string Chr( byte charCode ) {
            return Encoding.Default.GetString( new byte[]{charCode} );
        }
        public static string Chr( int charCode ) {
            return Chr( (byte)charCode );
        }
        public static int Len( string s ) {
            return s.Length;
        }
        public static string Mid( string s, int i1, int n ) {
            // Converts the 1-based start to a 0-based index: Mid("ABCDE", 2, 3) gives p = 1 and
            // returns "BCD".
            int p = i1 - 1;
            // A start before 1 or a range running past the end returns an empty string instead of
            // throwing.
            if ( p < 0 || p + n > s.Length )
                return "";
            return s.Substring( p, n );
        }
        public static string Right( string s, int n ) {
            // Asking for more characters than the string has returns the whole string.
            if ( n > s.Length )
                return s;
            return s.Substring( s.Length - n );
        }
        public static string UCase( string s ) {
            return s.ToUpper();
        }
    }
}
