/*
 * Tracks the local time of the latest change, set at construction and on each UpdateLastChange
 * call.
 */
using System;


namespace MailClient.Interop
{
    public class MonitoringHandler : MarshalByRefObject
    {
		public DateTime LastChange { get; set; }
        
        public MonitoringHandler()
        {
			UpdateLastChange();
        }
        public void UpdateLastChange() => LastChange = DateTime.Now;
	
    }
}
