/*
 * Captured fingerprint holding WSQ and raw images, an ANSI template, an NFIQ score and exception
 * details next to a bitmap. It counts as valid only when the bitmap is set, whatever the other
 * fields hold.
 */
using System;
using System.Drawing;

namespace captura_imagenes.provider
{
    public class HuellaCapturada : ImagenCapturada
    {
        public int codigoExcepcion;
        public string textoExcepcion;
        public Byte[] imagenWsq;
        public Byte[] ansiTemplate;
        public Byte[] imagenRaw;
        public Size imagenRawSize;

        public int nfiqQuality;

        public Bitmap GetImage()
        {
            return bitmap;
        }

        public Bitmap bitmap;

        public bool IsValid()
        {
            return bitmap != null;
        }
    }
}
