using System;

namespace TaldeNo.BI
{
    /// <summary>
    /// An event update from the analytics service; type "AppItem" carries a UTF-8 JSON payload.
    /// </summary>
    public class AppDealsEventArgs : EventArgs
    {
        public string type;
        public byte[] ByteEventUpdate;

        public AppDealsEventArgs(string type, byte[] byteEventUpdate)
        {
            this.type = type;
            ByteEventUpdate = byteEventUpdate;
        }
    }
}
