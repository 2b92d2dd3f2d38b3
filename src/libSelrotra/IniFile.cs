/*
 * Keeps INI sections as nested dictionaries whose section and key names ignore case, and reads and
 * writes them as text files. LoadIniFile merges into the current contents and skips reading when
 * the same file name is asked for again and its last-write time matches the one recorded at the
 * last load or save. Clear empties the data and forgets the file name, so the next load reads
 * again.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace libSelrotra {
    public class IniFile {
        string _filename;
        Dictionary<string, Dictionary<string, string>> _ini;
        /// <summary>
        /// Last-write time of _filename as of the last load or save, compared in _isCached.
        /// </summary>
        DateTime _modified = new DateTime( 0 );

        public IniFile() {
            Clear();
        }
        public bool IsEmpty() {
            return _ini.Count == 0;
        }
        public string GetValue( string s, string k ) {
            string v = null;
            // Returns null when either the section or the key is missing.
            if ( _ini.ContainsKey( s ) && _ini[s].ContainsKey( k ) )
                v = _ini[s][k];
            return v;
        }
        public void Update( string s, string k, string v ) {
            if ( ! _ini.ContainsKey( s ) )
            {
                // Each new section's keys also ignore case, so a lookup for "KEY" finds a value
                // stored as "key".
                _ini[s] = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
            }
            _ini[ s ][ k ] = v;
        }
        public void SaveIniFile( string filename ) {
            using ( StreamWriter wrt = new StreamWriter(filename) ) {
                // Starts with a comment line, which LoadIniFile skips when reading the file back.
                wrt.WriteLine( "; - IniFile" );
                foreach ( KeyValuePair<string, Dictionary<string, string>> pair in _ini ) {
                    wrt.WriteLine( "[{0}]", pair.Key );
                    foreach ( KeyValuePair<string, string> pair2 in pair.Value ) {
                        wrt.WriteLine( "{0}={1}", pair2.Key, pair2.Value ) ;
                    }
                }
            }
            _updateCacheInfo( filename );
        }

        public void LoadIniFile( string filename ) {
            // Decided before _updateCacheInfo records the new name and time; computed afterwards,
            // the file would always look cached.
            bool reload = !_isCached( filename ) && File.Exists( filename );
            _updateCacheInfo( filename );
            if ( reload ) {
                using ( StreamReader rdr = new StreamReader(filename) ) {
                    string txt;
                    // Key lines that come before any section header are stored under a section
                    // with an empty name.
                    string s = "";
                    while ( (txt = rdr.ReadLine()) != null) {
                        txt = txt.Trim();
                        if ( txt.Length == 0 || txt [0] == ';' )
                            continue;
                        if ( txt[0] == '[' )
                            s = txt.Trim( new char[]{'[', ']'} ).Trim();
                        else {
                            // Splits at the first '=' only: "a=b=c" stores key "a" with value
                            // "b=c". Lines without '=' are dropped, and blanks around the '=' stay
                            // part of the key or value.
                            string[] terms = txt.Trim().Split( new char [] {'='}, 2 );
                            if ( terms.Length == 2 )
                                Update( s, terms[0], terms[1] );
                        }
                    }
                }
            }
        }
        public void Clear() {
            _ini = new Dictionary<string, Dictionary<string, string>>( StringComparer.OrdinalIgnoreCase );
            // Forgets the cache too, so the next load reads the file again.
            _filename = null;
        }
        private bool _isCached( string filename ) {
            if ( _ini == null )
                return false;
            if ( filename != _filename )
                return false;
            if ( _modified != File.GetLastWriteTime( filename ) )
                return false;
            return true;
        }
        private void _updateCacheInfo( string filename ) {
            _filename = filename;
            _modified = File.GetLastWriteTime( filename );
        }
    }

}
