/*
 * One product entry: a basis, an ecp value, a yield that can be null, and the cut description it
 * belongs to.
 */
using BelneLia.TorroRex.Infrastructure;
namespace SCDVisualization
{
public class SCDProduct
{
    private string productname { get; set; }
    private DistType iDistType { get; set; }
    public Basis iBasis { get; set; }    
    public double ecpval { get; set; }
    public double? Yield { get; set; }
    public IAfamCutDescription Cut { get; set; }

}//end of SCDProduct
}//end of SCDVisualization
