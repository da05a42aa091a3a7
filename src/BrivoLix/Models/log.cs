/*
 * Timestamped text entry; the constructor sets date_created to local now again, replacing the
 * initializer's value.
 */
using System;

namespace BrivoLix.Models
{
    public class log
    {
        public DateTime date_created { get; set; } = DateTime.Now;
        public string text { get; set; }
        public log (string text)
        {
            date_created = DateTime.Now;
            this.text = text;
        }
    }
}
