/*
 * Holds one composition profile and turns it into per-component mole, mass and volume fractions. A
 * profile consists of the distributions in dists, the class weights in wtProf and the four values
 * in param, together with a quality flag for each component. Every constructor loads the
 * MolModelGenToSignals tables first and then calls ComputeAssayProf. That method walks the
 * generator table MolModelGenToSignals.gens and multiplies the distribution probabilities for each
 * component. It then zeroes components excluded by global limits and normalizes all three fraction
 * kinds within each molecular type. LoadProfile and SaveProfile read and write the same sectioned
 * CSV layout. The query methods read the fraction arrays that the last compute call left behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper {
  public class MolModelProf {
    /// <summary>
    /// Count of entries in paramType. FindParam scans this many names, and LoadProfile sizes param
    /// to this length.
    /// </summary>
    public static int nParam = 4;
    /// <summary>
    /// Parameter names in index order. FindParam matches against them, SaveProfile writes them as
    /// row labels, and CVisc reads and writes index 0.
    /// </summary>
    public static readonly string[] paramType = {
      "K0", "K1", "K2", "K3"
    };

    /// <summary>
    /// Returned by ToString. LoadProfile sets it to the file or zip entry name it opens.
    /// </summary>
    private string profName;
    /// <summary>
    /// The constructors that take Dists keep the caller's array reference. LoadProfile replaces it
    /// with the result of CopyDists and then edits those entries in place, row by row.
    /// </summary>
    private MolModelDist[] dists;
    /// <summary>
    /// Weight per class as a fraction: the file's percent divided by 100. SaveProfile multiplies by
    /// 100 again on the way out.
    /// </summary>
    private double[] wtProf;
    private double[] param;
    /// <summary>
    /// moleFrac, massFrac and volFrac are allocated together on first use, with length NumberPure.
    /// After a compute call, each one sums to 1 within each molecular type that has any nonzero
    /// entry.
    /// </summary>
    private double[] moleFrac;
    private double[] massFrac;
    private double[] volFrac;
    /// <summary>
    /// Written only by SetAssaySignals, for components flagged USERINPUT or FIXED. Every other
    /// entry keeps whatever value it already had.
    /// </summary>
    private double[] storedProfMassFrac;
    /// <summary>
    /// Per-component flag. The compute methods and CheckFunctionsChosenByUser use it to decide
    /// which fractions come from the distributions and which come from supplied mass fractions.
    /// </summary>
    private DataQuality[] userSelectedMassFracDataQuality;
    /// <summary>
    /// Only read and written through FracSum and SetFracSum. None of the computations here use it.
    /// </summary>
    private double fracSum = 1.0;

    /// <summary>
    /// Marks an empty p1 or p2 cell. LoadProfile skips the p2 clip for it, and SaveProfile writes
    /// it back as an empty cell.
    /// </summary>
    public static double FEMPTY = -32767.0;

    /// <summary>
    /// Matching ignores case, and "C" is accepted as an alias for K0. For example, "k2" gives 2,
    /// "c" gives 0, and an unknown name gives -1, which LoadProfile treats as a row to skip.
    /// </summary>
    public static int FindParam(string name) {
      int x = -1;
      name = name.ToUpperInvariant();
      if (name == "C") name = "K0";
      for (int i = 0; i < nParam; i++) {
        if (paramType[i] == name) x = i;
      }
      return x;
    }

    public override string ToString() {
      return string.Format("CompProfile({0})", profName);
    }

    /// <summary>
    /// Keeps the caller's arrays as references, without copying them. The generator tables are
    /// loaded before ComputeAssayProf because that method reads MolModelGenToSignals.gens.
    /// </summary>
    public MolModelProf(string Name, MolModelDist[] Dists, double[] WtProf, double[] Param) {
      profName = Name;
      dists = Dists;
      wtProf = WtProf;
      param = Param;

      MolModelGenToSignals.LoadMolModelGenCSV();
      ComputeAssayProf();
    }

    /// <summary>
    /// Constructor that takes in the selected library version
    /// </summary>
    /// <param name="Name"></param>
    /// <param name="Dists"></param>
    /// <param name="WtProf"></param>
    /// <param name="Param"></param>
    /// <param name="afamSelectedVersion"></param>
    public MolModelProf(string Name, MolModelDist[] Dists, double[] WtProf, double[] Param, string afamSelectedVersion) {
      profName = Name;
      dists = Dists;
      wtProf = WtProf;
      param = Param;

      // Same as the constructor above, except the generator tables are loaded for the given
      // library version.
      MolModelGenToSignals.LoadMolModelGenCSV(afamSelectedVersion);
      ComputeAssayProf();
    }

    /// <summary>
    /// LoadProfile fills dists, wtProf and param from the file before the fractions are computed
    /// from them. The generator CSV is loaded again after the profile has been read.
    /// </summary>
    public MolModelProf(string loadedProfFileName, bool intern) {
      LoadProfile(loadedProfFileName, intern);
      MolModelGenToSignals.LoadMolModelGenCSV();
      ComputeAssayProf();
    }

    public MolModelProf(string loadedProfFileName, bool intern, string afamSelectedVersion) {
      // Both the profile and the generator tables use afamSelectedVersion, so the distribution
      // indices found in the file match the tables that ComputeAssayProf walks.
      LoadProfile(loadedProfFileName, intern, afamSelectedVersion);
      MolModelGenToSignals.LoadMolModelGenCSV(afamSelectedVersion);

      ComputeAssayProf();
    }


    /// <summary>
    /// Returns one flag per component, indexed like MolModelSignal.MolType. An entry is DATADRIVEN
    /// when its type maps to a raw-data class that the user selected; every other entry keeps the
    /// enum's default value. Only the keys of advClassesUserSelectedList are used. For example, if
    /// segment "S1" maps to class "X", and type 3 maps to "X", then every component of type 3 is
    /// marked.
    /// </summary>
    public DataQuality[] DataDrivenProf(Dictionary<string, string> SegmentToRawDataClassMapping,
                                        Dictionary<string, string> advClassesUserSelectedList,
                                        Dictionary<int, string> MolTypeToRawDataClassMapping) {

      //get all classes selected by user
      var classesSelectedByUser = new Dictionary<string, int>();
      foreach (KeyValuePair<string, string> kv in advClassesUserSelectedList) {
        string rawDataclass = "";
        // Segments with no mapping leave rawDataclass empty, and empty class names are never
        // added. A dictionary is used so that several segments naming the same class collapse into
        // one entry.
        if (SegmentToRawDataClassMapping.ContainsKey(kv.Key)) {
          rawDataclass = SegmentToRawDataClassMapping[kv.Key];
        }

        if (!classesSelectedByUser.ContainsKey(rawDataclass) && rawDataclass != "") {
          classesSelectedByUser.Add(rawDataclass, 1);
        }
      }

      /*create array of DataQuality entries, initialized to the default*/
      int[] molTypes = MolModelSignal.MolType();
      var dbDataQuality = new DataQuality[molTypes.Length];
      var molTypesWithRawData = new Dictionary<int, bool>();

      // The keys of MolTypeToRawDataClassMapping are unique, so each type is added at most once
      // here.
      foreach (KeyValuePair<int, string> kv in MolTypeToRawDataClassMapping) {
        if (classesSelectedByUser.ContainsKey(kv.Value)) {
          //datadriven component found for that type , mark molType
          molTypesWithRawData.Add(kv.Key, true);
        }
      }

      //for molTypes with rawData , mark the array entry as data driven
      for (int i = 0; i < dbDataQuality.Length; i++) {
        // molTypes[i] is the type of component i, so the membership test marks components by their
        // type.
        if (molTypesWithRawData.ContainsKey(molTypes[i])) {
          dbDataQuality[i] = DataQuality.DATADRIVEN;
        }
      }
      return dbDataQuality;
    }
    /// <summary>
    /// Reads a profile CSV. A first cell starting with VERSION records the file version. A DISTNAME
    /// row fixes the column positions, and the CLASS, PARAM and SEGMENTFREQ rows switch to the next
    /// section. Rows after a header are data for that section. Rows before any header, and rows
    /// with an empty first cell, are skipped.
    /// </summary>
    public bool LoadProfile(string loadedProfFileName, bool intern) {
      profName = loadedProfFileName;
      // The distribution and class lookups below depend on the generator tables, so these are
      // loaded before any row is parsed.
      MolModelGenToSignals.LoadMolModelGenCSV();

      Stream stream;
      // intern selects an entry inside the bundled zip through MolModelZip. Otherwise the path is
      // opened from disk.
      if (intern) {
        stream = MolModelZip.OpenFile(profName);
      } else {
        stream = File.OpenRead(loadedProfFileName);
      }

      if (stream == null) {
        if (intern) {
          Trace.WriteLine("Unable to find " + profName + " in MolecularBased.zip");
        } else {
          Trace.WriteLine("Unable to find " + profName);
        }
        return false; //unable to open file
      }

      //
      string VERSION_735 = "3.0.0.1"; // initial version for V6

      /*V6 Prof File Format:
      // Dist Line:
      // DistName | DistType | RangeL | RangeU | Location | Scale/p1 | Shape/p2 |
      //          |Gamma or  |        |        |  P-1     |          |          |
      //          |Uniform  |          |        |          |          |          |

      // MixVar Line:
      // MixVarName | Value |
      // SG1        |0.92   |
      // etc.
      */
      string FileVersion = string.Empty;
      int nComp = MolModelSignal.NumberPure();
      int nType = MolModelSignal.NumberType();

      // Each load starts from the distributions that CopyDists returns. wtProf and param start at
      // zero, so any class or parameter missing from the file stays at 0.
      dists = MolModelGenToSignals.CopyDists();
      wtProf = new double[nType];
      param = new double[nParam];
      var inv = System.Globalization.CultureInfo.InvariantCulture;

      using (var file = new CsvFileReader(stream)) {
        var row = new CsvRow();
        // Column positions stay at -1 until a DISTNAME header row is seen. Only then are they set
        // from that header's text.
        int distType = -1;
        int distRange = -1;
        int distRangeL = -1;
        int distRangeU = -1;
        int distLoc = -1;
        int distP1 = -1;
        int distP2 = -1;
        // Set to the P2 column. Data rows are padded up to this index so that reading a trailing
        // empty cell does not run past the end of the row.
        int distEnd = -1;
        int section = 0;

        while (file.ReadRow(row)) {
          if (row.Count < 1 || row[0] == "") {
            continue;
          }

          string cell0 = row[0].ToUpperInvariant();
          if (cell0.StartsWith("VERSION")) {
            // Takes the second cell as the version string, so a VERSION row needs at least two
            // cells.
            FileVersion = row[1].ToUpperInvariant();
          } else if (cell0.StartsWith("DISTNAME")) {
            // The order of the checks matters. RANGEL and RANGEU are tested before the exact
            // RANGE, "Location" matches the LOC prefix, and "Scale/p1" ends in P1. For example,
            // the header SaveProfile writes (DistName, DistType, RangeL, RangeU, Location,
            // Scale/p1, Shape/p2) gives type 1, RangeL 2, RangeU 3, loc 4, P1 5, P2 6, and
            // distRange stays -1.
            for (int i = 0; i < row.Count; i++) {
              cell0 = row[i].ToUpperInvariant();
              if (cell0.StartsWith("DISTTYPE")) {
                distType = i; // DistType
              } else if (cell0.StartsWith("RANGEL")) {
                distRangeL = i; // Range
              } else if (cell0.StartsWith("RANGEU")) {
                distRangeU = i; // Range
              } else if (cell0.Equals("RANGE")) {
                distRange = i; // Mc Sections
              } else if (cell0.StartsWith("LOC")) {
                distLoc = i; // Location
              } else if (cell0.EndsWith("P1")) {
                distP1 = i; // P1
              } else if (cell0.EndsWith("P2")) {
                distP2 = i; // P2
              }
            }
            section = 1;
            distEnd = distP2;
          } else if (cell0.StartsWith("CLASS")) {
            section = 2;
          } else if (cell0.StartsWith("PARAM")) {
            section = 3;
          } else if (cell0.StartsWith("SEGMENTFREQ")) {
            section = 4;
          } else if (section == 1) {
            // Short rows are padded with empty strings until index distP2 exists. This only helps
            // if P2 is the last column used.
            while (!(row.Count > distEnd)) {
              row.Add("");
            }
            cell0 = row[0].ToUpperInvariant(); // distname
            // Distribution names not found in the generator tables are ignored.
            int j = MolModelGenToSignals.FindDist(cell0);
            if (j < 0) {
              continue;
            }

            MolModelDist d = dists[j];

            // GAMMA must match exactly; the other types match by prefix, so "Uniform" and
            // "Alternative" are accepted. Text that matches none of them leaves dType as it was.
            cell0 = row[distType].ToUpperInvariant();
            if (cell0 == "GAMMA") {
              d.dType = DistType.Gamma;
            } else if (cell0.StartsWith("UNIF")) {
              d.dType = DistType.Uniform;
            } else if (cell0.StartsWith("ALTER")) {
              d.dType = DistType.Alter;
            } else if (cell0.StartsWith("SCALE")) {
              d.dType = DistType.Scale;
            } else if (cell0.StartsWith("DISCRETE")) {
              d.dType = DistType.Discrete;
            }

            // These start from the distribution's own range. The values parsed below only feed the
            // p2 clip; d.lRange and d.uRange themselves are not changed.
            int lRange = d.lRange;
            int uRange = d.uRange;
            if (distRange >= 0) {
              cell0 = row[distRange].ToUpperInvariant();
              // A single RANGE cell has the form "low-high". For example, "5-40" gives 5 and 40. A
              // cell with no dash keeps the defaults.
              int n1 = cell0.IndexOf('-');
              if (n1 >= 0) {
                lRange = int.Parse(cell0.Substring(0, n1));
                uRange = int.Parse(cell0.Substring(n1 + 1));
              }
            } else if (distRangeL >= 0) {
              // Separate RangeL and RangeU cells are only honored for version 3.0.0.1. Other
              // versions keep the distribution's own range.
              if (FileVersion == VERSION_735) {
                lRange = int.Parse(row[distRangeL], inv);
                uRange = int.Parse(row[distRangeU], inv);
              } else {
                //  default values should be obtained from MolModelDist.csv.initVal()
              }
            }

            cell0 = row[distLoc].ToUpperInvariant();
            d.loc = string.IsNullOrEmpty(cell0) ? -1 : int.Parse(cell0, inv);
            if (FileVersion == "3.0.0.0") d.loc = -1;

            cell0 = row[distP1].ToUpperInvariant();
            // An empty P1 or P2 cell becomes FEMPTY. Otherwise the value is parsed with the
            // invariant culture.
            d.p1 = string.IsNullOrEmpty(cell0) ? FEMPTY : double.Parse(cell0, inv);
            cell0 = row[distP2].ToUpperInvariant();
            d.p2 = string.IsNullOrEmpty(cell0) ? FEMPTY : double.Parse(cell0, inv);
            if (FileVersion == "3.0.0.0") d.p2 = string.IsNullOrEmpty(cell0) ? FEMPTY : double.Parse(cell0, inv) + 1.0;

            // p2 is clamped into [lRange, uRange], using the range worked out above. For example,
            // with range 6..40, a p2 of 45 becomes 40 and a p2 of 3 becomes 6. FEMPTY is excluded
            // so that the sentinel is not clamped up to lRange.
            if (d.p2 != FEMPTY) {
              //  due to drifting errors we need to clip the p2
              if (d.p2 > Convert.ToDouble(uRange)) {
                d.p2 = Convert.ToDouble(uRange);
              } else if (d.p2 < Convert.ToDouble(lRange)) {
                d.p2 = Convert.ToDouble(lRange);
              }
            }


          } else if (section == 2) {
            cell0 = row[0].ToUpperInvariant();
            int x = MolModelSignal.FindClass(cell0);
            if (x < 0) {
              continue;
            }
            // The cell is a weight percent. "12.5" is stored as 0.125, and an empty cell gives 0.
            wtProf[x] = string.IsNullOrEmpty(row[1]) ? 0.0 : 0.01 * double.Parse(row[1], inv);
          } else if (section == 3) { //Class Param
            cell0 = row[0].ToUpperInvariant();
            // Parameter names go through FindParam, so "C" lands in param[0].
            int x = FindParam(cell0);
            if (x < 0) {
              continue;
            }
            param[x] = string.IsNullOrEmpty(row[1]) ? 0.0 : double.Parse(row[1], inv);
          } else if (section == 4) { //Segment frequencies
            cell0 = row[0].ToUpperInvariant();
            int x = MolModelGenToSignals.FindDist(cell0);
            if (x < 0) {
              continue;
            }
            MolModelDist dd = dists[x];

            int n = string.IsNullOrEmpty(row[1]) ? -1 : int.Parse(row[1], inv);
            if (n > 0) {
              if (FileVersion == VERSION_735) {
                // An existing probRead array is reused as it is. isProbReadFromFile is only set
                // when a new array is allocated here.
                if (dd.probRead == null) {
                  dd.probRead = new double[n];
                  dd.isProbReadFromFile = true;
                }
                for (int i = 0; i < n; i++) dd.probRead[i] = string.IsNullOrEmpty(row[2 + i]) ? 0.0 : double.Parse(row[2 + i], inv);

              }
            }
          } else {
            continue; // Some comment lines, maybe
          }
        }
      }

      // A file with no VERSION row is overlaid with the bundled "Initial profile.prof". That call
      // resets dists, wtProf, param and profName, and its own return value is not passed on.
      if (string.IsNullOrEmpty(FileVersion)) {
        LoadProfile("Initial profile.prof", true);
      }
      return true;
    }

    /// <summary>
    /// Same parser as the overload above. Here the generator tables, the starting distributions and
    /// the fallback profile all come from afamSelectedVersion.
    /// </summary>
    public bool LoadProfile(string loadedProfFileName, bool intern, string afamSelectedVersion) {
      profName = loadedProfFileName;
      MolModelGenToSignals.LoadMolModelGenCSV(afamSelectedVersion);


      Stream stream;
      if (intern) {
        stream = MolModelZip.OpenFile(profName);
      } else {
        stream = File.OpenRead(loadedProfFileName);
      }

      if (stream == null) {
        if (intern) {
          Trace.WriteLine("Unable to find " + profName + " in MolecularBased.zip");
        } else {
          Trace.WriteLine("Unable to find " + profName);
        }
        return false; //unable to open file
      }

      //
      string VERSION_735 = "3.0.0.1"; // initial version for V6

      /*V6 Prof File Format:
      // Dist Line:
      // DistName | DistType | RangeL | RangeU | Location | Scale/p1 | Shape/p2 |
      //          |Gamma or  |        |        |  P-1     |          |          |
      //          |Uniform  |          |        |          |          |          |

      // MixVar Line:
      // MixVarName | Value |
      // SG1        |0.92   |
      // etc.
      */
      string FileVersion = string.Empty;
      int nComp = MolModelSignal.NumberPure();
      int nType = MolModelSignal.NumberType();
      // The library name "V12.0.0.CustomLib" takes its distributions from the unversioned
      // CopyDists. Every other version asks CopyDists for that version.
      if (string.Equals(afamSelectedVersion, "V12.0.0.CustomLib")) {
        dists = MolModelGenToSignals.CopyDists();
      } else {
        dists = MolModelGenToSignals.CopyDists(afamSelectedVersion);

      }
      wtProf = new double[nType];
      param = new double[nParam];
      var inv = CultureInfo.InvariantCulture;

      using (var file = new CsvFileReader(stream)) {
        var row = new CsvRow();
        int distType = -1;
        int distRange = -1;
        int distRangeL = -1;
        int distRangeU = -1;
        int distLoc = -1;
        int distP1 = -1;
        int distP2 = -1;
        int distEnd = -1;
        int section = 0;

        while (file.ReadRow(row)) {
          if (row.Count < 1 || row[0] == "") {
            continue;
          }

          string cell0 = row[0].ToUpperInvariant();
          if (cell0.StartsWith("VERSION")) {
            FileVersion = row[1].ToUpperInvariant();
          } else if (cell0.StartsWith("DISTNAME")) {
            for (int i = 0; i < row.Count; i++) {
              cell0 = row[i].ToUpperInvariant();
              if (cell0.StartsWith("DISTTYPE")) {
                distType = i; // DistType
              } else if (cell0.StartsWith("RANGEL")) {
                distRangeL = i; // Range
              } else if (cell0.StartsWith("RANGEU")) {
                distRangeU = i; // Range
              } else if (cell0.Equals("RANGE")) {
                distRange = i; // Mc Sections
              } else if (cell0.StartsWith("LOC")) {
                distLoc = i; // Location
              } else if (cell0.EndsWith("P1")) {
                distP1 = i; // P1
              } else if (cell0.EndsWith("P2")) {
                distP2 = i; // P2
              }
            }
            section = 1;
            distEnd = distP2;
          } else if (cell0.StartsWith("CLASS")) {
            section = 2;
          } else if (cell0.StartsWith("PARAM")) {
            section = 3;
          } else if (cell0.StartsWith("SEGMENTFREQ")) {
            section = 4;
          } else if (section == 1) {
            while (!(row.Count > distEnd)) {
              row.Add("");
            }
            cell0 = row[0].ToUpperInvariant(); // distname
            int j = MolModelGenToSignals.FindDist(cell0);
            if (j < 0) {
              continue;
            }

            MolModelDist d = dists[j];

            cell0 = row[distType].ToUpperInvariant();
            if (cell0 == "GAMMA") {
              d.dType = DistType.Gamma;
            } else if (cell0.StartsWith("UNIF")) {
              d.dType = DistType.Uniform;
            } else if (cell0.StartsWith("ALTER")) {
              d.dType = DistType.Alter;
            } else if (cell0.StartsWith("SCALE")) {
              d.dType = DistType.Scale;
            } else if (cell0.StartsWith("DISCRETE")) {
              d.dType = DistType.Discrete;
            }

            int lRange = d.lRange;
            int uRange = d.uRange;
            if (distRange >= 0) {
              cell0 = row[distRange].ToUpperInvariant();
              int n1 = cell0.IndexOf('-');
              if (n1 >= 0) {
                lRange = int.Parse(cell0.Substring(0, n1));
                uRange = int.Parse(cell0.Substring(n1 + 1));
              }
            } else if (distRangeL >= 0) {
              if (FileVersion == VERSION_735) {
                lRange = int.Parse(row[distRangeL], inv);
                uRange = int.Parse(row[distRangeU], inv);
              } else {
                //  default values should be obtained from MolModelDist.csv.initVal()
              }
            }

            cell0 = row[distLoc].ToUpperInvariant();
            d.loc = string.IsNullOrEmpty(cell0) ? -1 : int.Parse(cell0, inv);
            if (FileVersion == "3.0.0.0") d.loc = -1;

            cell0 = row[distP1].ToUpperInvariant();
            d.p1 = string.IsNullOrEmpty(cell0) ? FEMPTY : double.Parse(cell0, inv);
            cell0 = row[distP2].ToUpperInvariant();
            d.p2 = string.IsNullOrEmpty(cell0) ? FEMPTY : double.Parse(cell0, inv);
            if (FileVersion == "3.0.0.0") d.p2 = string.IsNullOrEmpty(cell0) ? FEMPTY : double.Parse(cell0, inv) + 1.0;

            if (d.p2 != FEMPTY) {
              //  due to drifting errors we need to clip the p2
              if (d.p2 > Convert.ToDouble(uRange)) {
                d.p2 = Convert.ToDouble(uRange);
              } else if (d.p2 < Convert.ToDouble(lRange)) {
                d.p2 = Convert.ToDouble(lRange);
              }
            }

          } else if (section == 2) {
            cell0 = row[0].ToUpperInvariant();
            int x = MolModelSignal.FindClass(cell0);
            if (x < 0) {
              continue;
            }
            wtProf[x] = string.IsNullOrEmpty(row[1]) ? 0.0 : 0.01 * double.Parse(row[1], inv);
          } else if (section == 3) { //Class Param
            cell0 = row[0].ToUpperInvariant();
            int x = FindParam(cell0);
            if (x < 0) {
              continue;
            }
            param[x] = string.IsNullOrEmpty(row[1]) ? 0.0 : double.Parse(row[1], inv);
          } else if (section == 4) { //Segment frequencies
            cell0 = row[0].ToUpperInvariant();
            int x = MolModelGenToSignals.FindDist(cell0);
            if (x < 0) {
              continue;
            }
            MolModelDist dd = dists[x];

            int n = string.IsNullOrEmpty(row[1]) ? -1 : int.Parse(row[1], inv);
            if (n > 0) {
              if (FileVersion == VERSION_735) {
                if (dd.probRead == null) {
                  dd.probRead = new double[n];
                  dd.isProbReadFromFile = true;
                }
                for (int i = 0; i < n; i++) dd.probRead[i] = string.IsNullOrEmpty(row[2 + i]) ? 0.0 : double.Parse(row[2 + i], inv);

              }
            }
          } else {
            continue; // Some comment lines, maybe
          }
        }
      }

      if (string.IsNullOrEmpty(FileVersion)) {
        // The fallback keeps the same library version, so the bundled profile is parsed against
        // the same tables.
        LoadProfile("Initial profile.prof", true, afamSelectedVersion);
      }
      return true;
    }


    /// <summary>
    /// Reconciles each component's current flag with the flag stored in an assay. Stored FIXED or
    /// USERINPUT leaves the current flag alone. Stored ADVBLEND turns a current USERINPUT into
    /// ADVBLEND. Stored NORMAL or CHARAC turns a current FIXED, USERINPUT or ADVBLEND into NORMAL.
    /// A length that differs from NumberPure returns without any change.
    /// </summary>
    public void CheckFunctionsChosenByUser(DataQuality[] dataQualityStoredInAssay) {
      int nComp = MolModelSignal.NumberPure();
      if (dataQualityStoredInAssay.Length != nComp) return;
      // If the fraction arrays were never allocated, the caller's array is replaced by a fresh
      // one. The loop then sees only the enum's default value, not the caller's flags.
      if (moleFrac == null) {
        moleFrac = new double[nComp];
        massFrac = new double[nComp];
        volFrac = new double[nComp];
        storedProfMassFrac = new double[nComp];
        userSelectedMassFracDataQuality = new DataQuality[nComp];
        dataQualityStoredInAssay = new DataQuality[nComp];
      }

      for (int i = 0; i < nComp; ++i) {
        if (dataQualityStoredInAssay[i] == DataQuality.FIXED) {
          continue;
        } else if (dataQualityStoredInAssay[i] == DataQuality.USERINPUT) {
          continue;
        } else if (dataQualityStoredInAssay[i] == DataQuality.ADVBLEND) {
          if (userSelectedMassFracDataQuality[i] == DataQuality.USERINPUT) {
            userSelectedMassFracDataQuality[i] = dataQualityStoredInAssay[i];
          }
        } else if (dataQualityStoredInAssay[i] == DataQuality.NORMAL || dataQualityStoredInAssay[i] == DataQuality.CHARAC) {
          if (userSelectedMassFracDataQuality[i] == DataQuality.FIXED) {
            userSelectedMassFracDataQuality[i] = DataQuality.NORMAL;
          } else if (userSelectedMassFracDataQuality[i] == DataQuality.USERINPUT) {
            userSelectedMassFracDataQuality[i] = DataQuality.NORMAL;
          } else if (userSelectedMassFracDataQuality[i] == DataQuality.ADVBLEND) {
            userSelectedMassFracDataQuality[i] = DataQuality.NORMAL;
          }
        }
      }
    }


    /// <summary>
    /// set the fractions of the components whose selected data quality takes the given mass fractions,
    /// then normalize mole, mass and volume fractions per type
    /// </summary>
    /// <param name="advDataMassFrac"></param>
    public void SetAssaySignals(double[] advDataMassFrac) {
      // Components flagged USERINPUT or FIXED take their mole value from the supplied mass
      // fraction divided by the molecular weight. For example, 0.2 with MW 100 gives 0.002 before
      // normalizing. All other components keep the moleFrac from the last compute call. The
      // per-type normalization below then rescales the mixed values so that they sum to 1 again.
      int nComp = MolModelSignal.NumberPure();
      // An input whose length differs from the component count is ignored, and no state changes.
      if (advDataMassFrac.Length != nComp) return;

      int nType = MolModelSignal.NumberType();
      var type_avg = new double[nType];
      int[] molTypes = MolModelSignal.MolType();
      double[] compMWs = MolModelSignal.MW();
      double[] compStdDen = MolModelSignal.StdDen();
      string[] compNames = MolModelSignal.Comp();
      double[] compTbks = MolModelSignal.Tbk();
      int[] numCarbon = MolModelSignal.NumCarbon();
      int[] MoleculeDBE = MolModelSignal.MoleculeDBE();

      if (moleFrac == null) {
        moleFrac = new double[nComp];
        massFrac = new double[nComp];
        volFrac = new double[nComp];
        storedProfMassFrac = new double[nComp];
        userSelectedMassFracDataQuality = new DataQuality[nComp];
      }

      for (int i = 0; i < nComp; i++) {
        if (userSelectedMassFracDataQuality[i] == DataQuality.USERINPUT || userSelectedMassFracDataQuality[i] == DataQuality.FIXED) {
          moleFrac[i] = 0.0;
          moleFrac[i] = advDataMassFrac[i] / compMWs[i];
          // Keeps the raw supplied mass fraction, before normalizing, for StoredProfMassFrac.
          storedProfMassFrac[i] = advDataMassFrac[i];
        } else if (userSelectedMassFracDataQuality[i] == DataQuality.ADVBLEND) {
          continue;
        }
      }

      // The first normalization is by mole. For each type, the entries are summed, the sum is
      // inverted, and each entry is multiplied by the inverse. A type that sums to 0 keeps a
      // factor of 0, so its entries stay 0 instead of dividing by zero.
      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) type_avg[molTypes[i]] += moleFrac[i]; // Type_Avg
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) moleFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      // The mass fraction is the mole fraction times MW, normalized per type the same way.
      for (int i = 0; i < nComp; ++i) {
        massFrac[i] = moleFrac[i] * compMWs[i];
        type_avg[molTypes[i]] += massFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) massFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      // The volume fraction is the mass fraction divided by standard density, normalized per type
      // the same way.
      for (int i = 0; i < nComp; ++i) {
        volFrac[i] = massFrac[i] / compStdDen[i];
        type_avg[molTypes[i]] += volFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) volFrac[i] *= type_avg[molTypes[i]];
    }

    /// <summary>
    /// Rebuilds the mole fractions from the distributions, in the same way as
    /// ComputeAssayProf(bool[], double[]), and zeroes components stored as FIXED. It normalizes all
    /// three fraction kinds per type, then lists the raw-data signals in assaySignalList.
    /// dataQualityStoredInAssay is indexed up to NumberPure without a length check.
    /// </summary>
    public void ComputeAssaySignals(DataQuality[] dataQualityStoredInAssay, Dictionary<string, double[,]> computedCompositeDistribution, Dictionary<int, string> molTypeToRawDataClassMapping, out List<string> assaySignalList) {


      int nComp = MolModelSignal.NumberPure();
      int nType = MolModelSignal.NumberType();
      var type_avg = new double[nType];
      int[] molTypes = MolModelSignal.MolType();
      double[] compMWs = MolModelSignal.MW();
      double[] compStdDen = MolModelSignal.StdDen();
      string[] compNames = MolModelSignal.Comp();
      double[] compTbks = MolModelSignal.Tbk();

      if (moleFrac == null) {
        moleFrac = new double[nComp];
        massFrac = new double[nComp];
        volFrac = new double[nComp];
        storedProfMassFrac = new double[nComp];
        userSelectedMassFracDataQuality = new DataQuality[nComp];
      }



      // Every component restarts from 0, so a component that its generator never sets stays at 0.
      for (int i = 0; i < nComp; i++) moleFrac[i] = 0.0;
      // Each distribution's prob array is refreshed before any product below reads it.
      for (int i = 0; i < dists.Length; ++i) dists[i].ComputeMCSegmentProb();

      // In each generator, dist1 lists a distribution index for each slot, with -1 marking an
      // isomer slot. comp1 lists the components, and ind1[j] gives component j's index value for
      // each slot. A component's P is the product of its slot probabilities.
      for (int ig = 0; ig < MolModelGenToSignals.gens.Length; ++ig) {
        MolModelGen1 g = MolModelGenToSignals.gens[ig];
        int nDist = g.dist1.Length;
        int nCompThisClass = g.comp1.Length;
        for (int j = 0; j < nCompThisClass; ++j) {
          double P = 1.0;
          bool yy = false;
          int[] ind = g.ind1[j];
          for (int k = 0; k < nDist; ++k) {
            // In an isomer slot, any nonzero count divides P when IsomerScaleDown is set for the
            // component's type. For example, a count of 3 turns P into P/3. A count of 0 leaves P
            // unchanged here, unlike ComputeAssayProf, which zeroes the component.
            if (g.dist1[k] == -1) { //case of isomers
              if (ind[k] != 0) {
                int type = molTypes[g.comp1[j]];
                if (MolModelOption.IsomerScaleDown[type]) P /= ind[k];
              }
              continue;
            }
            // A slot value of -999 or -1 excludes the component. yy is cleared, so P is never
            // stored and the component keeps its reset value of 0.
            if ((ind[k] == -999) || (ind[k] == -1)) { // Some molType ignored
              P = 0.0;
              yy = false;
              break;
            }
            MolModelDist d = dists[g.dist1[k]];
            string cp = compNames[g.comp1[j]]; // comp name

            // For components whose name contains T2, G-T-C is replaced, for this slot only, by a
            // DoClone of the table entry, shifted by T2TotalCNShift.
            if (d.name == "G-T-C" && cp.Contains("T2")) {
              MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-T-C")].DoClone();
              d2.ProbCurveShift(MolModelOption.T2TotalCNShift);
              d = d2;
            }
            if (d.name == "G-T-A6-2" && cp.Contains("T2")) {
              MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-T-A6-2")].DoClone();
              int i2 = MolModelGenToSignals.FindDist("A-T2-A6");
              // An index of 0 fails this test, as does -1 for a name that is not found. In either
              // case d stays as the unscaled G-T-A6-2.
              if (i2 > 0) {
                d2.p2 *= dists[i2].p1;
                d2.ComputeMCSegmentProb();
                d = d2;
              }
            }

            // The AS, AC, AQ and AT blocks each swap G-A-A6-2 for the G-A-AS-A6 entry itself, and
            // G-A-C for a clone shifted by ASTotalCNShift. Each clone is taken from the table
            // entry, not from d. So a name that matches two blocks gets the shift only once. After
            // the first swap, the name no longer equals G-A-A6-2.
            if (cp.StartsWith("AS")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone(); // GAC shift
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            if (cp.StartsWith("AC")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone();
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            if (cp.Contains("AQ")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone();
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            if (cp.Contains("AT")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone();
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            // prob[0] holds the value at lRange. For example, a slot value of 8 on a distribution
            // with lRange 5 reads prob[3].
            P *= d.prob[ind[k] - d.lRange]; // Probability, prob starts from d.lRange on Prob[0]
            yy = true;
          }

          // Components whose names contain CA3- or Q3- are always set to 0, even when yy is set.
          if (compNames[g.comp1[j]].Contains("CA3-")
              || compNames[g.comp1[j]].Contains("Q3-")) { // Special comp
            moleFrac[g.comp1[j]] = 0.0; // 2011.06.01 global cond
          } else if (yy) moleFrac[g.comp1[j]] = P;
          // Global values condition, if it is above the min-max value, mass/mole fraction go to zero
          if (compStdDen[g.comp1[j]] > MolModelOption.StandardLiquidDensityLimit) moleFrac[g.comp1[j]] = 0.0;
          // Tbk is in kelvin, and the cutoff is compared in Celsius. For example, Tbk 700 gives
          // 426.85, which is zeroed under a cutoff of 400. A cutoff of 0 turns this limit off.
          if (compTbks[g.comp1[j]] - 273.15 > MolModelOption.CutoffFBP && MolModelOption.CutoffFBP != 0) moleFrac[g.comp1[j]] = 0.0;
          // Very small products are set to exactly 0, so they cannot count as present in later
          // checks.
          if (moleFrac[g.comp1[j]] < 1.0e-20) moleFrac[g.comp1[j]] = 0.0;
        }
      }

      // Done before normalizing, so the rest of each type absorbs the share of FIXED components.
      for (int i = 0; i < nComp; ++i) {
        //mole and mass fraction will stay zero and volFrac will be undefined - needs to be computed using inverse prop calculator.
        if (dataQualityStoredInAssay[i] == DataQuality.FIXED) {
          moleFrac[i] = 0.0;
        }
      }

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) type_avg[molTypes[i]] += moleFrac[i]; // Type_Avg
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) moleFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) {
        massFrac[i] = moleFrac[i] * compMWs[i];
        type_avg[molTypes[i]] += massFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) massFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) {
        volFrac[i] = massFrac[i] / compStdDen[i];
        type_avg[molTypes[i]] += volFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) volFrac[i] *= type_avg[molTypes[i]];

      // the signals of the raw data: for each class and (carbon number, DBE) cell with data, the molecules of its types in that cell
      assaySignalList = new List<string>();
      int[] numCarbon = MolModelSignal.NumCarbon();
      int[] dbe = MolModelSignal.MoleculeDBE();
      // One signal per class key and (carbon number, DBE) cell that holds a positive value. The
      // signal joins the indices of the components in that cell whose type maps to that class,
      // each followed by a colon. For example, components 12 and 15 give "12:15:". A cell with no
      // matching component adds nothing.
      foreach (KeyValuePair<string, double[,]> kv in computedCompositeDistribution) {
        for (int cn = 0; cn < kv.Value.GetLength(0); ++cn) {
          for (int d = 0; d < kv.Value.GetLength(1); ++d) {
            if (kv.Value[cn, d] <= 0) continue;
            string signal = "";
            for (int i = 0; i < nComp; ++i) {
              string rawDataClass;
              if (numCarbon[i] == cn && dbe[i] == d && molTypeToRawDataClassMapping.TryGetValue(molTypes[i], out rawDataClass) && rawDataClass == kv.Key) signal += i + ":";
            }
            if (signal != "") assaySignalList.Add(signal);
          }
        }
      }

    }

    /// <summary>
    /// Computes the fractions straight from the table distributions, without the name-based
    /// substitutions the other compute methods make. Along the way it updates the flags: a Discrete
    /// slot promotes CHARAC to ADVFIX and NORMAL to ADVBLEND, and a Gamma or Uniform slot turns
    /// CHARAC into NORMAL and ADVFIX into ADVBLEND. All four constructors call this method.
    /// </summary>
    public void ComputeAssayProf() {
      int nComp = MolModelSignal.NumberPure();
      int nType = MolModelSignal.NumberType();
      var type_avg = new double[nType];
      int[] molTypes = MolModelSignal.MolType();
      double[] compMWs = MolModelSignal.MW();
      double[] compStdDen = MolModelSignal.StdDen();
      string[] compNames = MolModelSignal.Comp();
      double[] compTbks = MolModelSignal.Tbk();

      // The arrays are also reallocated when the component count has changed, for example after
      // tables for a different library were loaded. Reallocation resets all flags to the enum
      // default.
      if ((moleFrac == null) || (moleFrac.Length != nComp)) {
        moleFrac = new double[nComp];
        massFrac = new double[nComp];
        volFrac = new double[nComp];
        storedProfMassFrac = new double[nComp];
        userSelectedMassFracDataQuality = new DataQuality[nComp];
      }

      // Only NORMAL and CHARAC components are cleared first. A component with another flag keeps
      // its old mole value unless its generator stores a new P, or one of the limits below zeroes
      // it.
      for (int i = 0; i < nComp; i++) if ((userSelectedMassFracDataQuality[i] == DataQuality.NORMAL) || (userSelectedMassFracDataQuality[i] == DataQuality.CHARAC)) moleFrac[i] = 0.0;
      for (int i = 0; i < dists.Length; ++i) dists[i].ComputeMCSegmentProb();

      for (int ig = 0; ig < MolModelGenToSignals.gens.Length; ++ig) {
        MolModelGen1 g = MolModelGenToSignals.gens[ig];
        int nDist = g.dist1.Length;
        int nCompThisClass = g.comp1.Length;
        for (int j = 0; j < nCompThisClass; ++j) {
          double P = 1.0;
          bool yy = false;
          int[] ind = g.ind1[j];
          for (int k = 0; k < nDist; ++k) {
            if (g.dist1[k] == -1) { //case of isomers
              // Here an isomer count of 0 or below excludes the component outright. A positive
              // count divides P as in the other compute methods.
              if (ind[k] > 0) {
                int type = molTypes[g.comp1[j]];
                if (MolModelOption.IsomerScaleDown[type]) P /= ind[k];
              } else {
                P = 0.0;
                yy = false;
                break;
              }
              continue;
            }

            if ((ind[k] == -999) || (ind[k] == -1)) { // Some molType ignored
              P = 0.0;
              yy = false;
              break;
            }
            MolModelDist d = dists[g.dist1[k]];
            string cp = compNames[g.comp1[j]]; // comp name

            P *= d.prob[ind[k] - d.lRange]; // Probability, prob starts from d.lRange on Prob[0]
            yy = true;

            // The flag changes apply slot by slot, in dist1 order. For example, a CHARAC component
            // with a Discrete slot and then a Gamma slot goes to ADVFIX and then to ADVBLEND. A
            // NORMAL component with the same slots goes to ADVBLEND and stays there. Alter and
            // Scale slots leave the flag as it is.
            if (d.dType == DistType.Discrete) {
              if (userSelectedMassFracDataQuality[g.comp1[j]] == DataQuality.CHARAC) {
                userSelectedMassFracDataQuality[g.comp1[j]] = DataQuality.ADVFIX;
              } else if (userSelectedMassFracDataQuality[g.comp1[j]] == DataQuality.NORMAL) {
                userSelectedMassFracDataQuality[g.comp1[j]] = DataQuality.ADVBLEND;
              }
            } else if (d.dType == DistType.Gamma || d.dType == DistType.Uniform) {
              if (userSelectedMassFracDataQuality[g.comp1[j]] == DataQuality.CHARAC) {
                userSelectedMassFracDataQuality[g.comp1[j]] = DataQuality.NORMAL;
              } else if (userSelectedMassFracDataQuality[g.comp1[j]] == DataQuality.ADVFIX) {
                userSelectedMassFracDataQuality[g.comp1[j]] = DataQuality.ADVBLEND;
              }
            }
          }

          if (compNames[g.comp1[j]].Contains("CA3-")
              || compNames[g.comp1[j]].Contains("Q3-")) { // Special comp
            moleFrac[g.comp1[j]] = 0.0; // 2011.06.01 global cond
          } else if (yy) moleFrac[g.comp1[j]] = P;
          // Global values condition, if it is above the min-max value, mass/mole fraction go to zero
          if (compStdDen[g.comp1[j]] > MolModelOption.StandardLiquidDensityLimit) moleFrac[g.comp1[j]] = 0.0;
          if (compTbks[g.comp1[j]] - 273.15 > MolModelOption.CutoffFBP && MolModelOption.CutoffFBP != 0) moleFrac[g.comp1[j]] = 0.0;
          if (moleFrac[g.comp1[j]] < 1.0e-20) moleFrac[g.comp1[j]] = 0.0;
        }
      }

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) type_avg[molTypes[i]] += moleFrac[i]; // Type_Avg
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) moleFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) {
        massFrac[i] = moleFrac[i] * compMWs[i];
        type_avg[molTypes[i]] += massFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) massFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) {
        volFrac[i] = massFrac[i] / compStdDen[i];
        type_avg[molTypes[i]] += volFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) volFrac[i] *= type_avg[molTypes[i]];

      // Runs after the fractions are final. Any flag other than ADVFIX, ADVBLEND or FIXED,
      // including CHARAC and USERINPUT, ends as NORMAL.
      for (int i = 0; i < nComp; ++i) {
        if ((userSelectedMassFracDataQuality[i] != DataQuality.ADVFIX)
            && (userSelectedMassFracDataQuality[i] != DataQuality.ADVBLEND)
            && (userSelectedMassFracDataQuality[i] != DataQuality.FIXED)) userSelectedMassFracDataQuality[i] = DataQuality.NORMAL;
      }
    }

    /// <summary>
    /// Like ComputeAssaySignals, this applies the name-based distribution substitutions and resets
    /// every mole value. In addition, components marked in isMassFracFixed are zeroed and flagged
    /// FIXED before normalizing, so that SetAssaySignals can fill them from supplied mass fractions
    /// later. isMassFracFixed must have at least NumberPure entries.
    /// </summary>
    public void ComputeAssayProf(bool[] isMassFracFixed, double[] fixedMassFrac) {
      int nComp = MolModelSignal.NumberPure();
      int nType = MolModelSignal.NumberType();
      var type_avg = new double[nType];
      int[] molTypes = MolModelSignal.MolType();
      double[] compMWs = MolModelSignal.MW();
      double[] compStdDen = MolModelSignal.StdDen();
      string[] compNames = MolModelSignal.Comp();
      double[] compTbks = MolModelSignal.Tbk();

      if (moleFrac == null) {
        moleFrac = new double[nComp];
        massFrac = new double[nComp];
        volFrac = new double[nComp];
        storedProfMassFrac = new double[nComp];
        userSelectedMassFracDataQuality = new DataQuality[nComp];
      }



      for (int i = 0; i < nComp; i++) moleFrac[i] = 0.0;
      for (int i = 0; i < dists.Length; ++i) dists[i].ComputeMCSegmentProb();

      for (int ig = 0; ig < MolModelGenToSignals.gens.Length; ++ig) {
        MolModelGen1 g = MolModelGenToSignals.gens[ig];
        int nDist = g.dist1.Length;
        int nCompThisClass = g.comp1.Length;
        for (int j = 0; j < nCompThisClass; ++j) {
          double P = 1.0;
          bool yy = false;
          int[] ind = g.ind1[j];
          for (int k = 0; k < nDist; ++k) {
            if (g.dist1[k] == -1) { //case of isomers
              if (ind[k] != 0) {
                int type = molTypes[g.comp1[j]];
                if (MolModelOption.IsomerScaleDown[type]) P /= ind[k];
              }
              continue;
            }
            if ((ind[k] == -999) || (ind[k] == -1)) { // Some molType ignored
              P = 0.0;
              yy = false;
              break;
            }
            MolModelDist d = dists[g.dist1[k]];
            string cp = compNames[g.comp1[j]]; // comp name

            if (d.name == "G-T-C" && cp.Contains("T2")) {
              MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-T-C")].DoClone();
              d2.ProbCurveShift(MolModelOption.T2TotalCNShift);
              d = d2;
            }
            if (d.name == "G-T-A6-2" && cp.Contains("T2")) {
              MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-T-A6-2")].DoClone();
              int i2 = MolModelGenToSignals.FindDist("A-T2-A6");
              if (i2 > 0) {
                d2.p2 *= dists[i2].p1;
                d2.ComputeMCSegmentProb();
                d = d2;
              }
            }

            if (cp.StartsWith("AS")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone(); // GAC shift
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            if (cp.StartsWith("AC")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone();
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            if (cp.Contains("AQ")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone();
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            if (cp.Contains("AT")) {
              if (d.name == "G-A-A6-2") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-AS-A6")];
                d = d2;
              }
              if (d.name == "G-A-C") {
                MolModelDist d2 = dists[MolModelGenToSignals.FindDist("G-A-C")].DoClone();
                d2.ProbCurveShift(MolModelOption.ASTotalCNShift);
                d = d2;
              }
            }

            P *= d.prob[ind[k] - d.lRange]; // Probability, prob starts from d.lRange on Prob[0]
            yy = true;
          }

          if (compNames[g.comp1[j]].Contains("CA3-")
              || compNames[g.comp1[j]].Contains("Q3-")) { // Special comp
            moleFrac[g.comp1[j]] = 0.0; // 2011.06.01 global cond
          } else if (yy) moleFrac[g.comp1[j]] = P;
          // Global values condition, if it is above the min-max value, mass/mole fraction go to zero
          if (compStdDen[g.comp1[j]] > MolModelOption.StandardLiquidDensityLimit) moleFrac[g.comp1[j]] = 0.0;
          if (compTbks[g.comp1[j]] - 273.15 > MolModelOption.CutoffFBP && MolModelOption.CutoffFBP != 0) moleFrac[g.comp1[j]] = 0.0;
          if (moleFrac[g.comp1[j]] < 1.0e-20) moleFrac[g.comp1[j]] = 0.0;
        }
      }

      // This runs before the per-type normalization. That way, the unfixed components of each type
      // share the whole of that type between them, and the fixed ones count as 0.
      for (int i = 0; i < nComp; ++i) {
        // since mole and mass fraction will be set in the SetAssaySignals()
        // the user selected quality would be FIXED in those cases
        if (isMassFracFixed[i]) {
          moleFrac[i] = 0.0;
          userSelectedMassFracDataQuality[i] = DataQuality.FIXED;
        } else {
          if ((userSelectedMassFracDataQuality[i] != DataQuality.ADVFIX)
              && (userSelectedMassFracDataQuality[i] != DataQuality.ADVBLEND)
              && (userSelectedMassFracDataQuality[i] != DataQuality.FIXED)) userSelectedMassFracDataQuality[i] = DataQuality.NORMAL;
        }
      }

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) type_avg[molTypes[i]] += moleFrac[i]; // Type_Avg
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) moleFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) {
        massFrac[i] = moleFrac[i] * compMWs[i];
        type_avg[molTypes[i]] += massFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) massFrac[i] *= type_avg[molTypes[i]];

      for (int i = 0; i < nType; ++i) type_avg[i] = 0; // Type_Avg
      for (int i = 0; i < nComp; ++i) {
        volFrac[i] = massFrac[i] / compStdDen[i];
        type_avg[molTypes[i]] += volFrac[i]; // Type_Avg
      }
      for (int i = 0; i < nType; ++i) if (type_avg[i] != 0) type_avg[i] = 1.0 / type_avg[i]; // Type_Avg
      for (int i = 0; i < nComp; ++i) volFrac[i] *= type_avg[molTypes[i]];

    }

    public bool SaveProfile(string fname) {
      Stream stream = File.Open(fname, FileMode.Create);
      if (stream == null) {
        return false; //unable to open file
      }

      var inv = CultureInfo.InvariantCulture;
      using (var file = new CsvFileWriter(stream)) {
        var row = new CsvRow();
        row.Add("Version");
        row.Add("3.0.0.1");
        file.WriteRow(row);

        // These header texts match LoadProfile's column detection. Reading them back gives type 1,
        // RangeL 2, RangeU 3, loc 4, P1 5 and P2 6.
        row = new CsvRow();
        row.Add("DistName");
        row.Add("DistType");
        row.Add("RangeL");
        row.Add("RangeU");
        row.Add("Location");
        row.Add("Scale/p1");
        row.Add("Shape/p2");
        file.WriteRow(row);

        for (int i = 0; i < dists.Length; ++i) {
          row = new CsvRow();
          MolModelDist d = dists[i];
          row.Add(d.name);
          if (d.dType == DistType.Gamma) {
            row.Add("Gamma");
          } else if (d.dType == DistType.Uniform) {
            row.Add("Uniform");
          } else if (d.dType == DistType.Alter) {
            row.Add("Alternative");
          } else if (d.dType == DistType.Scale) {
            row.Add("Scale");
          } else if (d.dType == DistType.Discrete) {
            row.Add("Discrete");
          } else {
            row.Add("Unknown");
          }
          // Ranges and location are written with the invariant culture, so LoadProfile's invariant
          // parse reads them back. A location of -1 is written as "-1".
          row.Add(d.lRange.ToString(inv));
          row.Add(d.uRange.ToString(inv));
          row.Add(d.loc.ToString(inv)); // Location
          row.Add(d.p1 == FEMPTY ? "" : d.p1.ToString(inv));
          row.Add(d.p2 == FEMPTY ? "" : d.p2.ToString(inv));
          file.WriteRow(row);
        }
        // The empty row acts as a separator, and LoadProfile skips it. The same row object is then
        // filled with the section header and written again.
        row = new CsvRow();
        file.WriteRow(row);
        row.Add("Class");
        row.Add("Wt %");
        file.WriteRow(row);
        for (int i = 0; i < wtProf.Length; ++i) {
          row = new CsvRow();
          row.Add(MolModelSignal.ClassType(i));
          // Turns the stored fraction back into a percent. For example, 0.125 is written as
          // "12.5".
          double v = 100.0 * wtProf[i];
          row.Add(v.ToString(inv));
          file.WriteRow(row);
        }
        row = new CsvRow();
        file.WriteRow(row);
        row.Add("Param");
        row.Add("Value");
        file.WriteRow(row);
        for (int i = 0; i < param.Length; ++i) {
          row = new CsvRow();
          row.Add(paramType[i]);
          row.Add(param[i].ToString(inv)); // Class params
          file.WriteRow(row);
        }
        row = new CsvRow();
        file.WriteRow(row);
        row.Add("SegmentFreq");
        row.Add("Values");
        file.WriteRow(row);
        // A row is written only for a distribution that has probRead, or whose type is Discrete.
        // The count cell is always prob.Length. The values use "G4", four significant digits, so
        // 0.123456 is written as "0.1235".
        for (int i = 0; i < dists.Length; ++i) {
          row = new CsvRow();
          row.Add(dists[i].name);
          row.Add(dists[i].prob.Length.ToString(inv));

          if (dists[i].probRead != null) {
            for (int j = 0; j < dists[i].probRead.Length; ++j) row.Add(dists[i].probRead[j].ToString("G4", inv));
            file.WriteRow(row);
          } else if (dists[i].dType == DistType.Discrete) {
            for (int j = 0; j < dists[i].prob.Length; ++j) row.Add(dists[i].prob[j].ToString("G4", inv));
            file.WriteRow(row);
          }
        }
      }
      return true; // Assay profile written
    }

    public static int NumberParam() {
      return nParam;
    }

    /// <summary>
    /// The array getters return the live arrays, not copies. A caller that writes into them changes
    /// this profile's state.
    /// </summary>
    public double MoleFrac(int index) {
      return moleFrac[index];
    }

    public double[] MoleFrac() {
      return moleFrac;
    }

    public double MassFrac(int index) {
      return massFrac[index];
    }

    public double[] MassFrac() {
      return massFrac;
    }

    /// <summary>
    /// Computed mass fraction using molmodel uploaded/selected single profile functions.
    /// </summary>
    /// <returns></returns>
    public double[] StoredProfMassFrac() {
      // All zeros unless SetAssaySignals has stored supplied mass fractions for USERINPUT or FIXED
      // components.
      return storedProfMassFrac;
    }
    /// <summary>
    /// Mass frac data quality returned as per selected MolModelFunction
    /// </summary>
    /// <returns></returns>
    public DataQuality[] MassFracDataQuality() {
      return userSelectedMassFracDataQuality;
    }

    public double VolFrac(int index) {
      return volFrac[index];
    }

    public double[] VolFrac() {
      return volFrac;
    }

    public MolModelDist[] Dists() {
      return dists;
    }

    public double[] WtProf() {
      return wtProf;
    }

    public double FracSum() {
      return fracSum;
    }

    public void SetFracSum(double sum) {
      fracSum = sum;
    }

    /// <summary>
    /// Retrieve parameters from the profile.
    /// </summary>
    public double[] Param() {
      return param;
    }

    /// <summary>
    /// Keeps the caller's array by reference. CVisc then reads and writes element 0 of that array.
    /// </summary>
    public void UpdateParam(double[] Param) {
      param = Param;
    }

    /// <summary>
    /// Backed by param[0], the K0 entry, which FindParam also accepts under the name "C".
    /// </summary>
    public double CVisc {
      get { return param[0]; }
      set { param[0] = value; }
    }

    /// <summary>
    /// Fills per-type statistics into caller-sized arrays, each with at least NumberType entries.
    /// cCn is the mole-weighted carbon number; since mole fractions sum to 1 per type, this is a
    /// mean. cTb is Tbk minus 1 at the component where the running mass first reaches 0.5, taken in
    /// component index order. cDen is total mass over total volume.
    /// </summary>
    public void ComputeClassStat(double[] cCn, double[] cTb, double[] cDen) {
      int nComp = MolModelSignal.NumberPure();
      int nType = MolModelSignal.NumberType();
      int[] molTypes = MolModelSignal.MolType();
      int[] numCarbon = MolModelSignal.NumCarbon();
      double[] compTbks = MolModelSignal.Tbk();
      double[] compStdDen = MolModelSignal.StdDen();

      var m = new double[nType];
      var v = new double[nType];

      for (int i = 0; i < nType; ++i) {
        cCn[i] = 0.0;
      }
      for (int i = 0; i < nComp; ++i) {
        int tt = molTypes[i];
        cCn[tt] += moleFrac[i] * numCarbon[i];
        double tm = m[tt];
        m[tt] += massFrac[i];
        v[tt] += massFrac[i] / compStdDen[i];
        // For example, masses 0.3 and then 0.4 with Tbk 400 and 450 cross 0.5 at the second
        // component, giving cTb = 449. A type that never reaches 0.5 leaves the caller's cTb entry
        // unchanged.
        if (tm < 0.5 && m[tt] >= 0.5) cTb[tt] = compTbks[i] - 1.0;
      }

      for (int i = 0; i < nType; ++i) {
        // For example, masses of 0.5 each at densities 0.8 and 1.0 give a volume of 1.125 and a
        // density of about 0.889. A type with no mass gives 0/0, which is NaN.
        cDen[i] = m[i] / v[i];
      }
    }

    /// <summary>
    /// Sums, in percent, the fractions of the components of one type at exactly one carbon number.
    /// basetype chooses "molar", "weight" or "volume"; any other text adds 0. For example, two
    /// matching components with mass fractions 0.1 and 0.05 on a "weight" basis give 15.
    /// </summary>
    public void ComputeClassCompositionByCN(int ClassIndex, string basetype, int CarbonNumber, out double composition) {
      //initialize the return value
      composition = 0.0;

      int nComp = MolModelSignal.NumberPure();
      int[] molTypes = MolModelSignal.MolType();
      int[] NumCarbon = MolModelSignal.NumCarbon();
      double comp = 0.0;

      for (int i = 0; i < nComp; ++i) {
        if (NumCarbon[i] != CarbonNumber) continue;
        int MolType = molTypes[i];
        if (MolType != ClassIndex) continue;
        double fraction = 0.0;
        if (basetype == "molar") fraction = moleFrac[i];
        else if (basetype == "weight") fraction = massFrac[i];
        else if (basetype == "volume") fraction = volFrac[i];
        comp = comp + (fraction * 100);
      }

      composition = comp;
    }


    /// <summary>
    /// Considers only components of the given type whose Tbk lies within [Tlow, Thigh], ends
    /// included, with Tlow and Thigh in the same kelvin scale as Tbk. propVal is the mole-weighted
    /// mean standard density whatever basetype is, and -1 when the matching mole fractions sum to
    /// 0. composition is the percent on the chosen basis.
    /// </summary>
    public void ComputeClassCompositionByDen(int ClassIndex, string basetype, double Tlow, double Thigh, out double propVal, out double composition) {
      //initialize the return values
      propVal = 0.0;
      composition = 0.0;

      int nComp = MolModelSignal.NumberPure();
      int[] molTypes = MolModelSignal.MolType();
      int[] NumCarbon = MolModelSignal.NumCarbon();
      double[] Tbks = MolModelSignal.Tbk();
      double[] StdDen = MolModelSignal.StdDen();
      double ar_den = 0.0, total_wt = 0.0, proportion = 0.0;

      for (int i = 0; i < nComp; ++i) {
        if ((Tbks[i] < Tlow) || (Tbks[i] > Thigh)) continue;

        double fraction = 0.0;
        if (basetype == "molar") fraction = moleFrac[i];
        else if (basetype == "weight") fraction = massFrac[i];
        else if (basetype == "volume") fraction = volFrac[i];

        int MolType = molTypes[i];
        if (MolType != ClassIndex) continue;
        ar_den = ar_den + (moleFrac[i] * StdDen[i]);
        total_wt = total_wt + moleFrac[i];
        proportion = proportion + (fraction * 100);

      }
      if (total_wt != 0) propVal = ar_den / total_wt;
      else propVal = -1;
      composition = proportion;
    }

    /// <summary>
    /// to compute density for a vertical cut on the fly
    /// </summary>
    /// <param name="ClassIndex"></param>
    /// <param name="basis"></param>
    public SortedList<double, double> ComputeClassCompositionByDen(int ClassIndex, string basis) {
      // Builds a curve from standard density to percent for one type, sorted by ascending density.
      // Components at the same density add into one point. Fractions of 1e-6 or less are left out.
      // For example, two components at density 0.85 with weight fractions 0.02 and 0.03 give one
      // point (0.85, 5).
      var densityCurve = new SortedList<double, double>();
      int nComp = MolModelSignal.NumberPure();
      int[] molTypes = MolModelSignal.MolType();
      double[] StdDen = MolModelSignal.StdDen();

      for (int i = 0; i < nComp; ++i) {
        double fraction = 0.0;
        if (basis == "molar") fraction = moleFrac[i];
        else if (basis == "weight") fraction = massFrac[i];
        else if (basis == "volume") fraction = volFrac[i];

        int MolType = molTypes[i];
        if (MolType != ClassIndex) continue;

        if (fraction > 1E-6) {
          if (!densityCurve.Keys.Contains(StdDen[i])) densityCurve.Add(StdDen[i], fraction * 100);
          else densityCurve[StdDen[i]] += fraction * 100;
        }
      }
      return densityCurve;
    }

    /// <summary>
    /// to compute CBP for a vertical cut on the fly
    /// </summary>
    /// <param name="ClassIndex"></param>
    /// <param name="basis"></param>
    public SortedList<double, double> ComputeClassCompositionByCBP(int ClassIndex, string basis) {
      // The same kind of curve as the density one, but keyed by Tbk. It lists each boiling point
      // with its summed percent on the chosen basis, in ascending order.
      var cbpCurve = new SortedList<double, double>();
      int nComp = MolModelSignal.NumberPure();
      int[] molTypes = MolModelSignal.MolType();
      double[] cbps = MolModelSignal.Tbk();

      for (int i = 0; i < nComp; ++i) {
        double fraction = 0.0;
        if (basis == "molar") fraction = moleFrac[i];
        else if (basis == "weight") fraction = massFrac[i];
        else if (basis == "volume") fraction = volFrac[i];

        int MolType = molTypes[i];
        if (MolType != ClassIndex) continue;

        if (fraction > 1E-6) {
          if (!cbpCurve.Keys.Contains(cbps[i])) cbpCurve.Add(cbps[i], fraction * 100);
          else cbpCurve[cbps[i]] += fraction * 100;
        }
      }
      return cbpCurve;
    }
  }
}
