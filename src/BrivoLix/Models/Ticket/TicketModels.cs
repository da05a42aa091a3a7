/*
 * Plain data shapes for exchanging tickets. Every member is an auto-property with no logic or
 * validation. Nearly all members are strings, so times, amounts, ids and status codes travel as
 * unparsed text. TicketModels can bind uploaded files through IFormFile, while SaleAppModels
 * carries files inline as a name plus Base64 content. TicketOption repeats a subset of the
 * CCSDModels fields, and Status, TicketResult and CategoryResult are small result holders.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace BrivoLix.Models.Ticket
{
    /// <summary>
    /// Fields are grouped by their app_, user_, contact_ and ticket_ prefixes.
    /// </summary>
    public class TicketModels
    {
        public string app_id { get; set; }
        public string app_name { get; set; }
        public string app_request_time { get; set; }
        public string app_individual { get; set; }
        public string user_name { get; set; }
        public string user_full_name { get; set; }
        public string user_phone { get; set; }
        public string user_email{ get; set; }
        public string user_department { get; set; }
        public string contact_dkkd { get; set; }
        public string contact_cif { get; set; }
        public string contact_name { get; set; }
        public string contact_phone { get; set; }
        public string contact_email { get; set; }
        public string contact_address { get; set; }
        public string ticket_sync_id { get; set; }
        public string ticket_source { get; set; }
        public string ticket_request_type { get; set; }
        public string ticket_subject { get; set; }
        public string ticket_priority { get; set; }
        public string ticket_category { get; set; }
        public string ticket_sub_category { get; set; }
        public string ticket_content { get; set; }
        /// <summary>
        /// Holds ASP.NET Core IFormFile entries, which model binding fills from multipart form
        /// uploads; ticket_file_id and ticket_file_url below are separate strings.
        /// </summary>
        public List<IFormFile> ticket_file { get; set; }
        public string ticket_file_id { get; set; }
        public string ticket_file_url { get; set; }
        public string ticket_id { get; set; }
        public string ticket_status { get; set; }
        public string ticket_note { get; set; }
        public string ticket_cc { get; set; }
        public string ticket_bcc { get; set; }
        public string ticket_request_time { get; set; }
        public string ticket_request_id { get; set; }
    }

    /// <summary>
    /// Response data with mostly camelCase names, unlike the snake_case classes around it.
    /// </summary>
    public class SaleAppModels
    {
        public string responseContent { get; set; }
        public string responseTime { get; set; }
        public string responseUser { get; set; }
        public string ticketStatusId{ get; set; }
        public string file_id { get; set; }
        public string file_name { get; set; }
        public string ticketCategoryCode { get; set; }
        public string ticketSubCategoryCode { get; set; }
        public string ebTicketId { get; set; }
        /// <summary>
        /// Each SaleAppFile carries its content inline rather than as an upload stream.
        /// </summary>
        public List<SaleAppFile> saleAppFiles { get; set; }
    }
    public class SaleAppFile
    { 
        public string fileName { get; set; }
       /// <summary>
       /// Holds the file bytes as Base64 text; nothing here decodes it.
       /// </summary>
       public string fileBase64 { get; set; }

    }


    /// <summary>
    /// Admin request record; request_time and status are plain strings, like every member here.
    /// </summary>
    public class IBAdminModels
    {
        public string request_Id { get; set; }
        public string request_content { get; set; }
        public string request_user { get; set; }
        public string request_time { get; set; }
        public string status { get; set; }
        public string subject { get; set; }
    }
    /// <summary>
    /// Widest ticket shape, covering customer, transaction, file and routing fields; amount and
    /// transaction_time remain text and are not parsed here.
    /// </summary>
    public class CCSDModels
    {
        public string url_publisher { get; set; }
        public string cif_number { get; set; }
        public string requester { get; set; }
        public string subject { get; set; }
        public string description { get; set; }
        public string service { get; set; }
        public string category { get; set; }    
        public string sub_category { get; set; }
        public string items { get; set; }
        public string processor { get; set; }
        public string created_time { get; set; }
        public string cc_emails { get; set; }
        public string to_emails { get; set; }
        public string customer_name { get; set; }
        public string customer_phone { get; set; }
        public string piority { get; set; }
        public string id_crm { get; set; }
        public string pakh_cldv { get; set; }
        public string pakh_type { get; set; }
        public string request_id { get; set; }
        public string status { get; set; }
        public string id_customer { get; set; }
        public string identity_card_number { get; set; }
        public string customer_account_number { get; set; }
        public string transaction_time { get; set; }
        public string sequence { get; set; }
        public string transaction_id { get; set; }
        public string amount { get; set; }
        public string file_name { get; set; }
        public string file_id { get; set; }
        public string handler { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// The @ prefix lets the property be named group, a contextual keyword in query
        /// expressions.
        /// </summary>
        public string @group { get; set; }
    }
    /// <summary>
    /// Result holder whose only non-string member is the integer code.
    /// </summary>
    public class Status
    {
        public int code { get; set; }
        public string status { get; set; }
        public string ticket_id { get; set; }
    }

    /// <summary>
    /// Wraps a single record id string.
    /// </summary>
    public class TicketResult
    {
        public string recordId { get; set; }
    }
    /// <summary>
    /// Holds one result string named rs.
    /// </summary>
    public class CategoryResult
    {
        public string rs { get; set; }
    }
    /// <summary>
    /// Subset of the CCSDModels fields plus source and group_name; group_name here is a different
    /// member from the group property in CCSDModels.
    /// </summary>
    public class TicketOption
    {
        public string cif_number { get; set; }
        public string pakh_cldv { get; set; }
        public string sub_category { get; set; }
        public string customer_phone { get; set; }
        public string piority { get; set; }
        public string source { get; set; }
        public string customer_name { get; set; }
        public string category { get; set; }
        public string items { get; set; }
        public string pakh_type { get; set; }
        public string group_name { get; set; }
        public string handler { get; set; }
        public string processor { get; set; }
    }
}
