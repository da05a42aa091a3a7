namespace BrivoLix.Models.Sales
{
    public class _ERROR
    {
        public string code { get; set; }
        public string message { get; set; }
        public _ERROR(string code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }

    public class SendQueue
    {
        public string name { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// An SMS to send now: id is its own record, idTicket the ticket it belongs to.
    /// </summary>
    public class SET_SMS
    {
        public string id { get; set; }
        public string idTicket { get; set; }
        public string phone { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// Runs the stored SMS of that id through the gateway at url, signed in with token, sent as from.
    /// </summary>
    public class IN_SMS
    {
        public string id { get; set; }
        public string from { get; set; }
        public string url { get; set; }
        public string token { get; set; }
    }

    public class SMS
    {
        public string phone { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// The message body the SMS gateway takes.
    /// </summary>
    public class SET_SMS_HTC
    {
        public string phone { get; set; }
        public string telco { get; set; }
        public int type { get; set; }
        public string from { get; set; }
        public string text { get; set; }
        public string scheduled { get; set; }
        public string requestId { get; set; }
        public int unicode { get; set; }
        public string ext { get; set; }
        public SET_SMS_HTC(string phone, string telco, int type, string from, string text, string scheduled, string requestId, int unicode, string ext)
        {
            this.phone = phone;
            this.telco = telco;
            this.type = type;
            this.from = from;
            this.text = text;
            this.scheduled = scheduled;
            this.requestId = requestId;
            this.unicode = unicode;
            this.ext = ext;
        }
    }

    public class IN_Social
    {
        public string id { get; set; }
        public string channel { get; set; }
        public string sender { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// data: the code-email ids ("{hoten}") to fill; kh and ticket: the customer and ticket they are read from.
    /// </summary>
    public class IN_CodeEmail
    {
        public string[] data { get; set; }
        public string kh { get; set; }
        public string ticket { get; set; }
    }

    public class OUT_CodeEmail
    {
        public dynamic KH { get; set; }
        public dynamic Ticket { get; set; }
    }

    public class CodeEmail
    {
        public string id { get; set; }
        public string label { get; set; }
        public string type_table { get; set; }
        public string table_name { get; set; }
        public string id_lien_ket { get; set; }
        public string type { get; set; }
    }

    public class OutCodeObject
    {
        public string id { get; set; }
        public string query { get; set; }
        public string temp { get; set; }
        public string type { get; set; }
        public string connstr { get; set; }
    }

    /// <summary>
    /// Replies of the partner account API.
    /// </summary>
    public class RSAPIReply<T>
    {
        public bool isSuccess { get; set; }
        public int code { get; set; }
        public string message { get; set; }
        public T result { get; set; }
    }

    public class RSAPI : RSAPIReply<RSAPI_Result> { }

    public class RSAPI_Result
    {
        public List<object> accountList { get; set; }
    }

    public class RSAPIAll : RSAPIReply<object> { }

    public class RSAPILS : RSAPIReply<List<object>> { }

    public class QueueModels
    {
    }
}
