/*
 * Holds the SendQueue request body and a Json.NET resolver that names serialized properties after
 * their members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace BrivoLix.Models.Api;


public class RequestModels
{
    public string messageQueue { get; set; }
    public string QueueName { get; set; }
}

public class LongNameContractResolver : DefaultContractResolver
{
    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
    {
        var list = base.CreateProperties(type, memberSerialization);

        foreach (var item in list)
        {
            // UnderlyingName is the declared member name, so it overrides any name given by an
            // attribute or a naming strategy.
            item.PropertyName = item.UnderlyingName;
        }

        return list;
    }
}
