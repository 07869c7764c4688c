/*
 * Scales numeric collections so their entries add up to 1 or to a chosen total, and sums 2-D
 * arrays and dictionaries. Each normalizer first sums all values, then divides every entry by that
 * sum, and multiplies by the total when one is given. The array overloads overwrite the caller's
 * array in place and return that same array. The dictionary overloads leave their input untouched
 * and return a new dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  public static class BasicMCFunctions
  {
    public static double[] NormalizeArray(double[] _array)
    {
      // Example: {1, 3} sums to 4 and becomes {0.25, 0.75}. A zero sum makes each entry NaN or an
      // infinity under floating-point division rather than throwing.
      var _sum = _array.Sum();

      for (int i = 0; i < _array.GetLength(0); i++)
      {
        _array[i] /= _sum;
      }

      return _array;
    }
    public static double[] NormalizeArray(double[] _array, double _normalizeTotal)
    {
      var _sum = _array.Sum();

      for (int i = 0; i < _array.GetLength(0); i++)
      {
        // Divides before multiplying: with {1, 3} and total 100, 1/4*100 gives 25 and 3/4*100
        // gives 75.
        _array[i] = _array[i] / _sum * _normalizeTotal;
      }

      return _array;
    }
    public static Dictionary<string, double> NormalizeArray(Dictionary<string, double> _array, double _normalizeTotal)
    {
      double _sum = 0;
      // Results go into a fresh dictionary, so the caller's dictionary keeps its original values.
      var _outDict = new Dictionary<string, double>();

      foreach (KeyValuePair<string, double> _i in _array)
      {
        _sum = _sum + _i.Value;
      }

      foreach (KeyValuePair<string, double> _i in _array)
      {
        if (_outDict.ContainsKey(_i.Key))
        {
          _outDict[_i.Key] = _i.Value / _sum * _normalizeTotal;
        }
        else
        {
          var _val = _i.Value / _sum * _normalizeTotal;
          _outDict.Add(_i.Key, _val);
        }
      }

      return _outDict;
    }

    public static double[,] NormalizeArray(double[,] _array)
    {
      double _sum = 0;

      for (int i = 0; i < _array.GetLength(0); i++)
      {
        for (int j = 0; j < _array.GetLength(1); j++)
        {
          _sum = _sum + _array[i, j];
        }
      }


      for (int i = 0; i < _array.GetLength(0); i++)
      {
        for (int j = 0; j < _array.GetLength(1); j++)
        {
          // Every cell is divided by the grand total of the whole matrix, not by its row sum, so a
          // 2x2 of all 1s becomes all 0.25.
          _array[i, j] /= _sum;
        }
      }

      return _array;
    }
    public static double[,] NormalizeArray(double[,] _array, double _normalizeTotal)
    {
      double _sum = 0;

      for (int i = 0; i < _array.GetLength(0); i++)
      {
        for (int j = 0; j < _array.GetLength(1); j++)
        {
          _sum = _sum + _array[i, j];
        }
      }

      for (int i = 0; i < _array.GetLength(0); i++)
      {
        for (int j = 0; j < _array.GetLength(1); j++)
        {
          _array[i, j] = _array[i, j] / _sum * _normalizeTotal;
        }
      }

      return _array;
    }
    public static Dictionary<string, double> NormalizeArray(Dictionary<string, double> _array)
    {
      double _sum = 0;
      var _outDict = new Dictionary<string, double>();

      foreach (KeyValuePair<string, double> _i in _array)
      {
        _sum = _sum + _i.Value;
      }
      foreach (KeyValuePair<string, double> _i in _array)
      {
        if (_outDict.ContainsKey(_i.Key))
        {
          _outDict[_i.Key] = _i.Value / _sum;
        }
        else
        {
          var _val = _i.Value / _sum;
          _outDict.Add(_i.Key, _val);
        }
      }

      return _outDict;
    }

    /// <summary>
    /// Walks every cell of both dimensions, giving the same total that the 2-D normalizers divide
    /// by.
    /// </summary>
    public static double SumArray(double[,] _array)
    {
      double _sum = 0;

      for (int i = 0; i < _array.GetLength(0); i++)
      {
        for (int j = 0; j < _array.GetLength(1); j++)
        {
          _sum = _sum + _array[i, j];
        }
      }

      return _sum;
    }
    public static double SumArray(Dictionary<string, double> _array)
    {
      double _sum = 0;

      foreach (KeyValuePair<string, double> _i in _array)
      {
        _sum = _sum + _i.Value;
      }

      return _sum;
    }
  }
}
