/*
 * Holds the latest queue and agent snapshot, posted as a data_post_server, in
 * GlobalData.ListQueueData and serves it back to dashboard clients. OnPost checks the login, fills
 * in the percentage fields of mysql_dashboard_user_kq from the posted counts, and stores the whole
 * object. OnGet checks the login and returns a copy of the stored object. When a department is
 * given, OnGet narrows that copy's agent list to the department and recomputes the status counts
 * and percentages from the narrowed list. Exceptions are logged through Serilog; only OnGet
 * reports them to the caller, as a 500.
 */
using BrivoLix.Models;
using BrivoLix.Models.dashboard;
using BrivoLix.Services;
using BrivoLix.Services.dashboard;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AquaDashboardV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class queue_dataController : Controller
    {
        /// <summary>
        /// Login_user checks login_data; GlobalData holds the snapshot shared by OnPost and OnGet.
        /// </summary>
        Login_user login_User;
        GlobalData global_data;
        private readonly IConfiguration configuration;
        public queue_dataController(GlobalData globalData, Login_user login_User, IConfiguration configuration)
        {
            global_data = globalData;
            this.configuration = configuration;
            this.login_User = login_User;
        }
        [HttpGet]
        public IActionResult OnGet(string login_data,string phongban)
        {
            try
            {
                if (login_User.Login(login_data))
                {
                    data_post_server return_Client = new data_post_server();
                    // If nothing has been posted yet, the client receives a new, empty
                    // data_post_server.
                    if (global_data != null && global_data.ListQueueData != null)
                    {
                        // The response is built from the copy that ShallowCopy returns. The
                        // filtered list below is assigned to that copy, not to ListQueueData
                        // itself.
                        return_Client = global_data.ListQueueData.ShallowCopy();
                        // Without phongban, the copy is returned with the totals and percentages
                        // computed when the data was posted.
                        if (!string.IsNullOrEmpty(phongban))
                        {
                            // Keeps only agents whose c_phong equals phongban exactly; ToList
                            // yields an empty list, never null, when none match.
                            return_Client.agent_data_list =  global_data.ListQueueData.agent_data_list.Where<agent_data_mysql>(x=>x.c_phong==phongban).ToList();
                            if (return_Client.agent_data_list != null && return_Client.agent_data_list.Count>0)
                            {
                                int tongSoLuong = return_Client.agent_data_list.Count;
                                dashboard_user_kq user_Kq = new dashboard_user_kq();
                                user_Kq.slg_user = return_Client.agent_data_list.Count;
                                // Each count matches c_statusname exactly against one of the
                                // listed status names; agents with other names count only toward
                                // slg_user.
                                user_Kq.slg_user_Busy = return_Client.agent_data_list.Where(x => x.c_statusname == "Đang Nhận Cuộc Gọi").Count();
                                user_Kq.slg_user_available = return_Client.agent_data_list.Where(x => x.c_statusname == "Sẵn sàng").Count();
                                user_Kq.slg_user_Outbound = return_Client.agent_data_list.Where(x => x.c_statusname == "Outbound").Count();
                                user_Kq.slg_user_not_Available = return_Client.agent_data_list.Where(x => x.c_statusname == "Không sẵn sàng").Count();
                                user_Kq.slg_user_Logout = return_Client.agent_data_list.Where(x => x.c_statusname == "Logout").Count();
                                return_Client.mysql_dashboard_user_kq = user_Kq;
                                // Each percentage is taken against tongSoLuong, the size of the
                                // filtered list. That size is greater than zero in this branch, so
                                // the division is defined.
                                return_Client.mysql_dashboard_user_kq.slg_user_available_tyle =  Math.Round((double)(return_Client.mysql_dashboard_user_kq.slg_user_available*100/ tongSoLuong),2);
                                return_Client.mysql_dashboard_user_kq.slg_user_Busy_tyle = Math.Round((double)(return_Client.mysql_dashboard_user_kq.slg_user_Busy * 100 / tongSoLuong),2);
                                return_Client.mysql_dashboard_user_kq.slg_user_Outbound_tyle = Math.Round((double)(return_Client.mysql_dashboard_user_kq.slg_user_Outbound * 100 / tongSoLuong),2);
                                return_Client.mysql_dashboard_user_kq.slg_user_not_Available_tyle = Math.Round((double)(return_Client.mysql_dashboard_user_kq.slg_user_not_Available * 100 / tongSoLuong),2);
                                return_Client.mysql_dashboard_user_kq.slg_user_Logout_tyle = Math.Round((double)(return_Client.mysql_dashboard_user_kq.slg_user_Logout * 100 / tongSoLuong),2);
                            }    
                            else
                            {
                                // A department with no agents gets an empty list and a fresh
                                // totals object in place of the unfiltered totals from the copy.
                                return_Client.agent_data_list = new List<agent_data_mysql>();
                                return_Client.mysql_dashboard_user_kq = new dashboard_user_kq();
                            }
                        }
                    }
                    return Ok(return_Client);
                }
                else
                {
                    return Unauthorized();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                // The exception object is returned as the 500 response body.
                return StatusCode(500, ex);
            }
        }
        [HttpPost]
        public void OnPost([FromBody] data_post_server queue_data_list, string login_data)
        {
            try
            {
                if (!login_User.Login(login_data))
                {
                    // This action returns void, so the 401 status is set directly on Response
                    // before leaving.
                    Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                if (queue_data_list != null)
                {
                    if (queue_data_list.mysql_dashboard_user_kq != null)
                    {
                        // A null or zero slg_user fails this test, so the percentages are left as
                        // posted and no division by zero occurs.
                        if (queue_data_list.mysql_dashboard_user_kq.slg_user > 0)
                        {
                            // The total is held as a double, so the divisions below keep their
                            // fraction. For example, 5 available out of 12 users gives
                            // Math.Round(500 / 12.0, 2) = 41.67.
                            double tongSoLuong = queue_data_list.mysql_dashboard_user_kq.slg_user.Value;
                            // A missing count is treated as 0 by GetValueOrDefault, giving a 0
                            // percentage.
                            queue_data_list.mysql_dashboard_user_kq.slg_user_available_tyle = Math.Round(queue_data_list.mysql_dashboard_user_kq.slg_user_available.GetValueOrDefault() * 100 / tongSoLuong, 2);
                            queue_data_list.mysql_dashboard_user_kq.slg_user_Busy_tyle = Math.Round(queue_data_list.mysql_dashboard_user_kq.slg_user_Busy.GetValueOrDefault() * 100 / tongSoLuong, 2);
                            queue_data_list.mysql_dashboard_user_kq.slg_user_Outbound_tyle = Math.Round(queue_data_list.mysql_dashboard_user_kq.slg_user_Outbound.GetValueOrDefault() * 100 / tongSoLuong, 2);
                            queue_data_list.mysql_dashboard_user_kq.slg_user_not_Available_tyle = Math.Round(queue_data_list.mysql_dashboard_user_kq.slg_user_not_Available.GetValueOrDefault() * 100 / tongSoLuong, 2);
                            queue_data_list.mysql_dashboard_user_kq.slg_user_Logout_tyle = Math.Round(queue_data_list.mysql_dashboard_user_kq.slg_user_Logout.GetValueOrDefault() * 100 / tongSoLuong, 2);
                        }  
                    }   
                    // The posted object replaces the stored snapshot whole, even when it has no
                    // totals; a null body is ignored.
                    global_data.ListQueueData = queue_data_list;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so the poster gets no failure status.
                Log.Error(ex.ToString());
            }
        }
    }
}
