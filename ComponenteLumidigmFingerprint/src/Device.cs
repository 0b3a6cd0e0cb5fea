using static ComponenteLumidigm.sdk.LumiSDKWrapper;

namespace ComponenteLumidigm.Fingerprint
{
    /// <summary>
    /// The reader opened by ReaderManager; a Handle of 0 means it is closed.
    /// </summary>
    class Device
    {
        public Device(uint handle, LUMI_DEVICE lumiDevice)
        {
            Handle = handle;
            LumiDevice = lumiDevice;
        }

        public uint Handle { get; set; }

        public LUMI_DEVICE LumiDevice { get; }
    }
}
