/*
 * Defines the WCF data contracts for a dialer service's cancel-and-hangup, dial and mark-done
 * calls, plus queue envelopes that pair a request with a fixed type string. Every DataContract
 * here uses the same XML namespace, which must match the service for elements to deserialize.
 * DialExpRequest is an unwrapped message contract carrying a DialExpRequestBody, whose fields
 * follow a fixed order and are left out when null.
 */
using BrivoLix.Types;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace BrivoLix.Models.ClickAndDial;


#region cancel_and_hangup

[DataContract(Name = "CancelAndHangUpRequest", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class CancelAndHangUpRequest
{
    [DataMember] public string Token { get; set; }
    [DataMember] public string AgentLogin { get; set; }
}

[DataContract(Name = "CancelAndHangUpResponse", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class CancelAndHangUpResponse 
{
   
    [DataMember] public Status Status { get; set; }
}

/// <summary>
/// Queue envelope whose type defaults to "cancel_and_hangup", so only data needs setting.
/// </summary>
public class CancelAndHangupQueueData
{
	public CancelAndHangUpRequest data { get; set; }
    public string type { get; set; } = "cancel_and_hangup";
}


#endregion

#region dial

[DataContract(Name = "DialRequest", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class DialRequest
{
    [DataMember] public string Token { get; set; }
    [DataMember] public string AgentLogin { get; set; }
    /// <summary>
    /// Each target pairs a number with an integer phone type ID.
    /// </summary>
    [DataMember] public CallTarget[] Targets { get; set; }
    [DataMember] public string? AccountCode { get; set; }
    [DataMember] public string? CustomerCode { get; set; }
}

[DataContract(Name = "CallTarget", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class CallTarget
{
    [DataMember] public string number { get; set; }
    [DataMember] public int phoneTypeID { get; set; }
}

[DataContract(Name = "ExtendedParameter", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class ExtendedParameter
{
    [DataMember] public string? Name { get; set; }
    [DataMember] public string? Value { get; set; }
}

[DataContract(Name = "DialExResponse", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class DialExResponse 
{
    [DataMember] public Status Status { get; set; }
}



/// <summary>
/// IsWrapped = false puts the body member directly in the SOAP body with no wrapper element.
/// EditorBrowsable Advanced can hide the type from IntelliSense listings.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(IsWrapped = false)]
public class DialExpRequest
{
    /// <summary>
    /// Serialized as the DialExp element in the service namespace; the parameterless constructor
    /// leaves it null.
    /// </summary>
    [MessageBodyMember(Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0", Name = "DialExp", Order = 0)]
    public DialExpRequestBody Body;

    public DialExpRequest()
    {
    }

    public DialExpRequest(DialExpRequestBody Body)
    {
        this.Body = Body;
    }
}

[DataContract(Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class DialExpRequestBody
{
    /// <summary>
    /// EmitDefaultValue = false omits null members from the XML. The Order values fix the element
    /// sequence as Token, AgentLogin, Targets, AccountCode, CustomerCode.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 0)]
    public string Token;

    [DataMember(EmitDefaultValue = false, Order = 1)]
    public string AgentLogin;

    [DataMember(EmitDefaultValue = false, Order = 2)]
    public CallTarget[] Targets;

    [DataMember(EmitDefaultValue = false, Order = 3)]
    public string AccountCode;

    [DataMember(EmitDefaultValue = false, Order = 4)]
    public string CustomerCode;

    public DialExpRequestBody()
    {
    }

    /// <summary>
    /// Copies each argument to the field of the same name; null arguments are then not emitted.
    /// </summary>
    public DialExpRequestBody(string Token, string AgentLogin, CallTarget[] Targets, string AccountCode, string CustomerCode)
    {
        this.Token = Token;
        this.AgentLogin = AgentLogin;
        this.Targets = Targets;
        this.AccountCode = AccountCode;
        this.CustomerCode = CustomerCode;
    }
}

[DataContract(Name = "DialResponse", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class DialResponse 
{
    [DataMember] public Status? Status { get; set; }
}  

#endregion

#region Mark_done

[DataContract(Name = "MarkDoneRequest", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class MarkDoneRequest
{
    [DataMember] public string? Token { get; set; }
    [DataMember] public string? AgentLogin { get; set; }
    [DataMember] public string? JournalId { get; set; }
    /// <summary>
    /// The member name as spelled here is also the XML element name the service sees.
    /// </summary>
    [DataMember] public string? PhoneNumebr { get; set; }
    [DataMember] public string? CallResultCode { get; set; }
    [DataMember] public string? Accounts { get; set; }
}

[DataContract(Name = "MarkDoneResponse", Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
public class MarkDoneResponse 
{
    [DataMember] public Status? Status { get; set; }
}

/// <summary>
/// Queue envelope whose type defaults to "mark_done".
/// </summary>
public class MarkDoneQueueData
{
	public MarkDoneRequest data { get; set; }
    public string type { get; set; } = "mark_done";
}

#endregion
