/*
 * Data shapes for agent and queue statistics: a client payload of totals and per-agent rows, and
 * data_post_server, which bundles several result lists and summary objects into one object.
 * Nothing here computes values. Counts, ratios and durations are held as given, mostly as nullable
 * doubles, some with string companions ending in _view.
 */
using Serilog;
using MySql.Data.MySqlClient;

namespace BrivoLix.Models.dashboard;

/// <summary>
/// One summary object plus the per-agent list; both start null until assigned.
/// </summary>
public class AgentData_return_client
{
    public Agent_total total { get; set; }
    public List<Agent_detail> ds_agent { get; set; }
}

/// <summary>
/// Counts are int and the matching _tyle ratios are double; the class does not tie a ratio to its
/// count.
/// </summary>
public class Agent_total
{
    public int tongslg_agent { get; set; }
    public int tongslg_ACD { get; set; }
    public int tongslg_AUX { get; set; }
    public int tongslg_ACW { get; set; }
    public int tongslg_AVail { get; set; }

    public double tongslg_ACD_tyle { get; set; }
    public double tongslg_AUX_tyle { get; set; }
    public double tongslg_ACW_tyle { get; set; }
    public double tongslg_AVail_tyle { get; set; }
}


/// <summary>
/// Every field is nullable, so a missing value stays null rather than 0. Several numeric measures
/// have a string twin with a _view suffix, such as in_talk and in_talk_view or timelogin_s and
/// timelogin_view, and the two are set independently.
/// </summary>
public class Agent_detail
{
    public string? c_userName { get; set; }
    public string? c_ExtensionNumber { get; set; }
    public string? c_fullName { get; set; }
    public string? c_phong { get; set; }
    public string? c_tennhom { get; set; }
    public string? ext_number { get; set; }
    public string? soext { get; set; }
    public double? in_calls { get; set; }
    public double? out_calls { get; set; }
    public double? ans_calls { get; set; }
    public double? in_talk { get; set; }
    public string? in_talk_view { get; set; }
    public double? in_ring { get; set; }
    public string? in_ring_view { get; set; }
    public double? total_in_handing { get; set; }
    public double? out_talk { get; set; }
    public double? out_ring { get; set; }
    public double? total_out_handing { get; set; }
    public double? total_ring { get; set; }
    public double? total_talk { get; set; }
    public double? total_handing { get; set; }
    public string? ext_drop { get; set; }
    public double? slgdrop { get; set; }
    public string? ag_num { get; set; }
    public string? ngay_q { get; set; }
    public double? timelogin_s { get; set; }
    public string? timelogin_view { get; set; }
    public string? so_ext { get; set; }
    public double? Available { get; set; }
    public string? Available_view { get; set; }
    public double? aux_time_s { get; set; }
    public string? aux_time_s_view { get; set; }
    public string? last_time_status { get; set; }
    public double? Away { get; set; }
    public double? Business_trip { get; set; }
    public double? Donot_disturb { get; set; }
    public double? Lunch { get; set; }
    public string? tranthai_ext { get; set; }
    public string? individual { get; set; }
}

/// <summary>
/// Every member starts non-null: the lists are empty, mysql_dashboard_q_total has null fields and
/// mysql_dashboard_user_kq has zeroed fields. ShallowCopy shares these same lists and objects, so
/// adding to a list or setting a field through the copy also changes the original. Only reassigning
/// a member keeps them apart.
/// </summary>
public class data_post_server
{
    public List<agent_data_mysql> agent_data_list { get; set; } = new();
    public dashboard_q_kq_mysql mysql_dashboard_q_total { get; set; } = new();
    public List<dashboard_q_bieudo_cot_mysql> mysq_dashboard_q_bieudo_cot { get; set; } = new();
    public List<dashboard_q_bieudo_mysql> mysql_dashboard_q_bieudo { get; set; } = new();
    public List<dashboard_q_detail_mysql> mysql_dashboard_q_detail { get; set; } = new();
    public dashboard_user_kq mysql_dashboard_user_kq { get; set; } = new();

    /// <summary>
    /// A new object holding the same members, so a caller can replace them without changing this one.
    /// </summary>
    public data_post_server ShallowCopy() => (data_post_server)MemberwiseClone();
}

/// <summary>
/// One row per destination caller id, with the slg_ counts as nullable doubles.
/// </summary>
public class dashboard_q_bieudo_cot_mysql
{
    public string? c_destination_caller_id { get; set; }
    public string? c_destination_display_name { get; set; }
    public double? slg_inbound { get; set; }
    public double? slg_inbound_abn_q { get; set; }
    public double? slg_ans { get; set; }
    public double? slg_inbound_q_misscall { get; set; }
    public double? slg_in_agent_noans { get; set; }
}


/// <summary>
/// Single totals row; the tyle_ fields are stored as supplied and not derived from the slg_ counts
/// in this class.
/// </summary>
public class dashboard_q_kq_mysql
{
    public double? slg_inq { get; set; }
    public double? slg_inq_ans { get; set; }
    public double? slg_inq_abn { get; set; }
    public double? tyle_abn { get; set; }
    public double? slg_inq_ans_20 { get; set; }
    public double? tyle_ans_20 { get; set; }
    public double? slg_call_waiting { get; set; }
    public double? inq_total_waiting { get; set; }
    /// <summary>
    /// Total durations come both as doubles and as _view strings, while averages come only as
    /// strings.
    /// </summary>
    public double? inq_total_talking { get; set; }
    public string? inq_total_waiting_view { get; set; }
    public string? avg_inq_total_waiting_view { get; set; }
    public string? inq_total_talking_view { get; set; }
    public string? avg_inq_total_talking_view { get; set; }
    public double? total_agent { get; set; }
    public double? total_agent_ACD { get; set; }
    public double? total_agent_Available { get; set; }
    public double? total_agent_AUX { get; set; }
}


public class dashboard_q_bieudo_mysql
{
    public string? k_gio { get; set; }
    public double? slg_inbound { get; set; }
    public double? slg_outbound { get; set; }
    public double? slg_inbound_abn_q { get; set; }
    public double? slg_ans { get; set; }
    public double? slg_inbound_q_misscall { get; set; }
    public double? slg_in_agent_noans { get; set; }

}

/// <summary>
/// The same measures broken out per destination, but without the raw waiting and talking doubles.
/// Here slg_call_waiting is int? where the totals row uses double?.
/// </summary>
public class dashboard_q_detail_mysql
{

    public string? c_destination_caller_id { get; set; }
    public string? c_destination_display_name { get; set; }
    public double? slg_inq { get; set; }
    public double? slg_inq_ans { get; set; }
    public double? slg_inq_abn { get; set; }
    public double? tyle_abn { get; set; }
    public double? slg_inq_ans_20 { get; set; }
    public double? tyle_ans_20 { get; set; }
    public string? inq_total_waiting_view { get; set; }
    public string? avg_inq_total_waiting_view { get; set; }
    public string? inq_total_talking_view { get; set; }
    public string? avg_inq_total_talking_view { get; set; }
    public double? total_agent { get; set; }
    public double? total_agent_ACD { get; set; }
    public double? total_agent_Available { get; set; }
    public double? total_agent_AUX { get; set; }
    public int? slg_call_waiting { get; set; }
}

/// <summary>
/// Unlike the other classes here, every field defaults to 0 instead of null, so an unfilled
/// instance reports zero users in every state. Each count has a _tyle partner.
/// </summary>
public class dashboard_user_kq
{
    public double? slg_user { get; set; } = 0;
    public double? slg_user_Busy { get; set; } = 0;
    public double? slg_user_Busy_tyle { get; set; } = 0;
    public double? slg_user_available { get; set; } = 0;
    public double? slg_user_available_tyle { get; set; } = 0;
    public double? slg_user_Outbound { get; set; } = 0;
    public double? slg_user_Outbound_tyle { get; set; } = 0;
    public double? slg_user_not_Available { get; set; } = 0;
    public double? slg_user_not_Available_tyle { get; set; } = 0;
    public double? slg_user_Logout { get; set; } = 0;
    public double? slg_user_Logout_tyle { get; set; } = 0;

}

/// <summary>
/// One row per extension. The status columns Outbound, Available, not_Available and Logout are
/// strings here, while dashboard_user_kq holds numeric counts under similar names.
/// </summary>
public class agent_data_mysql
{
    // mysql
    public string? c_so_ext { get; set; }
    public double? slg_inbound { get; set; }
    public double? slg_outbound { get; set; }
    public double? slg_outbound_ans { get; set; }
    public double? slg_outbound_un_ans { get; set; }
    public string? time_first_call { get; set; }
    public string? time_last_call { get; set; }
    public string? inbound_talk_view { get; set; }
    public string? outbound_talk_view { get; set; }
    public string? avg_inbound_talk_view { get; set; }
    public string? avg_outbound_talk_view { get; set; }
    public string? Outbound { get; set; }
    public string? Available { get; set; }
    public string? not_Available { get; set; }
    public string? Logout { get; set; }
    public string? fullname { get; set; }
    public string? c_statusname { get; set; }
    public string? last_time_status { get; set; }
    public string? sx2 { get; set; }
    public string? c_phong { get; set; }
    public string? c_tennhom { get; set; }
    public string? c_idnhom { get; set; }
    public string? c_username_status { get; set; }
}
