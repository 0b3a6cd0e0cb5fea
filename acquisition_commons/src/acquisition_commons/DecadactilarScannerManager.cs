/*
 * Abstract scanner base whose subclasses implement Acquire over DecadactilarParams and
 * IsAvailable. Timeout and image and form sizes are public fields with no defaults or checks.
 */
using acquisition_commons.Properties;
using System.Drawing;
using System.Resources;

namespace acquisition_commons
{  
    public abstract class DecadactilarScannerManager
    {
        public int Timeout;
        public Size ImageSize;
        public Size FormSize;

        protected DecadactilarScannerManager()
        {
        }

        public abstract DecadactilarParams Acquire(DecadactilarParams param);

        public abstract bool IsAvailable();
    }
}
