/*
 * Saves and loads integer tables as comma-separated text. saveTable writes a header line and then
 * one row per array. loadTable replaces the list's contents with the rows it parses, treating the
 * first line as a header unless it starts with a digit.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace libSelrotra {
    public class MiscUtils {
        public static void saveTable( string filename, List<int[]> tbl, string header ) {
            using ( StreamWriter wrt = new StreamWriter( filename ) ) {
                wrt.WriteLine( header );
                foreach ( int[] row in tbl ) {
                    List<string> l = new List<string>();
                    foreach ( int v in row ) {
                        l.Add( v.ToString() );
                    }
                    wrt.WriteLine( string.Join( ",", l.ToArray() ) );
                }
            }
        }
        public static void loadTable( string filename, List<int[]> tbl ) {
            tbl.Clear();
            using ( StreamReader rdr = new StreamReader( filename ) ) {
                string txt;
                int nLine = 0;
                while ( (txt = rdr.ReadLine()) != null ) {
                    // The first line is kept only if it starts with a digit, so a file without a
                    // header loses no row; every later line is always parsed.
                    if ( nLine++ != 0 || "0123456789".IndexOf( txt[0] ) != -1 ) {
                        string[] terms = txt.Split( new char [] {','} );
                        int v;
                        // A row is kept only with two or more fields and a first field that parses
                        // as an int; "3, x,7" becomes {3, 0, 7} because a field that does not
                        // parse is stored as 0.
                        if ( terms.Length >= 2 && int.TryParse( terms[0].Trim(), out v ) ) {
                            int[] row = new int[terms.Length];
                            // v is reused here as the column index.
                            v = 0;
                            foreach ( string t in terms ) {
                                int.TryParse( t.Trim(), out row[v++] );
                            }
                            tbl.Add( row );
                        }
                    }
                }
            }
        }
    }
}
