/*
 * Runs one capture per finger file in turn. Before each capture it points LUMI_STUB_FINGER at that
 * file and builds a new ConsoleReaderEvent and ReaderManager, so Init sees the reader as the file
 * describes it. Main then blocks on the event's Finished handle until Finish is called. It keeps
 * the result only when Success has set it. The templates are matched only after all captures,
 * through the manager created last.
 */
using ComponenteLumidigm.Fingerprint;
using ComponenteLumidigm.sdk;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Example
{
    /// <summary>
    /// Places each finger PGM named on the command line on the stand-in reader, captures it
    /// through ReaderManager and matches the first capture's template with each other's. With no
    /// argument it captures once with the reader as LUMI_STUB_FINGER leaves it.
    /// </summary>
    class Program
    {
        class ConsoleReaderEvent : ReaderEvent
        {
            /// <summary>
            /// Starts unset. A new one is made for each capture because Main builds a new
            /// ConsoleReaderEvent for each finger.
            /// </summary>
            public readonly ManualResetEvent Finished = new ManualResetEvent(false);
            public CaptureResult Result;
            /// <summary>
            /// Counts the frames that arrive with isBlack set, which this class treats as previews;
            /// Finish prints the count.
            /// </summary>
            private int previews;

            public void Success(CaptureResult captureResult)
            {
                // Stays null when the capture fails, which is how Main tells a failed capture from
                // a finished one.
                Result = captureResult;
                Console.WriteLine("Captura: imagen " + captureResult.Width + "x" + captureResult.Height
                    + " (" + captureResult.Image.Length + " bytes), plantilla " + captureResult.Template.Length
                    + " bytes, WSQ " + (captureResult.Wsq == null ? "ninguno" : captureResult.Wsq.Length + " bytes"));
            }

            public void Failed(string message, int statusCode)
            {
                Console.WriteLine("Fallo: " + message + " (código " + statusCode + ")");
            }

            public void SetImage(ref byte[] image, uint width, uint height, int pdStatus, bool isBlack)
            {
                if (isBlack)
                {
                    previews++;
                }
                else
                {
                    Console.WriteLine("Imagen final " + width + "x" + height);
                }
            }

            public void Finish(bool isCancelled)
            {
                Console.WriteLine("Fin de captura tras " + previews + " vistas previas, cancelada: " + isCancelled);
                // Releases Main's WaitOne. It is set after the message, so that line is printed
                // before the next capture starts.
                Finished.Set();
            }
        }

        static void Main(string[] args)
        {
            // With no argument the current value is reused, so a single pass runs; if the variable
            // is unset, that pass gets null.
            string[] fingers = args.Length > 0 ? args : new[] { Environment.GetEnvironmentVariable(LumiSDKWrapper.FingerVariable) };
            List<CaptureResult> captures = new List<CaptureResult>();
            ReaderManager readerManager = null;
            foreach (string finger in fingers)
            {
                Console.WriteLine("Dedo en el lector: " + (finger ?? "ninguno, sin lector"));
                Environment.SetEnvironmentVariable(LumiSDKWrapper.FingerVariable, finger);
                ConsoleReaderEvent readerEvent = new ConsoleReaderEvent();
                readerManager = new ReaderManager(readerEvent);
                try
                {
                    readerManager.Init();
                }
                catch (ReaderException e)
                {
                    Console.WriteLine("Init: " + e.Message + " (código " + e.StatusCode + ")");
                    // Skips StartCapture, but readerManager still refers to this manager, and it
                    // is the one used for Match below.
                    continue;
                }
                readerManager.StartCapture();
                readerEvent.Finished.WaitOne();
                if (readerEvent.Result != null)
                {
                    captures.Add(readerEvent.Result);
                }
            }
            // Starts at 1 so the first capture is compared with each later one; with fewer than
            // two captures nothing is matched.
            for (int i = 1; i < captures.Count; i++)
            {
                Console.WriteLine("Captura 1 frente a captura " + (i + 1) + ": "
                    + (readerManager.Match(captures[0].Template, captures[i].Template) ? "coinciden" : "no coinciden"));
            }
        }
    }
}
