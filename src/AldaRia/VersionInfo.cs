using System;

namespace AldaRia
{
	public class VersionInfo
	{

		public static readonly string m_strVersionNum			= "2.0.5";
		public static readonly string m_strCopyright			= "Copyright 2003-2013";
		public static readonly string m_strProgramTitle			= "Northwind RX900 Utility";
		public static readonly string m_strCompany				= "Northwind Alarm Co";
		public static readonly string m_strAddress				= "100 Example Road, Suite 1, Sampletown, 00000";
		public static readonly string m_strPhone				= "(555) 010-0100";
        public static readonly string m_strLinkSupport          = "http://support.northwind.example";
		public static readonly string m_strRegistry				= @"HKEY_CURRENT_USER\Software\Northwind Alarm Co\RX900";
		public static readonly string m_strNil					= "";	
        public static string docsPath (){
                string personalData = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // The subfolder is appended as a fixed relative path to whatever folder
                // Environment.GetFolderPath returns for Personal.
                return personalData + @"\Northwind Alarm Co\RX900";
        }
        public static string appPath() {
           return System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        }
      
	}
}
