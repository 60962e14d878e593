/*
 * Picks one of three screen-size classes for the running device and fills static font-size
 * properties with the matching value from their Sizes attribute. Init must run first. It
 * classifies the screen through GetCurrentDeviceScreenSize, then reflects over the given type's
 * public properties. For each one marked with SizesAttribute it writes the small, medium or large
 * value into the static property. Until Init runs, or when the platform is neither Android nor
 * iOS, every size property keeps the double default of 0.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Linq;
using System.Reflection;
using TeltaVia.Services.DisplayInfo;

namespace TeltaVia.Styles.Sizes
{
    public class BaseSizes
    {
        /// <summary>
        /// The class chosen by the last Init call; None, the enum default, before Init and on
        /// platforms GetCurrentDeviceScreenSize does not classify.
        /// </summary>
        public static ScreenSizes DeviceScreenSize { get; private set; }

        /// <summary>
        /// Values are written with a null target, so only static properties on sizesType can be
        /// filled; an instance property carrying the attribute would make SetValue throw.
        /// </summary>
        public static void Init(Type sizesType)
        {
            DeviceScreenSize = GetCurrentDeviceScreenSize();

            // With no size class nothing is written, and every marked property stays at 0.
            if (DeviceScreenSize == ScreenSizes.None)
                return;

            // Only public properties are considered; one without a Sizes attribute is left
            // untouched.
            var sizes = sizesType.GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(SizesAttribute)));

            foreach (PropertyInfo size in sizes)
            {
                var sizeInfo = Attribute.GetCustomAttribute(size, typeof(SizesAttribute)) as SizesAttribute;
                if (sizeInfo == null)
                    continue;

                double actualSize;
                switch (DeviceScreenSize)
                {
                    case ScreenSizes.Small:
                        actualSize = sizeInfo.SmallSize;
                        break;
                    case ScreenSizes.Medium:
                        actualSize = sizeInfo.MediumSize;
                        break;
                    case ScreenSizes.Large:
                        actualSize = sizeInfo.LargeSize;
                        break;
                    default:
                        // Reached only for a ScreenSizes value other than the three handled here,
                        // since None has already returned above.
                        throw new ArgumentOutOfRangeException();
                }

                // Example: [Sizes(14, 16, 18)] on a Medium screen stores 16. The private setters
                // on the size properties still accept the value because reflection calls them.
                size.SetValue(null, actualSize);
            }
        }

        /// <summary>
        /// Classifies by the shorter side of the main display, so portrait and landscape give the
        /// same result. Android also weighs density, while iOS uses the side alone, and each band
        /// includes its upper bound.
        /// </summary>
        public static ScreenSizes GetCurrentDeviceScreenSize()
        {
            // Width and Height are the display's pixel dimensions, and the minimum is the short
            // side, e.g. 1080 for a 1080 x 2340 screen.
            var deviceResolution = Math.Min(DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height);
            // Fetched on every platform but compared only in the Android branch.
            var densityDpi = DependencyService.Get<IDisplayInfo>().GetDisplayDpi();
            
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (deviceResolution <= 1000d)
                {
                    return ScreenSizes.Small;
                }

                double largDeviceResHighDpi = deviceResolution;
                // Between 1000 and 1400 pixels density decides: a 1080-pixel short side at 480 dpi
                // is Small, while the same side at 420 dpi falls to the next check and becomes
                // Medium.
                if (largDeviceResHighDpi > 1000d && largDeviceResHighDpi <= 1400d && densityDpi > 440)
                {
                    return ScreenSizes.Small;
                }

                double largDeviceResMediumDpi = deviceResolution;
                if (largDeviceResMediumDpi > 1000d && largDeviceResMediumDpi <= 1400d && densityDpi <= 440)
                {
                    return ScreenSizes.Medium;
                }

                // Above 1400 pixels, e.g. 1440, density no longer matters and the result is Large.
                if (deviceResolution > 1400d)
                {
                    return ScreenSizes.Large;
                }
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // iOS bands: up to 640 is Small, 641 to 900 is Medium (e.g. 750), and above 900 is
                // Large (e.g. 1242).
                if (deviceResolution <= 640d)
                {
                    return ScreenSizes.Small;
                }

                double largDeviceRes = deviceResolution;
                if (largDeviceRes > 640d && largDeviceRes <= 900d)
                {
                    return ScreenSizes.Medium;
                }

                if (deviceResolution > 900d)
                {
                    return ScreenSizes.Large;
                }
            }

            // Any other platform lands here, and Init then skips all size assignment.
            return ScreenSizes.None;
        }


        #region Micro Size

        /// <summary>
        /// The three arguments are the small, medium and large screen values in that order; on a
        /// Medium screen this property becomes 12.
        /// </summary>
        [Sizes(11, 12, 13)]
        public static double FontSizeMicroForIos { get; private set; }

        [Sizes(10, 11, 12)]
        public static double FontSizeMicroForAndroid { get; private set; }

        #endregion

        #region Little Size

        [Sizes(12, 14, 16)]
        public static double FontSizeLittleForIos { get; set; }

        [Sizes(11, 13, 15)]
        public static double FontSizeLittleForAndroid { get; set; }

        #endregion

        #region Small Size

        [Sizes(14, 16, 18)]
        public static double FontSizeSmallForIos { get; private set; }

        [Sizes(13, 15, 17)]
        public static double FontSizeSmallForAndroid { get; private set; }

        #endregion

        #region Medium Size

        [Sizes(17, 18, 19)]
        public static double FontSizeMediumForIos { get; private set; }

        [Sizes(16, 17, 18)]
        public static double FontSizeMediumForAndroid { get; private set; }

        #endregion

        #region Large Size

        [Sizes(19, 21, 22)]
        public static double FontSizeLargeForIos { get; private set; }

        [Sizes(18, 20, 21)]
        public static double FontSizeLargeForAndroid { get; private set; }

        #endregion

        #region Title Size

        [Sizes(26, 30, 32)]
        public static double FontSizeTitleForIos { get; private set; }

        [Sizes(25, 29, 31)]
        public static double FontSizeTitleForAndroid { get; private set; }

        #endregion

        #region Subtitle Size

        [Sizes(18, 20, 22)]
        public static double FontSizeSubtitleForIos { get; private set; }

        [Sizes(17, 19, 21)]
        public static double FontSizeSubtitleForAndroid { get; private set; }

        #endregion
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SizesAttribute : Attribute
    {
        /// <summary>
        /// Stores the three candidate values as given; Init reads exactly one of them per property,
        /// chosen by the device's screen class.
        /// </summary>
        public SizesAttribute(double smallScreen, double mediumScreen, double largeScreen)
        {
            SmallSize = smallScreen;
            MediumSize = mediumScreen;
            LargeSize = largeScreen;
        }

        public double SmallSize { get; }

        public double MediumSize { get; }

        public double LargeSize { get; }
    }
}
