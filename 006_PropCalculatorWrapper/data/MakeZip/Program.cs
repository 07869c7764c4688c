using System;
using System.IO;
using Ionic.Zip;

namespace MakeZip
{
    /// <summary>
    /// Packs the files of a folder into a zip with the password the engine opens MolecularBased.zip with (MolModelZip).
    /// Usage: MakeZip folder zipfile
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string[] files = Directory.GetFiles(args[0]);
            Array.Sort(files, StringComparer.Ordinal);
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "ApropMolecularBased100";
                foreach (string file in files)
                    zip.AddFile(file, "");
                zip.Save(args[1]);
            }
        }
    }
}
