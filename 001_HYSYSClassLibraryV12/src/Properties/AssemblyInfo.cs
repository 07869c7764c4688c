namespace BelneLia.TorroRex
{
	internal class AfamCommonAssemblyInfo
	{
		public const string CompanyName = "Example Software, Inc.";

		public const string LegalTrademark = "ExampleSoft is a registered trademark of Example Software, Inc.";

		public const string LegalCopyright = "Copyright © 2020 Example Software, Inc.";

		public const string ProductName = "Example Assay Management";

		public const string AssemblyVersion = "7.0.0.389";

		public const string FileNumberVersion = "7.0.0.389";

		public const string ixreRioVersion = "V12";

		public const string AssemblyName = "";

		public const string AssemblyTitle = "";

		public const string AssemblyDescription = "";

		public const string AssemblyProductWithVersion = ProductName + " " + ixreRioVersion;

		public const short AssemblyCopyrightFrom = 2013;

		public const short AssemblyCopyrightTo = 2020;

		public const string AssemblyCopyrightFrom_string = "2013";

		public const string AssemblyCopyrightTo_string = "2020";
	}
}
