// Stand-in for the shell's string resources (BelneLia.TorroRex.Localization): the texts the parts show or send.
namespace BelneLia.TorroRex.Localization
{
    public static class VALVARIABasicScreensResource
    {
        public static string MenuItem_MakeFCCReady { get { return "Make FCC Ready"; } }
        public static string MenuItem_CharacterizeAllAssaysCutProperties { get { return "Characterize All Assays by Cut Properties"; } }
        public static string MenuItem_CharacterizeAllAssaysBulkProperties { get { return "Characterize All Assays by Bulk Properties"; } }
        public static string MessageInvalidFP { get { return "Fluid package {0} is not valid."; } }
        public static string MessageNoValidFPExists { get { return "No valid fluid package exists."; } }
        public static string MessageAssayWithoutFP { get { return "Assay {0} has no fluid package."; } }
        public static string MessageAssayWithInvalidFP { get { return "Fluid package {0} of assay {1} is not valid."; } }
        public static string MessageAssayWithoutResults { get { return "Assay {0} has no characterized results."; } }
        public static string MessageAssayRecutPTFailed { get { return "Recutting the property table of assay {0} failed."; } }
        public static string Text_AssaySource_ConvertedFromRefsys { get { return "Converted from RefSYS"; } }
    }

    public static class VALVARIAShellResource
    {
        public static string Shell_ProductName { get { return "Example Assay Management"; } }
    }
}
