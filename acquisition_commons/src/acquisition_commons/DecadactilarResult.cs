/*
 * Result type holding a private dictionary of HuellaCapturada captures keyed by integer.
 */
using captura_imagenes.provider;
using System.Collections.Generic;

namespace acquisition_commons
{
    public class DecadactilarResult
    {
        private Dictionary<int, HuellaCapturada> Captura;

    }
}
