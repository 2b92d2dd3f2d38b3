using Microsoft.Win32;

namespace AldaRia {
    /// <summary>
    /// The settings store: each section is one registry key under VersionInfo.m_strRegistry.
    /// </summary>
    public class WinReg {
        public static string GetValue( string section, string key ) {
            // Null when the section or the value does not exist yet.
            object v = Registry.GetValue( _keyName( section ), key, null );
            return v == null ? null : v.ToString();
        }
        public static void SetValue( string section, string key, string value ) {
            Registry.SetValue( _keyName( section ), key, value );
        }
        private static string _keyName( string section ) {
            return VersionInfo.m_strRegistry + "\\" + section;
        }
    }
}
