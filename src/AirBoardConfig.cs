/*
 * Holds the settings that App.OnStartup reads from config.json with Json.NET. Each public field is
 * filled from the JSON key of the same name, and any key the file leaves out keeps the initial
 * value shown here. In the shown code only Customer is read, by MainWindow, to pick the update
 * server.
 */
using System.Collections.Generic;

namespace RemoteUpdate
{
    public enum ABDeviceTouchType
    {
        Laptop,
        TouchTV,
        LaptopFullScreen
    }

    /// <summary>
    /// One entry of the HCDVR list; ChannelID stays 0 when the entry has no ChannelID key.
    /// </summary>
    public class HCDVRData
    {
        public string TargetAddress;
        public string UserName;
        public string Password;
        public int ChannelID = 0;
    }

    public class AirBoardConfig
    {
        public bool CanWriteOnBackground = false;
        public bool Dictation;
        public string LDAPServer;
        public string BigScreenIP;
        public bool SmallScreen;
        public bool OneDesktop;
        public string AirBoardServerAddress;
        public bool Networking;
        public string WebDavServerAddress;
        public string ShowType;
        public string DeivceType;
        public string TouchType;
        public string AirBoardScreenShareServerAddress;
        public string AirBoardVideoSystemServerAddress;
        public int CameraIndex;
        public int MicIndex;
        public int SpeakerIndex;
        public int IDLength;
        public string Customer;
        public string PublicKey;
        public int VideoRate = 0;
        public int BoardStyle;
        private int _soundCardDelay = int.MinValue;
        public bool voiceOn = true;
        public bool newVideoOn = true;
        public bool videoOn = false;
        public bool LyncMode = false;
        public bool cameraDefaultClose = true;
        public bool micDefaultClose;
        public bool showStanders = false;
        public bool showCameraMax = false;
        /// <summary>
        /// Json.NET fills this enum from either the member name or its integer value.
        /// </summary>
        public ABDeviceTouchType touchType = ABDeviceTouchType.Laptop;
        public List<HCDVRData> HCDVR = new List<HCDVRData>();
        public int ampVoice = 0;
        public bool LastSpeakerMute = false;
        public float LastSpeakerVolume = 0.5f;
        public string Manufacture = "";
        public string Model = "";
    }
}
