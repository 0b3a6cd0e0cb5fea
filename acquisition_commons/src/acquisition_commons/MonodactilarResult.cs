/*
 * Wraps the outcome of one capture as either an error carrying a detail message or a captured
 * fingerprint, built through the Fail and Success factories.
 */
using captura_imagenes.provider;
using System;

namespace acquisition_commons
{
    public class MonodactilarResult
    {
        public class Error
        {
            public String Detalle;

            public static Error Crear(String detalle)
            {
                Error error = new Error();
                error.Detalle = detalle;
                return error;
            }
        }

        public Error CapturaError;
        public HuellaCapturada Captura;
        /// <summary>
        /// Ok requires both no error and a non-null capture, so Success(null) and Fail(null) both
        /// give false.
        /// </summary>
        public bool Ok {
            get {
                return CapturaError == null && Captura != null;
            }
        }

        public static MonodactilarResult Fail(Error capturaError)
        {
            MonodactilarResult result = new MonodactilarResult();
            result.CapturaError = capturaError;
            result.Captura = null;
            return result;
        }

        public static MonodactilarResult Success(HuellaCapturada captura)
        {
            MonodactilarResult result = new MonodactilarResult();
            result.CapturaError = null;
            result.Captura = captura;
            return result;
        }

    }
}
