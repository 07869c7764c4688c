/*
 * Holds a list of SCDProduct entries together with an assay. The list raises change notifications,
 * and its setter replaces the whole collection.
 */
using System.Collections.ObjectModel;
using BelneLia.TorroRex.Infrastructure;
namespace SCDVisualization
{
public class SCDCalLib
{
    private ObservableCollection<SCDProduct> _products = new ObservableCollection<SCDProduct>();
    public ObservableCollection<SCDProduct> Products
    {
        get { return _products; }
        set { _products = value; }
    }
    public IAfamAssay Assay { get; set; }
}//end of SCDCalLib
}//end of SCDVisualization
