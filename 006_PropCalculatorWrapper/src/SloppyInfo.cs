namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  public struct SloppyInfo
  {
    public double t1;      // 0.0% sloppy cut
    public double t2;      // 100%  sloppy cut
    public double t1x;     // 0.0%  sloppy cut  - os nonzero
    public double t2x;     // 100%  sloppy cut  - os  nonzero
    public double t1e;     // 0.0%  sloppy cut  - os zero
    public double t2e;     // 100%  sloppy cut  - os zero
    public double t1l;     // 0.0%  sloppy cut  - os Dont_Care
    public double t2l;     // 100%  sloppy cut  - os Dont_Care
    public double smult;   // handy multiplier for slope
    public double scale;   // oils with large negative  gravity 
    public int c1;
    public int c2;
    public bool extend;
    public double[] sFactor;  // factor for each dimension
    
    /// <summary>
    /// Get sloppy factor
    /// </summary>

    public double Factor(double tk)
    {
      double x;
      double factor = 0.0;

      // Flat 1.0 from t1x to t2x, smoothstep ramps toward t1l below and t2l above, and 0.0 at or
      // beyond either l bound.
      if (tk >= t1x)
      {
        if (tk <= t2x)
        {
          factor = 1.0;
        }
        else if (tk < t2l)
        {
          x = (t2l - tk)*smult;
          // (3-2x)x² is 0 at x=0 and 1 at x=1; e.g. x=0.5 gives (3-1)*0.25 = 0.5.
          factor = (3.0 - 2.0*x)*x*x;
          // scaling for difficult oils like JTFWRDG 
          if (scale > 1.0)
          {
            double x1 = (t2e - t1e)*smult;
            double x2 = (t2l - tk)*smult - x1;
            if (x2 < 0.0) x2 = 0.0;
            double factorAlt = (3.0 - 2.0*x2)*x2*x2;
            // Subtract only when the factor stays non-negative; the clamp above keeps factorAlt at
            // 0 until x passes the offset x1.
            if (factorAlt <= factor) factor -= factorAlt;

          }
        }
      }
      else if (tk > t1l)
      {
        x = (tk - t1l)*smult;
        factor = (3.0 - 2.0*x)*x*x;
        // scaling for difficult oils like JTFWRDG 
        if (scale > 1.0)
        {
          double x1 = (t2e - t1e)*smult;
          double x2 = (tk - t1l)*smult - x1;
          if (x2 < 0.0) x2 = 0.0;
          double factorAlt = (3.0 - 2.0*x2)*x2*x2;
          if (factorAlt <= factor) factor -= factorAlt;
        }
      }
      return factor;
    }

  }

}
