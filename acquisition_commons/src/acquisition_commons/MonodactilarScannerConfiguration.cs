/*
 * Holds scanner settings with one validity check per setting. The abstract manager keeps the
 * configuration it was built with and leaves acquisition and availability to subclasses.
 */
using acquisition_commons.Properties;
using System.Drawing;
using System.Resources;

namespace acquisition_commons
{
    public class MonodactilarScannerConfiguration
    {
        private static int DEFAULT_TIMEOUT = 10000;
        /// <summary>
        /// Both constants are 10000, so the default timeout already meets the minimum.
        /// </summary>
        private static int MIN_TIMEOUT = 10000;
        public int Timeout = DEFAULT_TIMEOUT;
        /// <summary>
        /// Sizes start at zero, so IsValidImageSize and IsValidFormSize stay false until both
        /// dimensions are set to positive values.
        /// </summary>
        public Size ImageSize = new Size(0, 0);
        public Size FormSize = new Size(0, 0);

        public bool IsValidTimeout
        {
            get
            {
                // For example, Timeout 9999 gives false and 10000 gives true.
                return Timeout >= MIN_TIMEOUT;
            }
        }

        public bool IsValidImageSize
        {
            get
            {
                return ImageSize.Width > 0 && ImageSize.Height > 0;
            }
        }

        public bool IsValidFormSize
        {
            get {
                return FormSize.Width > 0 && FormSize.Height > 0;
            }
        }

    }

    public abstract class MonodactilarScannerManager
    {
        public MonodactilarScannerConfiguration ScannerConfiguration;
        public MonodactilarScannerManager(MonodactilarScannerConfiguration configuration)
        {
            ScannerConfiguration = configuration;
        }
        public abstract MonodactilarResult Acquire(MonodactilarParams param);
        public abstract bool IsAvailable();
    }
}
