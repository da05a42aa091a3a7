/*
 * Data shapes for the private service actions and for one incoming webhook event, in which
 * Data_Zalo nests a sender, a recipient and a message. Each _Output class here is a
 * PrivateService_Output whose subclass fixes the result type: bool, string, long, one
 * Information_token_zalo_oa_data record or a list of them. The _Input classes carry the ids an
 * action looks up or stores, and the record type comes from the imported ZaloConsole namespace.
 */
using ZaloConsole.Model.PrivateService;

namespace BrivoLix.Models.PrivateService
{
    /// <summary>
    /// One incoming Zalo OA webhook event, as InsertWebhookZalo stores it.
    /// </summary>
    public class Data_Zalo
    {
        public string event_name { get; set; }
        public string app_id { get; set; }
        public Data_Zalo_User sender { get; set; }
        public Data_Zalo_User recipient { get; set; }
        public Data_Zalo_Message message { get; set; }
    }

    public class Data_Zalo_User
    {
        public string id { get; set; }
    }

    public class Data_Zalo_Message
    {
        public string msg_id { get; set; }
        public string text { get; set; }
        public string quote_msg_id { get; set; }
        /// <summary>
        /// Items are plain objects with no fixed shape, so code that reads an attachment has to
        /// inspect or cast each item itself.
        /// </summary>
        public List<object> attachments { get; set; }
    }

    /// <summary>
    /// Answer shape shared by every PrivateService action: query_code 0 with "ok", or 1 with the error.
    /// </summary>
    public class PrivateService_Output<T>
    {
        public int query_code { get; set; }
        public T query_result { get; set; }
        public string query_message_error { get; set; }
    }

    public class CheckIdMessageZaloReplyFromJogetExisted_Input
    {
        public string id_message { get; set; }
    }
    /// <summary>
    /// query_result holds a bool even when query_code reports an error, so read query_code before
    /// trusting a false.
    /// </summary>
    public class CheckIdMessageZaloReplyFromJogetExisted_Output : PrivateService_Output<bool> { }

    public class GetInformationOaWithUserId_Input
    {
        public string User_Id { get; set; }
    }
    public class GetInformationOaWithUserId_Output : PrivateService_Output<Information_token_zalo_oa_data> { }

    public class InsertOrUpdateMaxIdMessageOfTicket_Input
    {
        public string id_ticket { get; set; }
        public string id_message { get; set; }
    }
    public class InsertOrUpdateMaxIdMessageOfTicket_Output : PrivateService_Output<string> { }

    /// <summary>
    /// The same record type that GetInformationOaWithUserId_Output carries singly, here as a list.
    /// </summary>
    public class GetListInformationOa_Output : PrivateService_Output<List<Information_token_zalo_oa_data>> { }

    public class InsertUpdateOaToken_Output : PrivateService_Output<string> { }

    public class InsertZaloResultReply_Input
    {
        public string id_message { get; set; }
        public string result_reply { get; set; }
    }
    public class InsertZaloResultReply_Output : PrivateService_Output<string> { }

    public class GetInformationZaloOaNotification_Output : PrivateService_Output<Information_token_zalo_oa_data> { }

    public class GetMaxMessageIdOfTicket_Input
    {
        public string id_ticket { get; set; }
    }
    /// <summary>
    /// The max id comes back as a long, while InsertOrUpdateMaxIdMessageOfTicket_Input takes
    /// id_message as a string, so the two sides pass the same id as number and as text.
    /// </summary>
    public class GetMaxMessageIdOfTicket_Output : PrivateService_Output<long> { }

    public class GetMessageWithIdMessageFromDB_Input
    {
        public string id_message { get; set; }
    }
    public class GetMessageWithIdMessageFromDB_Output : PrivateService_Output<string> { }

    public class GetIdMessageWithUserId_Input
    {
        public string id_user { get; set; }
        public string id_oa { get; set; }
    }
    public class GetIdMessageWithUserId_Output : PrivateService_Output<string> { }
}
