// Stand-in for the reader vendor's SDK wrapper (ComponenteLumidigm.sdk.LumiSDKWrapper) and the
// fingerprint reader it drives; neither can be had here. It holds only what ReaderManager calls.
// The finger on the reader is a binary 8-bit PGM (P5) whose path is in LUMI_STUB_FINGER: unset,
// no reader is connected; a path to no file, a reader with no finger on it. A capture fails once
// its handle has been closed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ComponenteLumidigm.sdk
{
    public static class LumiSDKWrapper
    {
        public const string FingerVariable = "LUMI_STUB_FINGER";

        private const int SensorWidth = 352;
        private const int SensorHeight = 544;
        private const int Resolution = 500;
        private const int FramePauseMillis = 50;
        private const int FingerFrames = 3;
        private const int TimeoutMillis = 3000;
        private const int CancelCode = -2;
        private const int TemplateCells = 16;

        private static uint lastHandle;
        private static readonly HashSet<uint> openHandles = new HashSet<uint>();
        private static IntPtr presenceCallback = IntPtr.Zero;
        private static LUMI_PROCESSING_MODE processingMode;

        public enum LumiStatus
        {
            LUMI_STATUS_OK,
            LUMI_STATUS_ERROR_TIMEOUT,
            LUMI_STATUS_CANCELLED_BY_USER,
            LUMI_STATUS_ERROR_INVALID_TEMPLATE,
            LUMI_STATUS_ERROR_INVALID_HANDLE
        }

        public enum LUMI_PRES_DET_MODE
        {
            LUMI_PRES_DET_MODE_PROCESS_IMAGES,
            LUMI_PRES_DET_MODE_JUST_RELAY
        }

        public enum LUMI_OPTIONS
        {
            LUMI_OPTION_SET_PRESENCE_DET_CALLBACK
        }

        public struct LUMI_DEVICE
        {
            public uint hDevHandle;
        }

        public struct LUMI_DEVICE_CAPS
        {
            public uint bCaptureImage;
            public uint bExtract;
            public uint bMatch;
            public uint bIdentify;
            public uint bSpoof;
            public uint eTemplate;
            public uint eTransInfo;
            public uint m_nWidth;
            public uint m_nHeight;
            public uint m_nDPI;
            public uint m_nImageFormat;
            public uint eProcessLocation;
        }

        public struct LUMI_PROCESSING_MODE
        {
            public uint bExtract;
            public uint bLatent;
            public uint bSpoof;
        }

        /// <summary>
        /// Receives each 24-bit frame; status is 1 while a finger is on the reader, else 0.
        /// Returning -2 cancels the capture.
        /// </summary>
        public delegate int LumiPresenceDetectCallbackDelegate(IntPtr pImage, int width, int height, uint status);

        public delegate void LumiPreviewCallbackDelegate(IntPtr pImage, int width, int height, int imgNum);

        public static LumiStatus LumiQueryNumberDevices(ref uint numDevices, StringBuilder inOpVersion)
        {
            numDevices = Environment.GetEnvironmentVariable(FingerVariable) == null ? 0u : 1u;
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiQueryDevice(uint deviceIndex, ref LUMI_DEVICE device)
        {
            device.hDevHandle = deviceIndex + 1;
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiInit(uint hDevHandle, ref uint handle)
        {
            handle = ++lastHandle;
            lock (openHandles)
            {
                openHandles.Add(handle);
            }
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiGetDeviceCaps(uint handle, ref LUMI_DEVICE_CAPS caps)
        {
            uint resolution = 0, size = 0;
            caps.bCaptureImage = 1;
            caps.bExtract = 1;
            caps.bMatch = 1;
            return LumiGetImageParams(handle, ref caps.m_nWidth, ref caps.m_nHeight, ref resolution, ref size);
        }

        public static LumiStatus SetPresenceDetectionMode(uint handle, LUMI_PRES_DET_MODE mode)
        {
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus GetProcessingMode(uint handle, ref LUMI_PROCESSING_MODE mode)
        {
            mode = processingMode;
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus SetProcessingMode(uint handle, LUMI_PROCESSING_MODE mode)
        {
            processingMode = mode;
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiSetOption(uint handle, LUMI_OPTIONS option, IntPtr value, uint size)
        {
            presenceCallback = value;
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiGetImageParams(uint handle, ref uint width, ref uint height, ref uint resolution, ref uint size)
        {
            int fingerWidth, fingerHeight;
            ReadFinger(out fingerWidth, out fingerHeight);
            width = (uint)fingerWidth;
            height = (uint)fingerHeight;
            resolution = Resolution;
            size = width * height;
            return LumiStatus.LUMI_STATUS_OK;
        }

        /// <summary>
        /// Sends a frame through the presence callback every FramePauseMillis until a finger has
        /// been on the reader for FingerFrames frames, then copies its grey pixels into snapshot
        /// and its template into template.
        /// </summary>
        public static LumiStatus LumiCaptureEx(uint handle, byte[] snapshot, byte[] template, ref uint decision, ref int capStatus, byte[] extra)
        {
            LumiPresenceDetectCallbackDelegate callback = presenceCallback == IntPtr.Zero ? null
                : Marshal.GetDelegateForFunctionPointer<LumiPresenceDetectCallbackDelegate>(presenceCallback);
            Stopwatch clock = Stopwatch.StartNew();
            int framesWithFinger = 0;
            while (true)
            {
                lock (openHandles)
                {
                    if (!openHandles.Contains(handle))
                    {
                        return LumiStatus.LUMI_STATUS_ERROR_INVALID_HANDLE;
                    }
                }
                int width, height;
                byte[] finger = ReadFinger(out width, out height);
                if (callback != null && SendFrame(callback, finger, width, height) == CancelCode)
                {
                    return LumiStatus.LUMI_STATUS_CANCELLED_BY_USER;
                }
                if (finger != null && ++framesWithFinger == FingerFrames)
                {
                    Array.Copy(finger, snapshot, Math.Min(finger.Length, snapshot.Length));
                    WriteTemplate(finger, width, height, template);
                    return LumiStatus.LUMI_STATUS_OK;
                }
                if (clock.ElapsedMilliseconds > TimeoutMillis)
                {
                    return LumiStatus.LUMI_STATUS_ERROR_TIMEOUT;
                }
                Thread.Sleep(FramePauseMillis);
            }
        }

        /// <summary>
        /// The score is the agreement of the two ridge orientation fields, weighted by how clear
        /// the ridges are in each cell: 100000 for the same orientations, 0 for none in common.
        /// </summary>
        public static LumiStatus LumiMatch(uint handle, byte[] probe, ref uint probeLength, byte[] candidate, ref uint candidateLength, ref uint decision, ref int matchStatus)
        {
            int cells = TemplateCells * TemplateCells;
            if (probeLength < 2 * cells || candidateLength < 2 * cells)
            {
                return LumiStatus.LUMI_STATUS_ERROR_INVALID_TEMPLATE;
            }
            double agreement = 0, weights = 0;
            for (int cell = 0; cell < cells; cell++)
            {
                double weight = Math.Min(probe[2 * cell + 1], candidate[2 * cell + 1]);
                double difference = (probe[2 * cell] - candidate[2 * cell]) * Math.PI / 255;
                agreement += weight * Math.Cos(2 * difference);
                weights += weight;
            }
            decision = weights == 0 ? 0 : (uint)(Math.Max(0, agreement / weights) * 100000);
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiClose(uint handle)
        {
            lock (openHandles)
            {
                openHandles.Remove(handle);
            }
            return LumiStatus.LUMI_STATUS_OK;
        }

        public static LumiStatus LumiExit()
        {
            presenceCallback = IntPtr.Zero;
            return LumiStatus.LUMI_STATUS_OK;
        }

        /// <summary>
        /// The finger on the reader, or null with the sensor's size when there is none.
        /// </summary>
        private static byte[] ReadFinger(out int width, out int height)
        {
            string path = Environment.GetEnvironmentVariable(FingerVariable);
            width = SensorWidth;
            height = SensorHeight;
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            byte[] data = File.ReadAllBytes(path);
            int position = 0;
            string[] header = new string[4];
            for (int i = 0; i < header.Length; i++)
            {
                while (char.IsWhiteSpace((char)data[position]) || data[position] == '#')
                {
                    if (data[position] == '#')
                    {
                        while (data[position] != '\n')
                        {
                            position++;
                        }
                    }
                    position++;
                }
                int start = position;
                while (!char.IsWhiteSpace((char)data[position]))
                {
                    position++;
                }
                header[i] = Encoding.ASCII.GetString(data, start, position - start);
            }
            if (header[0] != "P5" || int.Parse(header[3]) > 255)
            {
                throw new InvalidDataException(path + " is not an 8-bit binary PGM image");
            }
            width = int.Parse(header[1]);
            height = int.Parse(header[2]);
            byte[] pixels = new byte[width * height];
            Array.Copy(data, position + 1, pixels, 0, pixels.Length);
            return pixels;
        }

        private static int SendFrame(LumiPresenceDetectCallbackDelegate callback, byte[] finger, int width, int height)
        {
            byte[] frame = new byte[width * height * 3];
            for (int i = 0; finger != null && i < frame.Length; i++)
            {
                frame[i] = finger[i / 3];
            }
            IntPtr pImage = Marshal.AllocHGlobal(frame.Length);
            try
            {
                Marshal.Copy(frame, 0, pImage, frame.Length);
                return callback(pImage, width, height, finger == null ? 0u : 1u);
            }
            finally
            {
                Marshal.FreeHGlobal(pImage);
            }
        }

        /// <summary>
        /// Two bytes a cell of a TemplateCells by TemplateCells grid: the ridge orientation
        /// (0 to 255 for 0 to pi) and its coherence (0 to 255).
        /// </summary>
        private static void WriteTemplate(byte[] pixels, int width, int height, byte[] template)
        {
            int cells = TemplateCells * TemplateCells;
            double[] gxx = new double[cells], gyy = new double[cells], gxy = new double[cells];
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    double gx = pixels[y * width + x + 1] - pixels[y * width + x - 1];
                    double gy = pixels[(y + 1) * width + x] - pixels[(y - 1) * width + x];
                    int cell = y * TemplateCells / height * TemplateCells + x * TemplateCells / width;
                    gxx[cell] += gx * gx;
                    gyy[cell] += gy * gy;
                    gxy[cell] += gx * gy;
                }
            }
            for (int cell = 0; cell < cells; cell++)
            {
                double angle = 0.5 * Math.Atan2(2 * gxy[cell], gxx[cell] - gyy[cell]) + Math.PI / 2;
                double energy = gxx[cell] + gyy[cell];
                double coherence = energy == 0 ? 0
                    : Math.Sqrt(Math.Pow(gxx[cell] - gyy[cell], 2) + 4 * gxy[cell] * gxy[cell]) / energy;
                template[2 * cell] = (byte)Math.Round(angle * 255 / Math.PI);
                template[2 * cell + 1] = (byte)Math.Round(coherence * 255);
            }
        }
    }
}
