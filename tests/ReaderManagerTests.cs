/*
 * EventosGrabados records every ReaderEvent call, and Huella builds a striped grey image.
 * PonerDedo writes that image as a binary PGM to a new temporary file named in LUMI_STUB_FINGER,
 * or names a file that does not exist. Capturar starts a capture on a new ReaderManager without
 * calling Init and waits up to ten seconds for Finish. The tests check the order of previews and
 * the final image, cancellation, the failure codes, template matching and the 8-to-24-bit copy.
 */
using ComponenteLumidigm.Fingerprint;
using ComponenteLumidigm.sdk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Captures through ReaderManager on the stand-in reader, whose finger is the PGM named by
/// LUMI_STUB_FINGER; the tests share that variable, so they stay in this one class.
/// </summary>
public class ReaderManagerTests
{
    class EventosGrabados : ReaderEvent
    {
        /// <summary>
        /// One entry per SetImage call, in order: true for a preview frame, false for the final
        /// image.
        /// </summary>
        public readonly List<bool> Imagenes = new List<bool>();
        /// <summary>
        /// Set by any SetImage call, so a test can wait for the first preview before cancelling.
        /// </summary>
        public readonly ManualResetEvent PrimeraImagen = new ManualResetEvent(false);
        public readonly ManualResetEvent Fin = new ManualResetEvent(false);
        public CaptureResult Resultado;
        public byte[] ImagenFinal;
        /// <summary>
        /// Nullable so a test can tell that Failed or Finish was never called from a call that
        /// passed 0 or false.
        /// </summary>
        public int? Codigo;
        public bool? Cancelada;

        public void Success(CaptureResult captureResult)
        {
            Resultado = captureResult;
        }

        public void Failed(string message, int statusCode)
        {
            Codigo = statusCode;
        }

        public void SetImage(ref byte[] image, uint width, uint height, int pdStatus, bool isBlack)
        {
            Imagenes.Add(isBlack);
            if (!isBlack)
            {
                ImagenFinal = image;
            }
            PrimeraImagen.Set();
        }

        public void Finish(bool isCancelled)
        {
            Cancelada = isCancelled;
            Fin.Set();
        }
    }

    static byte[] Huella(int width, int height, bool vertical)
    {
        byte[] pixels = new byte[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Stripes with a period of 8 pixels run along x when vertical is set, else along
                // y, with greys from 28 to 228; for example, x = 2 gives 128 + 100 = 228.
                pixels[y * width + x] = (byte)(128 + 100 * Math.Sin((vertical ? x : y) * Math.PI / 4));
            }
        }
        return pixels;
    }

    static void PonerDedo(int width, int height, byte[] pixels)
    {
        string path = Path.Combine(Path.GetTempPath(), "dedo-" + Guid.NewGuid() + ".pgm");
        if (pixels != null)
        {
            byte[] cabecera = Encoding.ASCII.GetBytes("P5\n" + width + " " + height + "\n255\n");
            File.WriteAllBytes(path, cabecera.Concat(pixels).ToArray());
        }
        Environment.SetEnvironmentVariable(LumiSDKWrapper.FingerVariable, path);
    }

    static EventosGrabados Capturar(bool showPreview = true)
    {
        EventosGrabados eventos = new EventosGrabados();
        ReaderManager manager = new ReaderManager(eventos);
        manager.ShowPreview = showPreview;
        manager.StartCapture();
        Assert.True(eventos.Fin.WaitOne(10000));
        return eventos;
    }

    [Fact]
    public void CapturaEnviaVistasPreviasYDespuesLaImagenFinal()
    {
        byte[] pixels = Huella(64, 48, true);
        PonerDedo(64, 48, pixels);

        EventosGrabados eventos = Capturar();

        Assert.True(eventos.Imagenes.Count > 1);
        // Every call but the last is a preview.
        Assert.All(eventos.Imagenes.Take(eventos.Imagenes.Count - 1), Assert.True);
        Assert.False(eventos.Imagenes.Last());
        CaptureResult resultado = eventos.Resultado;
        Assert.Equal(64u, resultado.Width);
        Assert.Equal(48u, resultado.Height);
        // The final image repeats each grey byte three times, as ConvertRawImageTo24bpp does.
        Assert.Equal(pixels.SelectMany(p => new[] { p, p, p }), resultado.Image);
        // Same instance, not just equal bytes: the array passed to SetImage is the one kept in the
        // result.
        Assert.Same(resultado.Image, eventos.ImagenFinal);
        Assert.Contains(resultado.Template, b => b != 0);
        Assert.Null(resultado.Wsq);
        Assert.False(eventos.Cancelada);
    }

    [Fact]
    public void SinVistaPreviaSoloLlegaLaImagenFinal()
    {
        PonerDedo(64, 48, Huella(64, 48, true));

        EventosGrabados eventos = Capturar(false);

        Assert.Equal(new[] { false }, eventos.Imagenes);
        Assert.NotNull(eventos.Resultado);
    }

    [Fact]
    public void CancelarAntesYTrasLaPrimeraVistaPrevia()
    {
        // With no finger, the capture keeps sending previews until it is cancelled. The first pass
        // cancels at once, the second after the first preview.
        PonerDedo(0, 0, null);
        foreach (bool esperarVistaPrevia in new[] { false, true })
        {
            EventosGrabados eventos = new EventosGrabados();
            ReaderManager manager = new ReaderManager(eventos);

            manager.StartCapture();
            Assert.True(!esperarVistaPrevia || eventos.PrimeraImagen.WaitOne(10000));
            manager.CancelCapture();

            // A zero wait: Finish must already have been called by the time CancelCapture returns.
            Assert.True(eventos.Fin.WaitOne(0));
            Assert.Equal((int)ReaderException.Code.LUMI_STATUS_CANCELLED_BY_USER, eventos.Codigo);
            Assert.Null(eventos.Resultado);
            Assert.True(eventos.Cancelada);
        }
    }

    [Fact]
    public void SinLectorOSinDedoLaCapturaFalla()
    {
        Environment.SetEnvironmentVariable(LumiSDKWrapper.FingerVariable, null);
        // Unsetting the variable leaves no device, so Init throws. A capture started without Init
        // reports the same code through Failed, not as a cancellation.
        ReaderException excepcion = Assert.Throws<ReaderException>(() => new ReaderManager(new EventosGrabados()).Init());
        Assert.Equal((int)ReaderException.Code.NO_DEVICES_FOUND, excepcion.StatusCode);
        EventosGrabados sinLector = Capturar();
        Assert.Equal((int)ReaderException.Code.NO_DEVICES_FOUND, sinLector.Codigo);
        Assert.False(sinLector.Cancelada);

        PonerDedo(0, 0, null);
        EventosGrabados sinDedo = Capturar();
        Assert.Equal((int)ReaderException.Code.LUMI_STATUS_ERROR_TIMEOUT, sinDedo.Codigo);
        Assert.Null(sinDedo.Resultado);

        File.WriteAllText(Environment.GetEnvironmentVariable(LumiSDKWrapper.FingerVariable), "P2 1 1 255 0");
        EventosGrabados otroFormato = Capturar();
        Assert.Equal((int)ReaderException.Code.UNEXPECTED_ERROR, otroFormato.Codigo);
        Assert.False(otroFormato.Cancelada);
    }

    [Fact]
    public void LaMismaHuellaCoincideYOtraNo()
    {
        PonerDedo(64, 48, Huella(64, 48, true));
        byte[] primera = Capturar().Resultado.Template;
        byte[] segunda = Capturar().Resultado.Template;
        // Horizontal stripes turn every ridge by 90 degrees. Vertical stripes give orientation
        // byte 128 (pi/2) and horizontal ones 255 (pi), a difference near pi/2 whose cos(2 *
        // difference) is about -1, so the score is clamped to 0 and Match says no.
        PonerDedo(64, 48, Huella(64, 48, false));
        byte[] otra = Capturar().Resultado.Template;
        ReaderManager manager = new ReaderManager(new EventosGrabados());

        Assert.True(manager.Match(primera, segunda));
        Assert.False(manager.Match(primera, otra));
        ReaderException excepcion = Assert.Throws<ReaderException>(() => manager.Match(new byte[10], primera));
        Assert.Equal((int)ReaderException.Code.ERROR_LUMI_MATCH, excepcion.StatusCode);
    }

    [Fact]
    public void ConvertRawImageTo24bppTriplicaCadaByte()
    {
        byte[] destino = new byte[6];
        ReaderManager.ConvertRawImageTo24bpp(new byte[] { 7, 200 }, destino);
        // Each source byte fills three consecutive destination bytes.
        Assert.Equal(new byte[] { 7, 7, 7, 200, 200, 200 }, destino);
    }
}
