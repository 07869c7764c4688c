/*
 * Two plain holders: MolModelGen1 keeps references to three integer arrays supplied by the caller
 * without copying them, and MolModelGenExclusionList1 stores a string array in a static field.
 */
using System;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  public class MolModelGen1
  {
    public int[] dist1;
    public int[] comp1;
    public int[][] ind1;

    public MolModelGen1(int[] Dist1, int[] Comp1, int[][] Ind1)
    {
      dist1 = Dist1;
      comp1 = Comp1;
      ind1 = Ind1;
    }
  }

  public class MolModelGenExclusionList1
  {
    public static String[] compIDExcludedFromMolModelGen;
    public static System.Collections.Generic.Dictionary<String, String> compIDExcludedFromMolModelGenDictionary;

    /// <summary>
    /// Writes a static field, so each construction replaces the list shared by all instances. The
    /// dictionary field is left unchanged.
    /// </summary>
    public MolModelGenExclusionList1(String[] CompIDExcludedFromMolModelGen)
    {
      compIDExcludedFromMolModelGen = CompIDExcludedFromMolModelGen;
    }
  }
}
