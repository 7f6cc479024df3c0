using System;
using System.Net;

namespace RemoteUpdate
{
    class WebClientExtend : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var writeableClient = base.GetWebRequest(address);
            if (writeableClient != null) writeableClient.Timeout = 10000;
            return writeableClient;
        }
    }

    class WebDownload : WebClient
    {
    }
}
