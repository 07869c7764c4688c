/*
 * Holds the latest status message, which starts as "Ready", and raises UpdateSCDStatus after each
 * change so that subscribers can read StatusMessage.
 */
using System;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// Status of a running SCD process; raises UpdateSCDStatus on every change.
    /// </summary>
    public class CSCDStatus
    {
        private string statusMessage;

        public event EventHandler UpdateSCDStatus;

        public CSCDStatus()
        {
            this.statusMessage = "Ready";
        }

        public string StatusMessage
        {
            get { return this.statusMessage; }
        }

        public void UpdateStatus(string statusMessage)
        {
            this.statusMessage = statusMessage;
            // With no subscribers the event is null, so the message is stored without raising it.
            if (null != UpdateSCDStatus)
            {
                UpdateSCDStatus(this, EventArgs.Empty);
            }
        }
    }
}
