/*
 * Compile-time constants the app reads instead of literals: legal and support text, cache identity
 * and lifetime, per-platform AppCenter secrets, one aggregator endpoint per environment, HTTP
 * timeout and retry limits, a delay and a BLE device name.
 */
using System;
namespace TeltaVia
{
    public static class AppSettings
    {
        public const string UserAgreementUri = "https://online.telematics-vendor.example/docs/user_agreement/";
        public const string SupportEmail = "info@telematics-vendor.example";
        public const string Website = "Telematics-vendor.example";

        /// <summary>
        /// Recomputed on every read, so the upper year follows the device's local clock.
        /// </summary>
        public static string CopyrightAndSupport =>
            $"© 2013-{DateTime.Now.Year} {Website}, {SupportEmail}";

        public const string CacheApplicationId = "TeltaVia";
        public const int CacheExpireDays = 365;
        public const string AppCenterAndroidSecret = "YOUR_APPCENTER_ANDROID_SECRET";
        public const string AppCenterIosSecret = "YOUR_APPCENTER_IOS_SECRET";
        /// <summary>
        /// Dev and stage share one host and differ only by port, while prod alone uses HTTPS.
        /// </summary>
        public const string AggregatorUriStringDev = "http://203.0.113.10/session/";
        public const string AggregatorUriStringStage = "http://203.0.113.10:8080/session/";
        public const string AggregatorUriStringProd = "https://api.telematics-vendor.example/";
        /// <summary>
        /// Timeout is in minutes, unlike the millisecond delay two lines below.
        /// </summary>
        public const int HttpRequestTimeoutInMinutes = 1;
        public const int HttpRequestRetryCount = 3;
        public const int AltAuthCompletedDelayInMilleseconds = 5000;
        public const string StarLineModelS96BleName = "StarLine S96";
    }
}
