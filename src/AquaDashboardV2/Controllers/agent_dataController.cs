/*
 * Serves agent status snapshots for the dashboard. OnPost stores a posted list of Agent_detail in
 * GlobalData.ListAgentData. OnGet filters that stored list by individual, and optionally by group,
 * then returns it with per-status counts and percentages. Both actions first pass login_data to
 * Login_user.Login and answer 401 when it fails. Startup registers GlobalData as a singleton, so a
 * list written by one request is what later GET requests read, and each POST replaces the list
 * whole. Errors are logged through Serilog; OnGet turns them into a 500 response.
 */
using BrivoLix.Controllers;
using BrivoLix.Models;
using BrivoLix.Models.dashboard;
using BrivoLix.Services;
using BrivoLix.Services.dashboard;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using Serilog.Sinks.File;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AquaDashboardV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class agent_dataController : ControllerBase
    {
        /// <summary>
        /// Injected services held for the controller's lifetime; GlobalData carries the agent list
        /// shared between OnPost and OnGet.
        /// </summary>
        Login_user login_User;
        GlobalData global_data;
        private readonly IConfiguration configuration;
        public agent_dataController(GlobalData globalData, Login_user login_User, IConfiguration configuration)
        {
            global_data = globalData;
            this.login_User = login_User;
            this.configuration = configuration;
        }
        [HttpGet]
        public IActionResult OnGet(string login_data,string nhomuser,string in_individual,string in_role)
        {
            try
            {
                if (login_User.Login(login_data))
                {
                    // Wrapping in commas turns a null in_role into ",,", so the Contains check
                    // below runs on a string instead of throwing.
                    in_role = "," + in_role +",";
                    // An empty in_individual matches every agent, because Contains("") is true for
                    // any non-null string.
                    in_individual ??= "";
                    AgentData_return_client return_Client = new AgentData_return_client();
                    if (!string.IsNullOrEmpty(nhomuser))
                    {
                        // With a group filter, ds_agent is filled only when the stored list exists
                        // and has entries; otherwise it keeps the default from
                        // AgentData_return_client.
                        if (global_data.ListAgentData != null && global_data.ListAgentData.Count>0)
                        {
                            // An agent matches when either individual string contains the other
                            // and its c_tennhom contains nhomuser. For example, "team1" matches
                            // agents with "team12" and with "team".
                            return_Client.ds_agent = global_data.ListAgentData.FindAll(delegate (Agent_detail x) { return (x.individual.Contains(in_individual) || in_individual.Contains(x.individual) || x.individual == in_individual) && x.c_tennhom.Contains(nhomuser); });
                        }
                    }    
                    else
                    {
                        // With no group filter, only the two-way individual match applies.
                        return_Client.ds_agent = global_data.ListAgentData.FindAll(delegate (Agent_detail x) { return x.individual.Contains(in_individual) || in_individual.Contains(x.individual) || x.individual == in_individual ; });
                    }    
                    if (return_Client.ds_agent != null && return_Client.ds_agent.Count > 0)
                    {
                        Agent_total agent_Total = new Agent_total();
                        agent_Total.tongslg_agent = return_Client.ds_agent.Count;
                        // Each bucket counts exact tranthai_ext values, so an agent with any other
                        // status adds to tongslg_agent but to no bucket.
                        agent_Total.tongslg_ACD = return_Client.ds_agent.FindAll(delegate (Agent_detail x) { return x.tranthai_ext == "Busy"; }).Count;
                        agent_Total.tongslg_AUX = return_Client.ds_agent.FindAll(delegate (Agent_detail x) { return x.tranthai_ext == "Not Available"; }).Count;
                        agent_Total.tongslg_ACW = return_Client.ds_agent.FindAll(delegate (Agent_detail x) { return x.tranthai_ext == "Wrapup_Time"; }).Count;
                        agent_Total.tongslg_AVail = return_Client.ds_agent.FindAll(delegate (Agent_detail x) { return x.tranthai_ext == "Available"; }).Count;

                        // Percentages of the filtered total; for example, 2 busy agents out of 8
                        // gives tongslg_ACD_tyle = 2 * 100 / 8 = 25.
                        agent_Total.tongslg_ACD_tyle =agent_Total.tongslg_agent== 0 ? 0 : agent_Total.tongslg_ACD * 100 / agent_Total.tongslg_agent;
                        agent_Total.tongslg_AUX_tyle = agent_Total.tongslg_agent == 0 ? 0 : agent_Total.tongslg_AUX * 100 / agent_Total.tongslg_agent;
                        agent_Total.tongslg_ACW_tyle = agent_Total.tongslg_agent == 0 ? 0 : agent_Total.tongslg_ACW * 100 / agent_Total.tongslg_agent;
                        agent_Total.tongslg_AVail_tyle = agent_Total.tongslg_agent == 0 ? 0 : agent_Total.tongslg_AVail * 100/ agent_Total.tongslg_agent;
                        return_Client.total = agent_Total;
                    }
                    else
                    {
                        // With no matching agents, the client gets an empty list and an
                        // Agent_total left at its defaults.
                        return_Client.ds_agent = new List<Agent_detail>();
                        return_Client.total = new Agent_total();
                    }
                    // When the role string contains this marker, the whole stored list is
                    // serialized to the log, not just the filtered result.
                    if (in_role.Contains("writealldulieu"))
                    {
                        Log.Information("Dashboard Agent All: " + JsonConvert.SerializeObject(global_data.ListAgentData));
                    }    

                    return Ok(return_Client);
                }
                return Unauthorized();
            }
            catch (Exception ex)
            {

                Log.Error(ex.ToString());
                // The exception object itself is sent as the 500 response body.
                return StatusCode(500, ex);
            }
        }
        [HttpPost]
        public void OnPost([FromBody] List<Agent_detail> agent_data_list, string login_data)
        {
            try
            {
                if (!login_User.Login(login_data))
                {
                    // This action returns void, so the 401 is set directly on Response.
                    Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                if (agent_data_list != null)
                {
                    // The posted list replaces the stored reference; a null body leaves the
                    // previous snapshot in place.
                    global_data.ListAgentData = agent_data_list;
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not rethrown, so the caller gets no error status from
                // this action.
                Log.Error(ex.ToString());
            }
        }
    }
}
