/*
 * Turns integer status codes from the fingerprint device, extraction, matching and licensing
 * layers into readable messages, and holds the data of one capture. The static constructor fills
 * the shared table once, before Errors is first used, and Resolve only reads it. Acquisition is a
 * plain holder for image bytes, size and quality.
 */
using System.Collections.Generic;

namespace SecugenApi
{
    public class Errors
    {
        /// <summary>
        /// Readonly fixes only the reference, so any code can still add or remove entries and
        /// change what Resolve returns.
        /// </summary>
        public static readonly Dictionary<int, string> error;

        static Errors()
        {
            // Codes fall in ranges: 0–7 general, 51–63 device, 101–106 extraction and matching,
            // 501–504 licensing.
            error = new Dictionary<int, string>();
            // Add throws on a repeated key, so a duplicated code would fail the static constructor
            // and make the whole class unusable.
            error.Add(0, "No error");
            error.Add(1, "SGFPM object creation failed");
            error.Add(2, "Function call failed");
            error.Add(3, "Invalid parameter used");
            error.Add(4, "Not used function");
            error.Add(5, "DLL loading failed");
            error.Add(6, "Device driver loading failed");
            error.Add(7, "Algorithm DLL loading failed");
            error.Add(51, "Cannot find driver sys file");
            error.Add(52, "Chip initialization failed");
            error.Add(53, "Image data lost");
            error.Add(54, "GetImageEx() timeout");
            error.Add(55, "Device not found");
            error.Add(56, "Driver file load failed");
            error.Add(57, "Wrong image");
            error.Add(58, "Lack of USB bandwidth");
            error.Add(59, "Device is already opened");
            error.Add(60, "Serial number does not exist");
            error.Add(61, "Unsupported device");
            error.Add(62, "Fake finger detected");
            error.Add(63, "Cannot initialize for fake detection");
            error.Add(101, "Inadequate number of minutiae");
            error.Add(102, "Wrong template type");
            error.Add(103, "Error in decoding template 1");
            error.Add(104, "Error in decoding template 2");
            error.Add(105, "Extraction failed");
            error.Add(106, "Matching failed");
            error.Add(501, "Cannot find license file");
            error.Add(502, "Invalid license key");
            error.Add(503, "Expired license key");
            error.Add(504, "Cannot write license (not used)");
        }

        public Errors()
        {
        }

        /// <summary>
        /// An unlisted code, such as 8 or -1, gets fixed Spanish fallback text instead of an
        /// exception.
        /// </summary>
        public static string Resolve(int errorCode)
        {
            string res;
            if (error.ContainsKey(errorCode))
            {
                res = error[errorCode];
            }
            else
            {
                res = "Error desconocido";
            }
            return res;
        }
    }

    /// <summary>
    /// Nothing is set on construction, so arrays stay null and numbers stay zero until the caller
    /// fills them.
    /// </summary>
    public class Acquisition
    {
        public int status;
        public byte[] raw;
        public byte[] wsq;
        public byte[] ansi;
        public int rawWidth;
        public int rawHeight;
        public int quality;

        public Acquisition()
        {
        }
    }
}
