/*
 * Defines the callbacks a reader uses to report a capture's outcome, the preview or final images,
 * and its end.
 */
namespace ComponenteLumidigm.Fingerprint
{
    interface ReaderEvent
    {
        void Success(CaptureResult captureResult);

        void Failed(string message, int statusCode);

        void SetImage(ref byte[] image, uint width, uint height, int pdStatus, bool isBlack);

        void Finish(bool isCancelled);

    }
}
