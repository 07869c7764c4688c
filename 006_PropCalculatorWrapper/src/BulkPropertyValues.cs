/*
 * Looks up per-country property values from a binary table embedded in the assembly, loaded on
 * first lookup into static fields shared by all calls. GetValue triggers LoadFile, maps the names
 * to row and column indexes and returns that cell, or the caller's fallback when either name is
 * unknown.
 */
using System.Collections.Generic;
using System.IO;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
   internal class BulkPropertyValues
   {
      private static List<string> countries = null;
      private static List<string> properties = null;
      private static double[,] values = null;

      public static double GetValue(string country, string property, double empty)
      {
         // The fallback given on the first call is stored in every missing cell, so later calls
         // with another fallback still get the first one for those cells.
         LoadFile(empty);
         if (countries == null)
            return empty;

         int cindex = countries.IndexOf(country);
         if (cindex < 0 || cindex >= countries.Count)
            return empty;

         int pindex = properties.IndexOf(property);
         if (pindex < 0 || pindex >= properties.Count)
            return empty;

         return values[cindex, pindex];
      }

      private static void LoadFile(double empty)
      {
         if (countries == null)
         {
            var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("BelneLia.TorroRex.PropCalculatorWrapper.bulkValues.dat");

            var binaryReader = new BinaryReader(stream);
            // Layout: property count and length-prefixed names, then per country its name and, per
            // property, a flag followed by a double when true.
            int propCount = binaryReader.ReadInt32();
            properties = new List<string>(propCount);
            for (int i = 0; i < propCount; i++)
            {
               string property = binaryReader.ReadString();
               properties.Add(property);
            }

            int countryCount = binaryReader.ReadInt32();
            countries = new List<string>(countryCount);
            values = new double[countryCount, propCount];

            for (int c = 0; c < countryCount; c++)
            {
               string country = binaryReader.ReadString();
               countries.Add(country);

               for (int p = 0; p < propCount; p++)
               {
                  bool has = binaryReader.ReadBoolean();
                  if (has)
                  {
                     double v = binaryReader.ReadDouble();
                     values[c, p] = v;
                  }
                  else
                  {
                     values[c, p] = empty;
                  }
               }
            }
         }
      }
   }
}
