namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// An assembly the plug-in loads as an additional module: its file, path and module names.
    /// </summary>
    public class PlugInInfo
    {
        public string DllName { get; set; }
        public string DllPath { get; set; }
        public string MappingName { get; set; }
        public string ModuleName { get; set; }
    }
}
