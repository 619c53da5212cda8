/*
 * Event arguments carrying a single IP address string; the constructor only calls the EventArgs
 * base.
 */
using System;

namespace ServiceApp.Core.Model
{
    public class ServiceBoxCollectionEventArgs : EventArgs
    {
        public ServiceBoxCollectionEventArgs() : base()
        {

        }

        public string IpAddress
        {
            get;set;
        }
       
    }
}
