using System;
using System.IO;
using Ionic.Zip;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{

  /// <summary>
  /// Lazily opens and caches two zips: the shared models zip and one version-specific zip. Each
  /// stays open until CloseZip disposes it and clears its field.
  /// </summary>
  public static class MolModelZip
  {
    static ZipFile zipfile = null;
    static ZipFile versionZip = null;

    /// <summary> Open the models zip file </summary>
    /// <returns>Returns a ZipFile</returns>
    public static ZipFile OpenZip()
    {
      // Only the first call reads the file. Later calls return the same cached instance until
      // CloseZip runs.
      if (zipfile == null)
      {
        string fname = PropCalculatorWrapper.GetMolecularBased();
        zipfile = ZipFile.Read(fname);
      }
      return zipfile;
    }
    
    /// <summary> Open the version-specific models zip file </summary>
    /// <param name="version">Version of the data file to load</param>
    /// <returns>Returns a ZipFile</returns>
    public static ZipFile OpenZip(string version)
    {
      // Every versioned call disposes the previous version zip and reads the file again. A ZipFile
      // returned earlier must not be used after the next call.
      if (versionZip != null)
      {
        versionZip.Dispose();
        versionZip = null;
      }
      if (versionZip == null)
      {
        string fname = PropCalculatorWrapper.GetMolecularBased(version);
        versionZip = ZipFile.Read(fname);
      }
      return versionZip;
    }
    

    /// <summary> Close the models zip file </summary>
    public static void CloseZip()
    {
      if (zipfile != null)
      {
        zipfile.Dispose();
        zipfile = null;
      }
      if (versionZip != null)
      {
        versionZip.Dispose();
        versionZip = null;
      }
    }

    /// <summary> Open a file within the models zip file </summary>
    /// <param name="fname">Name of the file</param>
    /// <returns>Returns an openned filestream</returns>
    public static Stream OpenFile(string fname)
    {
      // Returns null when the entry is missing or extraction throws, so callers must check for
      // null. The whole entry is buffered in memory.
      Stream ret = null;
      ZipFile zip = OpenZip();
      if (zip != null)
      {
        ZipEntry z = zip[fname];
        if (z != null)
        {
          ret = new MemoryStream();
          try
          {
            z.ExtractWithPassword(ret, "ApropMolecularBased100");
            // Rewinds the stream so the caller reads from the start, not from the end of the
            // extracted data.
            ret.Position = 0;
          }
          catch (Exception e)
          {
            ret.Dispose();
            ret = null;
          }
        }
      }
      return ret;
    }
    
    
    /// <summary>
    /// Open a file within the version-specific models zip file
    /// </summary>
    /// <param name="fname">Name of the file</param>
    /// <param name="version">Version of the data file to load</param>
    /// <returns>Returns an openned filestream</returns>
    public static Stream OpenFile(string fname, string version)
    {
      Stream ret = null;
      ZipFile zip = OpenZip(version);
      if (zip != null)
      {
        ZipEntry z = zip[fname];
        if (z != null)
        {
          ret = new MemoryStream();
          try
          {
            z.ExtractWithPassword(ret, "ApropMolecularBased100");
            ret.Position = 0;
          }
          catch (Exception e)
          {
            ret.Dispose();
            ret = null;
          }
        }
      }
      return ret;
    }

    /// <summary> Close a file within the models zip file </summary>
    /// <param name="stream">Stream to close</param>    
    public static void CloseFile(Stream stream)
    {
      if (stream != null)
        stream.Dispose();
    }

  }
}
