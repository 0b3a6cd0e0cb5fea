/*
 * Captured image wrapping one public bitmap. GetImage returns it, and IsValid is true only when it
 * is non-null.
 */
using System.Drawing;
using captura_imagenes;

namespace componente_canon.provider
{
    public class FotoCapturada : ImagenCapturada
    {
        public Bitmap bitmap;

        public Bitmap GetImage()
        {
            return bitmap;
        }

        public bool IsValid()
        {
            return bitmap != null;
        }
    }
}
