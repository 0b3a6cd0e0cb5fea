namespace ComponenteLumidigm.Fingerprint
{
    /// <summary>
    /// One finished capture: the 24-bit image with its size, the WSQ copy (null when it could not
    /// be encoded) and the template written by the reader.
    /// </summary>
    class CaptureResult
    {
        public CaptureResult(byte[] image, uint width, uint height, byte[] wsq, byte[] template)
        {
            Image = image;
            Width = width;
            Height = height;
            Wsq = wsq;
            Template = template;
        }

        public byte[] Image { get; }

        public uint Width { get; }

        public uint Height { get; }

        public byte[] Wsq { get; }

        public byte[] Template { get; }
    }
}
