/*
 * Holds the latest agent list and queue data behind two separate locks, so a writer replacing one
 * never blocks readers of the other. The getters never return null. An unset field yields a fresh
 * empty object, which is not stored, so each such read gets a different instance.
 */
using BrivoLix.Models.dashboard;
using System.Collections.Generic;

namespace BrivoLix.Services.dashboard
{
    public class GlobalData
    {
        readonly object agent_data_list_lock = new object();
        readonly object queue_data_list_lock = new object();
        private List<Agent_detail> agent_data_list;
        private data_post_server queue_data_list;

        public List<Agent_detail> ListAgentData
        {
            get
            {
                // The lock covers only reading the reference; the stored list itself is handed
                // back, not copied.
                lock (agent_data_list_lock)
                {
                    return agent_data_list ?? new List<Agent_detail>();
                }
            }
            set
            {
                lock(agent_data_list_lock)
                {
                    agent_data_list = value;
                }
            }
        }

        public data_post_server ListQueueData
        {
            get
            {
                lock (queue_data_list_lock)
                {
                    return queue_data_list ?? new data_post_server();
                }
            }
            set
            {
                lock (queue_data_list_lock)
                {
                    queue_data_list = value;
                }
            }
        }
    }
}
