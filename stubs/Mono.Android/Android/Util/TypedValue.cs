// Stands in for Android.Util.TypedValue (Mono.Android): a resolved theme value (a dimension in complex form).
using System;

namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        private const int ComplexUnitMask = 0xf;
        private const int ComplexMantissaShift = 8;

        public int Data { get; set; }

        /// <summary>
        /// The complex form keeps the unit in the low 4 bits and a whole number above bit 8 (the radix bits
        /// are taken as 0, i.e. whole units).
        /// </summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            float value = data >> ComplexMantissaShift;
            switch (data & ComplexUnitMask)
            {
                case 1: // dip
                    value *= metrics.Density;
                    break;
                case 2: // sp
                    value *= metrics.Density;
                    break;
            }
            var size = (int)Math.Round(value);
            return size != 0 || value == 0 ? size : 1;
        }
    }
}
