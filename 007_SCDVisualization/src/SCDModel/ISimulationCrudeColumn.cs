/*
 * Read-only view of a simulated crude column: its feed source and mixer feeds, the list of plain
 * feeds, and lists of product cuts and pure products with their counts.
 */
using System.Collections;

namespace SCDVisualization.SCDModel
{
    public interface ISimulationCrudeColumn
    {
        string Name { get;  }
        string FeedSource { get; }
        CSimulationDataCollection MixerFeeds { get; }
        ArrayList Feeds { get; }
        ArrayList ProductCuts { get; }
        ArrayList PureProducts { get; }
        int NumPureProds { get; }
        int NumProdCuts { get; }
    }//end of ISimulationCrudeColumn

}//end of namnespace
