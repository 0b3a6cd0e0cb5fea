/*
 * Drives one Lumidigm fingerprint reader through the SDK wrappers. StartCapture runs open,
 * configure and capture on a dedicated thread, and reports back through the ReaderEvent given to
 * the constructor. While LumiCaptureEx blocks, the SDK calls PresenceDetectionCallback, which
 * forwards live frames when preview is on and returns the cancel code once CancelCapture has set
 * the shared isCancelled flag. Each capture raises Success or Failed, then closes the device and
 * raises Finish, in that order. Match reuses or opens the same device, compares two templates and
 * closes it again after a successful comparison.
 */
using ComponenteLumidigm.sdk;
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static ComponenteLumidigm.sdk.LumiSDKWrapper;

namespace ComponenteLumidigm.Fingerprint
{
    class ReaderManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ReaderManager));
        private static readonly string readerThreadName = "lumidigmreaderthread";

        /// <summary>
        /// These are the values PresenceDetectionCallback hands back to the SDK for each frame: the
        /// cancel code once isCancelled is set, the OK code otherwise.
        /// </summary>
        private static readonly int LUMIDIGM_CAPTURE_CANCEL_CODE = -2;
        private static readonly int LUMIDIGM_CAPTURE_OK_CODE = 0;

        private bool _procModeLatent = false;
        private bool _procModeSpoof = true;
        /// <summary>
        /// Only Match reads this, and the decision must be strictly above it, so a decision of
        /// 25000 gives false and 25001 gives true.
        /// </summary>
        private int _thresholdScore = 25000;
        private bool _presenceDetectionMode = true;
        private bool _showPreview = true;

        /// <summary>
        /// CancelCapture writes this from the caller's thread, and the capture thread reads it in
        /// PresenceDetectionCallback and again when it raises Finish.
        /// </summary>
        private bool isCancelled;

        /// <summary>
        /// This stays null until the first open. A Handle of 0 marks the device as closed, which
        /// IsDeviceOpened and CloseDevice both rely on.
        /// </summary>
        private Device device;
        private ReaderEvent readerEvent;

        /// <summary>
        /// The delegates are held in fields so they stay referenced while unmanaged code holds the
        /// function pointer taken from them. A collected delegate would leave the SDK calling into
        /// freed memory.
        /// </summary>
        LumiPresenceDetectCallbackDelegate presenceDetectCallback;
        LumiPreviewCallbackDelegate previewCallback;
        Thread readerThread;

        /// <summary>
        /// Builds both callback delegates once, so every capture registers the same instances.
        /// </summary>
        public ReaderManager(ReaderEvent readerEvent)
        {
            this.readerEvent = readerEvent;

            presenceDetectCallback = new LumiPresenceDetectCallbackDelegate(PresenceDetectionCallback);
            previewCallback = new LumiPreviewCallbackDelegate(PreviewCallback);
        }

        public void StartCapture()
        {
            // Reset before the thread starts, so a cancel issued right after this call is kept.
            isCancelled = false;
            // Each call creates a new thread and replaces readerThread, so CancelCapture only ever
            // joins the latest capture.
            readerThread = new Thread(RunFingerprintCapture);
            readerThread.Name = readerThreadName;
            readerThread.Start();
        }

        /// <summary>
        /// This is the capture thread body. It reuses a device that is still open and otherwise
        /// opens one. A ReaderException passes its own message and status to Failed, while any
        /// other exception is reported as UNEXPECTED_ERROR.
        /// </summary>
        private void RunFingerprintCapture()
        {
            logger.Info("Inicialización de captura biométrica");

            try
            {
                if (!IsDeviceOpened())
                {
                    device = OpenDevice();
                }

                ConfigureFingerprint(device.Handle);

                CaptureResult captureResult = CaptureFingerprint(device.Handle);

                readerEvent.Success(captureResult);
            }
            catch (ReaderException e)
            {
                logger.Error("Excepción al intentar leer huella. Mensaje interno " + e.InternalMessage, e);
                readerEvent.Failed(e.Message, e.StatusCode);
            }
            catch (Exception e)
            {
                logger.Error("Excepción inesperada al intentar leer huella", e);
                readerEvent.Failed(e.Message, (int)ReaderException.Code.UNEXPECTED_ERROR);
            }

            // Runs after success and after any exception.
            CloseDevice();
            // Finish comes after the close, so listeners see the device already released. It takes
            // isCancelled as it stands at that moment, so a cancel that arrived during the capture
            // is reported.
            FinishCapture(device, isCancelled);
        }

        public void CancelCapture()
        {
            //Normalmente este método se llama desde otro hilo distinto al de captura,
            //de forma que establecemos la propiedad isCancelled a true, ya que esta es
            //comprobada por el hilo de captura en el método PresenceDetectionCallback
            isCancelled = true;

            //Si el dispositivo sigue abierto sin ningún hilo de captura en marcha, se cierra
            //para no dejarlo bloqueado; mientras el hilo captura, es él quien lo cierra al terminar
            if (IsDeviceOpened() && !readerThread.IsAlive)
            {
                CloseDevice();
            }
            // Join blocks the caller until the capture thread has raised Finish. It must therefore
            // not be called from the capture thread itself, for example inside a ReaderEvent
            // handler, because that thread would wait on itself.
            readerThread.Join();
        }

        /// <summary>
        /// This is registered as the SDK's presence-detection callback and runs on the capture
        /// thread during LumiCaptureEx. The SDK status is passed to SetImage unchanged, with the
        /// last flag true to mark a live frame.
        /// </summary>
        public int PresenceDetectionCallback(IntPtr pImage, int width, int height, uint status)
        {
            if (_showPreview)
            {
                // Assumes 3 bytes per pixel, so a 4x2 frame copies 24 bytes into a fresh array on
                // every call.
                int lenght = width * height * 3;
                byte[] resultPointerImage = new byte[lenght];
                Marshal.Copy(pImage, resultPointerImage, 0, lenght);
                logger.Debug("calling SetImage width status " + status);
                readerEvent.SetImage(ref resultPointerImage, (uint)width, (uint)height, (int)status, true);
            }
            // The flag is checked on every frame, so a cancel takes effect at the next frame the
            // SDK delivers.
            if (isCancelled)
            {
                return LUMIDIGM_CAPTURE_CANCEL_CODE;
            }
            else
            {
                return LUMIDIGM_CAPTURE_OK_CODE;
            }
        }

        /// <summary>
        /// Copies a frame the same way as the presence callback, but always reports status 0.
        /// </summary>
        public void PreviewCallback(IntPtr pImage, int width, int height, int imgNum)
        {
            int lenght = width * height * 3;
            byte[] resultPointerImage = new byte[lenght];
            Marshal.Copy(pImage, resultPointerImage, 0, lenght);
            logger.Debug("imgNum " + imgNum);
            readerEvent.SetImage(ref resultPointerImage, (uint)width, (uint)height, 0, true);
        }
 
        /// <summary>
        /// Expands a 1-byte-per-pixel grey image to 24bpp by writing each byte three times. For
        /// example, [10, 200] becomes [10,10,10,200,200,200]. The target must be at least three
        /// times the source length or the loop overruns it.
        /// </summary>
        public static void ConvertRawImageTo24bpp(byte[] snapshot, byte[] snapshot24bpp)
        {
            int x = 0;

            for (int z = 0; z < snapshot.Length; z++)
            {
                for (int i = 1; i <= 3; i++)
                {
                    snapshot24bpp[x] = snapshot[z];
                    x++;
                }
            }
        }

        /// <summary>
        /// Lets a caller open the device before any capture, so missing native libraries surface
        /// early as DLL_NOT_FOUND. It does nothing if the device is already open, and other
        /// ReaderExceptions from OpenDevice propagate unchanged.
        /// </summary>
        public void Init()
        {
            if (!IsDeviceOpened())
            {
                try
                {
                    device = OpenDevice();
                }
                catch (DllNotFoundException ex)
                {
                    logger.Error("No se pueden cargar las dependencias del lector lumidigm ", ex);
                    throw new ReaderException("Dependencias de lector no encontrados", "Lumidigm dll not found", ReaderException.Code.DLL_NOT_FOUND, ex);
                }
            }
        }

        /// <summary>
        /// Counts the devices, queries one and initialises it. Each non-OK status becomes a
        /// ReaderException with its own code, and a count of zero is reported separately as
        /// NO_DEVICES_FOUND.
        /// </summary>
        private Device OpenDevice()
        {
            logger.Info("Inicializando dispositivo para captura");
            StringBuilder inOpVersion = new StringBuilder("");
            uint numDevices = 0;

            LumiStatus status = LumiQueryNumberDevices(ref numDevices, inOpVersion);
            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Dispositivos biométricos no listados",
                    "LumiQueryNumberDevices status=" + status,
                    ReaderException.Code.ERROR_LUMI_QUERY_NUMBER_DEVICES);
            }

            if (numDevices == 0)
            {
                throw new ReaderException("Ningún dispositivo biométrico conectado",
                    "LumiQueryNumberDevices numDevices=0",
                    ReaderException.Code.NO_DEVICES_FOUND);
            }

            LUMI_DEVICE lumiDev = new LUMI_DEVICE();

            // Always uses the first device, index 0, even when several are connected.
            status = LumiQueryDevice(0, ref lumiDev);
            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Dispositivo biométrico no accesible",
                    "LumiQueryDevice status=" + status,
                    ReaderException.Code.ERROR_LUMI_QUERY_DEVICE);
            }

            uint lumiHandle = 0;
            // The handle LumiInit returns is the one every later configure, capture, match and
            // close call uses.
            status = LumiInit(lumiDev.hDevHandle, ref lumiHandle);
            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Dispositivo biométrico no inicializado",
                    "LumiInit status=" + status,
                    ReaderException.Code.ERROR_LUMI_INIT);
            }
            logger.Info("Dispositivo inicializado correctamente");

            return new Device(lumiHandle, lumiDev);
        }

        private void ConfigureFingerprint(uint lumiHandle)
        {
            logger.Info("Configurando dispositivo para captura");

            LumiStatus status;
            LUMI_DEVICE_CAPS lumiCaps = new LUMI_DEVICE_CAPS();

            // The capabilities are only logged; nothing in them changes the configuration steps
            // that follow.
            status = LumiGetDeviceCaps(lumiHandle, ref lumiCaps);
            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("LumiGetDeviceCaps",
                    "LumiGetDeviceCaps status=" + status,
                    ReaderException.Code.ERROR_LUMI_GET_DEVICE_CAPS);
            }
            logger.Info("bCaptureImage " + lumiCaps.bCaptureImage +
                     ", bExtract " + lumiCaps.bExtract +
                     ", bMatch " + lumiCaps.bMatch +
                     ", bIdentify " + lumiCaps.bIdentify +
                     ", bSpoof " + lumiCaps.bSpoof +
                     ", eTemplate " + lumiCaps.eTemplate +
                     ", eTransInfo " + lumiCaps.eTransInfo +
                     ", m_nWidth " + lumiCaps.m_nWidth +
                     ", m_nHeight " + lumiCaps.m_nHeight +
                     ", m_nDPI " + lumiCaps.m_nDPI +
                     ", m_nImageFormat " + lumiCaps.m_nImageFormat +
                     ", eProcessLocation " + lumiCaps.eProcessLocation);

            // When presence detection mode is true it selects PROCESS_IMAGES; otherwise it selects
            // JUST_RELAY.
            LUMI_PRES_DET_MODE lumiPresenceDetectionMode = _presenceDetectionMode ? LUMI_PRES_DET_MODE.LUMI_PRES_DET_MODE_PROCESS_IMAGES :
                LUMI_PRES_DET_MODE.LUMI_PRES_DET_MODE_JUST_RELAY;
            logger.Info("SetPresenceDetectionMode " + lumiPresenceDetectionMode);

            status = SetPresenceDetectionMode(lumiHandle, lumiPresenceDetectionMode);
            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Dispositivo biométrico no configurado (SetPresenceDetectionMode)",
                    "SetPresenceDetectionMode status=" + status,
                    ReaderException.Code.ERROR_SET_PRESENCE_DETECTION_MODE);
            }

            LUMI_PROCESSING_MODE lumiProccesingMode = new LUMI_PROCESSING_MODE();

            // The current mode is read first, so any fields not set below keep the device's own
            // values when the struct is written back.
            status = GetProcessingMode(lumiHandle, ref lumiProccesingMode);

            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Dispositivo biométrico no configurado (GetProcessingMode)",
                    "GetProcessingMode status=" + status,
                    ReaderException.Code.ERROR_GET_PROCESSING_MODE);
            }

            // Extraction is always switched on; latent and spoof follow ProcModeLatent and
            // ProcModeSpoof, by default latent off and spoof on.
            lumiProccesingMode.bExtract = 1;
            lumiProccesingMode.bLatent = _procModeLatent ? 1u : 0u;
            lumiProccesingMode.bSpoof = _procModeSpoof ? 1u : 0u;

            logger.Info("SetProcessingMode bLatent "
                + lumiProccesingMode.bLatent);

            logger.Info("SetProcessingMode bSpoof "
                + lumiProccesingMode.bSpoof);

            status = SetProcessingMode(lumiHandle, lumiProccesingMode);

            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Dispositivo biométrico no configurado (SetProcessingMode)",
                    "SetProcessingMode status=" + status,
                    ReaderException.Code.ERROR_SET_PROCESSING_MODE);
            }

            logger.Info("Dispositivo configurado correctamente");
        }

        /// <summary>
        /// Registers the presence callback, sizes the buffers from the SDK's image parameters, and
        /// blocks in LumiCaptureEx. It then builds the 24bpp image, sends it to SetImage, and tries
        /// a WSQ encoding of the raw snapshot.
        /// </summary>
        private CaptureResult CaptureFingerprint(uint lumiHandle)
        {
            logger.Info("Realizando captura biométrica");
            System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();
            long millis;
            LumiStatus status;
            // Use delegates to register callback function
            IntPtr presenceDetectCallbackPtr = Marshal.GetFunctionPointerForDelegate(presenceDetectCallback);

            // The option's data is a function pointer, so the pointer size is passed as its
            // length.
            status = LumiSetOption(lumiHandle, LUMI_OPTIONS.LUMI_OPTION_SET_PRESENCE_DET_CALLBACK, presenceDetectCallbackPtr,
                (uint)IntPtr.Size);

            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Captura de biometrías no realizada (Set_presence_det_callback)",
                    "LumiSetOption PRESENCE_DET_CALLBACK status=" + status,
                    ReaderException.Code.ERROR_LUMI_SET_OPTION);
            }

            uint width = 0, height = 0, resolution = 0;
            uint cbSize = 0;

            //Preparación de variables para almacenar el resultado de la captura
            status = LumiGetImageParams(lumiHandle, ref width, ref height, ref resolution, ref cbSize);

            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Captura de biometrías no realizada (LumiGetImageParams)",
                    "LumiGetImageParams status=" + status,
                    ReaderException.Code.ERROR_LUMI_GET_IMAGE_PARAMS);
            }

            // With a 640x480 sensor, for example, the snapshot takes 307200 bytes (one per pixel)
            // and the 24bpp image 921600 bytes.
            byte[] image = new byte[width * height * 3];
            byte[] snapshot = new byte[width * height];
            // The template buffer has a fixed length of 5000 bytes, and the result carries the
            // whole array as it is.
            byte[] template = new byte[5000];
            uint decision = 0;
            int capStatus = 0;

            millis = stopWatch.ElapsedMilliseconds;
            logger.Info("Llamada a LumiCapture " + (stopWatch.ElapsedMilliseconds - millis) + " millis");

            // This blocks until the capture ends, and PresenceDetectionCallback is called on this
            // thread in the meantime.
            status = LumiCaptureEx(lumiHandle, snapshot, template, ref decision, ref capStatus, null);

            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                // Timeout and cancelled-by-user get their own codes, so callers can tell them
                // apart from other capture failures.
                if (status == LumiStatus.LUMI_STATUS_ERROR_TIMEOUT)
                {
                    throw new ReaderException("Tiempo de espera agotado para captura de biometrías",
                        "LumiCapture status=" + status,
                        ReaderException.Code.LUMI_STATUS_ERROR_TIMEOUT);
                }
                else if (status == LumiStatus.LUMI_STATUS_CANCELLED_BY_USER)
                {
                    throw new ReaderException("Captura de biometrías cancelada por usuario",
                        "LumiCapture status=" + status,
                        ReaderException.Code.LUMI_STATUS_CANCELLED_BY_USER);
                }
                else
                {
                    throw new ReaderException("Captura de biometrías no realizada (LumiCaptureEx)",
                        "LumiCapture status=" + status,
                        ReaderException.Code.ERROR_LUMI_CAPTURE_EX);
                }
            }
            millis = stopWatch.ElapsedMilliseconds;
            ConvertRawImageTo24bpp(snapshot, image);
            logger.Info("Llamada a ConvertRawImageTo24bpp " + (stopWatch.ElapsedMilliseconds - millis) + " millis");

            millis = stopWatch.ElapsedMilliseconds;
            // The last argument is false to mark this as the final captured image rather than a
            // live frame.
            readerEvent.SetImage(ref image, width, height, 0, false);
            logger.Info("Llamada a SetImage " + (stopWatch.ElapsedMilliseconds - millis) + " millis");

            logger.Info("Captura biométrica realizada, tiempo tomado "+stopWatch.ElapsedMilliseconds+" millis");
            stopWatch.Stop();

            float compressionRatio = 10;
            uint bitDepth = 8;
            uint ppi = 500;
            IntPtr wsqImage = IntPtr.Zero;
            uint imageSize = 0;

            // The encoding works from the raw 8-bit snapshot, not the expanded 24bpp image.
            LumiInOpAPIWrapper.LumiStatus statusWSQEncode = LumiInOpAPIWrapper.LumiWSQEncode(snapshot, width, height, bitDepth, ppi, compressionRatio, ref wsqImage, ref imageSize);
            byte[] wsqImageManaged = null;
            // A failed encoding does not throw; the result simply carries a null WSQ image.
            if (statusWSQEncode == LumiInOpAPIWrapper.LumiStatus.LUMI_STATUS_OK)
            {
                wsqImageManaged = new byte[imageSize];
                Marshal.Copy(wsqImage, wsqImageManaged, 0, (int)imageSize);
            }
            return new CaptureResult(image, width, height, wsqImageManaged, template);
        }

        private bool IsDeviceOpened()
        {
            return device != null && device.Handle != 0;
        }

        private void FinishCapture(Device device, bool isCancelled)
        {
            readerEvent.Finish(isCancelled);
        }

        /// <summary>
        /// Clears the handle after LumiClose, so a second call skips the close, while the Device
        /// object is kept. LumiExit runs on every call, even when no device was open.
        /// </summary>
        public void CloseDevice()
        {
            logger.Info("Cerrando dispositivo");
            if (device!=null && device.Handle != 0)
            {
                LumiClose(device.Handle);
                device.Handle = 0;
                logger.Info("Dispositivo cerrado correctamente");
            }
            LumiExit();
        }

        /// <summary>
        /// Opens the device if needed and closes it only after a successful LumiMatch. A non-OK
        /// status throws before the close, so the device is still open for the next call. Both
        /// lengths are passed by reference to the SDK.
        /// </summary>
        public bool Match(byte[] applicantTemplate, byte[] referenceTemplate)
        {
            logger.Info("Realizando comparación biométrica");

            if (!IsDeviceOpened())
            {
                device = OpenDevice();
            }

            uint decision = 0;
            int matchStatus = 0;
            uint applicantTemplateLength = (uint)applicantTemplate.Length;
            uint referenceTemplateLength = (uint)referenceTemplate.Length;

            LumiStatus status = LumiMatch(device.Handle, applicantTemplate, ref applicantTemplateLength,
                referenceTemplate, ref referenceTemplateLength, ref decision, ref matchStatus);

            if (status != LumiStatus.LUMI_STATUS_OK)
            {
                throw new ReaderException("Comparación de biometrías no realizada (LumiMatch)",
                    "LumiMatch status=" + status,
                    ReaderException.Code.ERROR_LUMI_MATCH);
            }

            CloseDevice();

            logger.Info("Comparación biométrica terminada correctamente");
            return decision > _thresholdScore;
        }

        /// <summary>
        /// The setters are write-only. The presence, latent and spoof settings apply at the next
        /// ConfigureFingerprint, that is, the next capture, while ShowPreview is read on every
        /// frame.
        /// </summary>
        public bool PresenceDetectionMode { set { _presenceDetectionMode = value; } }

        public bool ProcModeLatent { set { _procModeLatent = value; } }

        public bool ProcModeSpoof { set { _procModeSpoof = value; } }

        public bool ShowPreview { set { _showPreview = value; } }

    }
}
