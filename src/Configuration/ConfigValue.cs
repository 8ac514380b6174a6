/*
 * Holds one named text setting that belongs to a section, notifies listeners when its text
 * changes, and converts that text to a boolean or a number on request. Setting Value stores the
 * new text first and then calls each OnChange handler with the new and previous text, so handlers
 * that read Value already see the update. The conversions read the stored raw text and return
 * false or zero, without throwing, when it is missing or does not parse.
 */
using System;

namespace Bribenia.Configuration {
    public class ConfigValue {
        /// <summary>
        /// Stays null until first assigned; the Value getter reports that as an empty string.
        /// </summary>
        private string RealValue;

        public ConfigSection Section { get; set; }
        public string Name { get; set; }
        public string Value {
            get {
                return RealValue ?? string.Empty;
            }
            set {
                var last = RealValue;
                RealValue = value;

                // Compares the raw strings, so going from null to "" raises OnChange even though
                // Value reads "" both times, while assigning identical text raises nothing.
                if (OnChange != null && last != value) {
                    // Handlers run one by one through DynamicInvoke, so an exception in one
                    // arrives wrapped in TargetInvocationException and the handlers after it are
                    // not called.
                    foreach (Delegate d in OnChange.GetInvocationList())
                        d.DynamicInvoke(RealValue, last);
                }
            }
        }
        public event Action<string, string> OnChange;

        public ConfigValue(ConfigSection section, string name) {
            // A null section throws, but a null name is stored as an empty string.
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Name = name ?? string.Empty;
        }

        public bool AsBool() {
            // Only null, empty, "0", "false" and "no" (any letter case) give false; anything else
            // is true, including "yes" and " false" with a leading space.
            return !String.IsNullOrEmpty(RealValue) && RealValue != "0"
                && RealValue.ToLowerInvariant() != "false" && RealValue.ToLowerInvariant() != "no";
        }
        public sbyte AsI8() {
            sbyte value;
            // Integer style allows surrounding whitespace and a leading sign, so " -5 " gives -5,
            // while "300" overflows sbyte and "1.5" fails, and both give 0.
            if (sbyte.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public byte AsU8() {
            byte value;
            // A negative value such as "-1" fails to parse as unsigned and gives 0.
            if (byte.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public short AsI16() {
            short value;
            if (Int16.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public ushort AsU16() {
            ushort value;
            if (UInt16.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public int AsI32() {
            int value;
            if (Int32.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public uint AsU32() {
            uint value;
            if (UInt32.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public long AsI64() {
            long value;
            if (Int64.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public ulong AsU64() {
            ulong value;
            if (UInt64.TryParse(RealValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public float AsF32() {
            float value;
            // Thousands separators and exponents are not allowed, so "1e3" and "1,000" give 0,
            // while " -2.5 " gives -2.5.
            if (Single.TryParse(RealValue, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
        public double AsF64() {
            double value;
            // Uses the same rules as AsF32, so ".5" gives 0.5 and "1E2" gives 0.
            if (Double.TryParse(RealValue, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
    }
}
