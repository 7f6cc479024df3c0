/*
 * Sets a 10-second timeout, 10000 milliseconds, on each request this client creates.
 */
using System;
using System.Net;

namespace RemoteUpdate
{
    class WebClientExtend : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null) request.Timeout = 10000;
            return request;
        }
    }

    class WebDownload : WebClient
    {
    }
}
