// Stand-in for the reader vendor's interoperability wrapper (ComponenteLumidigm.sdk.LumiInOpAPIWrapper).
// No registry serves a WSQ encoder and one would outgrow its only caller, so encoding always
// answers a not-OK status and a capture carries no WSQ image, as ReaderManager allows.
using System;

namespace ComponenteLumidigm.sdk
{
    public static class LumiInOpAPIWrapper
    {
        public enum LumiStatus
        {
            LUMI_STATUS_OK,
            LUMI_STATUS_NOT_SUPPORTED
        }

        public static LumiStatus LumiWSQEncode(byte[] image, uint width, uint height, uint bitDepth, uint ppi, float compressionRatio, ref IntPtr wsqImage, ref uint imageSize)
        {
            return LumiStatus.LUMI_STATUS_NOT_SUPPORTED;
        }
    }
}
