/*
 * Checks that Json.NET fills the update-list type and the configuration type from literal JSON
 * text. Each test deserializes a string and asserts the members that come out, including members
 * whose names differ from their JSON keys, such as File to newFileName and MD5 to md5Code.
 */
using Newtonsoft.Json;
using Xunit;

namespace RemoteUpdate.Tests
{
    public class JsonReadingTests
    {
        [Fact]
        public void UpdateListFromServerFillsTheMembersThatUpdateThreadReads()
        {
            // The two entries have different vendors, so the assertions can tell their list
            // positions apart.
            var text = @"{""jsonVer"": 2, ""info"": [
                {""Vendor"": ""galreno"", ""Major"": 3, ""Minor"": 1, ""Build"": 7, ""Revision"": 12,
                 ""File"": ""http://localhost/galreno/setup.exe"", ""MD5"": ""0a1b2c3d4e5f60718293a4b5c6d7e8f9""},
                {""Vendor"": ""hf"", ""Major"": 2, ""Minor"": 0, ""Build"": 5, ""Revision"": 1,
                 ""File"": ""http://localhost/hf/setup.exe"", ""MD5"": ""ffeeddccbbaa99887766554433221100""}]}";

            var json = JsonConvert.DeserializeObject<updateInfo>(text);

            Assert.Equal(2, json.jsonVersion);
            Assert.Equal(2, json.remoteFileVersion.Count);
            // Only the first entry is checked in full. The second is checked by vendor alone,
            // which confirms the list keeps the JSON array order.
            var rfv = json.remoteFileVersion[0];
            Assert.Equal("galreno", rfv.vendor);
            Assert.Equal(3, rfv.major);
            Assert.Equal(1, rfv.minor);
            Assert.Equal(7, rfv.buildNumber);
            Assert.Equal(12, rfv.revision);
            Assert.Equal("http://localhost/galreno/setup.exe", rfv.newFileName);
            Assert.Equal("0a1b2c3d4e5f60718293a4b5c6d7e8f9", rfv.md5Code);
            Assert.Equal("hf", json.remoteFileVersion[1].vendor);
        }

        [Fact]
        public void ConfigFromTheMainProgramGivesItsCustomer()
        {
            // touchType arrives as the text TouchTV and is expected to become the matching
            // ABDeviceTouchType value. HCDVR arrives as an array whose first entry should hold
            // ChannelID 2.
            var text = @"{""Customer"": ""hf"", ""IDLength"": 6, ""voiceOn"": false, ""LastSpeakerVolume"": 0.8,
                ""touchType"": ""TouchTV"",
                ""HCDVR"": [{""TargetAddress"": ""localhost"", ""UserName"": ""admin"", ""Password"": ""pw"", ""ChannelID"": 2}]}";

            var config = JsonConvert.DeserializeObject<AirBoardConfig>(text);

            Assert.Equal("hf", config.Customer);
            Assert.Equal(ABDeviceTouchType.TouchTV, config.touchType);
            Assert.Equal(2, config.HCDVR[0].ChannelID);
        }
    }
}
