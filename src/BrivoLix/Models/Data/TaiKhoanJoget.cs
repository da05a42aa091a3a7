/*
 * Plain data holders for extension and trunk pairs and for the login result, where check is a
 * string flag and data is the account. The parameterless constructors allow deserialization.
 */
namespace BrivoLix.Models.Data;

public class ExtensionAndTrunk
{
    public string dauso { get; set; }
    public string ext { get; set; }
    public ExtensionAndTrunk() { }
}

public class Trunk
{
    public string c_dauso { get; set; }
    public string c_trunk { get; set; }
    public Trunk() { }
}

public class TaiKhoanJogetData
{
    public string username { get; set; }
    public string pwd { get; set; }
    public string uid { get; set; }
    public TaiKhoanJogetData(string username, string pwd, string uid)
    {
        this.username = username;
        this.pwd = pwd;
        this.uid = uid;
    }
    public TaiKhoanJogetData() { }
}

public class TaiKhoanJoget
{
    public string check { get; set; }
    public TaiKhoanJogetData data { get; set; }
    /// <summary>
    /// Login builds this with null data and check "false" whenever it rejects a request.
    /// </summary>
    public TaiKhoanJoget(TaiKhoanJogetData data, string check)
    {
        this.data = data;
        this.check = check;
    }
    public TaiKhoanJoget() { }
}
