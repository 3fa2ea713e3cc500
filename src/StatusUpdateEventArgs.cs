/*
 * Carries two byte counts that are fixed in the constructor and exposed read-only. No check
 * relates the two values, so callers must keep got within total themselves.
 */
using System;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// Event that represents changes in status of a download operation.
    /// </summary>
    public class StatusUpdateEventArgs : EventArgs
    {
        private readonly int bytesGot;
        private readonly int bytesTotal;

        public StatusUpdateEventArgs(int got, int total)
        {
            this.bytesGot = got;
            this.bytesTotal = total;
        }

        public int BytesGot
        {
            get
            {
                return this.bytesGot;
            }
        }

        public int BytesTotal
        {
            get
            {
                return this.bytesTotal;
            }
        }
    }
}
