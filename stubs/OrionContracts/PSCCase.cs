// Stand-in for Orion's PSCCase contract: the PIMS cases (reference and evaluation case) and periods.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PSCCase
{
    [DataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCCase")]
    public class Case
    {
        [DataMember] public int Id { get; set; }
    }

    [CollectionDataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCCase", ItemName = "Case")]
    public class Cases : List<Case>
    {
    }

    [DataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCCase")]
    public class Period
    {
    }

    [CollectionDataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCCase", ItemName = "Period")]
    public class Periods : List<Period>
    {
    }
}
