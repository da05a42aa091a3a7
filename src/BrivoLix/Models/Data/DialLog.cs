/*
 * Records one dial attempt; each new instance gets a 32-hex-digit id without hyphens (Guid format
 * "N") and a creation time in the server's local time.
 */
namespace BrivoLix.Models.Data;

public class DialLog
{
    public string id { get; set; }
    public string agent_login { get; set; }
    public string account_code { get; set; }
    public string customer_code { get; set; }
    public string destination_phone_number { get; set; }
    public int destination_phone_type { get; set; }
    public string extension { get; set; }
    public DateTime date_created { get; set; }

    public DialLog()
    {
        id = Guid.NewGuid().ToString("N");
        date_created = DateTime.Now;
    }
}
