/*
 * Builds the help and module paths under the application's base directory, maps help keywords to
 * numeric help topic ids, and checks licences through the Sylarel licence utilities. The static
 * constructor fills the path fields once, before the class is first used, so every caller sees the
 * same values.
 */
using Sylarel.Interop;
using System;
using System.IO;
using System.Windows.Forms;

namespace NCKoridor.Util
{
    public class CUtils
    {      
        private const string HELP_FILE_NAME = "NCCorridor.chm";
        internal static string BaseDirectory;

        internal static string HelpDirectory;

        internal static string HelpFilePath;

        public static string NcKoridorDirectory;        

        /// <summary>
        /// HelpFilePath is built from HelpDirectory, so the order of these assignments matters.
        /// </summary>
        static CUtils()
        {
            BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            HelpDirectory = BaseDirectory + @"HELP" + Path.DirectorySeparatorChar;
            HelpFilePath = HelpDirectory + HELP_FILE_NAME;            
            NcKoridorDirectory = BaseDirectory + @"MODUL\NCKORIDOR\";
        }    

        /// <summary>
        /// Any keyword not listed, including null, falls through to 0.
        /// </summary>
        internal static uint GetHelpID(string keyword)
        {
            switch (keyword)
            {
                case "CorridorFinderOperator":
                    return 1;
                case "PrepareCorridorParametersOperator":
                    return 2;
                case "CostCalculatorOperator":
                    return 3;
                case "Criterias":
                    return 4;
                default:
                    return 0;
            }
        }

        #region Licence

        public static bool ExistNetproLicence            
        {
            get
            {
                string tmp_licence_text = "";
                // The licence text comes back through the ref argument, and the check passes only
                // when the call succeeds and that text contains an 8 anywhere in it.
                if (SylarelApplication.Current.LicenseUtils.NC_CheckLicenceEx("NETPRO.DLL", "NETPRO.LIS", ref tmp_licence_text)
                    && tmp_licence_text != null && tmp_licence_text.Contains("8"))
                {
                    // 8 Netpro lisans tipi
                    return true;
                }
                
                return false;
            }
            
        }

        public static bool ExistKoridorLicence
        {
            get
            {
                string tmp_licence_text = "";
                // Only the return value of the check decides the result; the licence text it
                // returns is not looked at.
                if (SylarelApplication.Current.LicenseUtils.
                    NC_CheckLicenceEx("NcKoridor.DLL", "NcKoridor.LIS", ref tmp_licence_text))
                {
                    return true;
                }                
                    
                return false;
            }
        }


        #endregion
    }
}
