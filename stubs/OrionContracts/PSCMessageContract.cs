// Stand-in for Orion's PSCMessageContract: messages exchanged between PIMS and Orion.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PSCMessageContract
{
    [DataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCMessageContract")]
    public enum Severity
    {
        [EnumMember] Error,
        [EnumMember] Warning,
        [EnumMember] Info
    }

    [DataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCMessageContract")]
    public class Message
    {
        [DataMember] public int MsgRef { get; set; }
        [DataMember] public Severity SeverityEnum { get; set; }
        [DataMember] public string MessageText { get; set; }
    }

    [DataContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCMessageContract")]
    public class Messages
    {
        [DataMember] public string Sender { get; set; }
        [DataMember] public DateTime DateCreated { get; set; }
        [DataMember] public List<Message> MessageList { get; set; }
    }
}
