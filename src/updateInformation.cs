/*
 * Describes the update server's JSON reply. JsonProperty maps the capitalized keys onto these
 * members. updateThread takes the first entry whose Vendor equals the local Customer and compares
 * its Major, Minor, Build and Revision with the local version. If the entry is newer, it downloads
 * File and checks the result against MD5.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RemoteUpdate
{
    public class remoteFileVersion
    {
        [JsonProperty("Vendor")]
        public string vendor
        {
            get;
            set;
        }

        [JsonProperty("Major")]
        public int major
        {
            get;
            set;
        }

        [JsonProperty("Minor")]
        public int minor
        {
            get;
            set;
        }

        [JsonProperty("Build")]
        public int buildNumber
        {
            get;
            set;
        }

        [JsonProperty("Revision")]
        public int revision
        {
            get;
            set;
        }

        [JsonProperty("File")]
        public string newFileName
        {
            get;
            set;
        }

        /// <summary>
        /// This value is compared ordinally with 32 lowercase hex characters, so an uppercase MD5
        /// value always fails the check.
        /// </summary>
        [JsonProperty("MD5")]
        public string md5Code
        {
            get;
            set;
        }
    }

    public class updateInfo
    {
        [JsonProperty("jsonVer")]
        public int jsonVersion
        {
            get
            ;
            set
            ;
        }

        [JsonProperty("info")]
        public IList<remoteFileVersion> remoteFileVersion
        {
            get
            ;
            set
            ;
        }
    }
}
