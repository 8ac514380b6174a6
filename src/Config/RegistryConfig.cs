/*
 * Stores typed settings as values under a fixed per-user registry key, which is opened, or
 * created, once on construction and closed on disposal. Every read goes through
 * GetValueInfoInternal, which wraps the raw value and its kind so each typed getter can check the
 * kind and fall back to the caller's default. SetValue maps .NET types onto the kinds those
 * getters expect: DWord for integers and booleans, Binary for floating point, and String for the
 * rest.
 */
namespace Bribenia.Config
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Microsoft.Win32;

    public class RegistryConfig : IConfig, IDisposable
    {
        const string ROOT = @"Software\examplevendor\Bribenia";

        /// <summary>
        /// Every read and write goes through this key, so it must not be used after DoDispose
        /// closes it.
        /// </summary>
        readonly RegistryKey RootKey;

        /// <summary>
        /// Lets the finalizer and Dispose both call DoDispose while closing the key at most once.
        /// </summary>
        bool IsDisposed;

        static RegistryKey GetRoot()
        {
            // The key is opened writable because SetValue and RemoveValue write through the same
            // key. CreateSubKey handles the case where the key doesn't exist yet.
            var key = Registry.CurrentUser.OpenSubKey(ROOT, true);
            if (key == null)
                key = Registry.CurrentUser.CreateSubKey(ROOT);
            return key;
        }

        public RegistryConfig()
        {
            RootKey = GetRoot();
        }

        RegistryConfigValue GetValueInfoInternal(string name)
        {
            // A null or empty name returns null instead of reading the key's default value.
            if (string.IsNullOrEmpty(name))
                return null;

            try
            {
                // Any failure, such as GetValueKind throwing for a missing value, becomes null, so
                // each getter returns its fallback.
                return new RegistryConfigValue(name, RootKey.GetValueKind(name), RootKey.GetValue(name));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IConfigValue GetValueInfo(string name)
        {
            return GetValueInfoInternal(name);
        }

        public string GetString(string name, string fallback = null)
        {
            // For example, GetString("x", "d") returns "d" when x is missing or is stored as a
            // DWord.
            var item = GetValueInfoInternal(name);
            if (item != null && item.IsString())
                return item.GetString();
            return fallback;
        }

        public int GetInteger(string name, int fallback = 0)
        {
            var item = GetValueInfoInternal(name);
            if (item != null && item.IsInteger())
                return item.GetInteger();
            return fallback;
        }

        public double GetFloat(string name, double fallback = 0.0)
        {
            var item = GetValueInfoInternal(name);
            // A float is recognised only when stored as Binary, which is how SetValue writes float
            // and double values.
            if (item != null && item.IsFloat())
                return item.GetFloat();
            return fallback;
        }

        public bool GetBoolean(string name, bool fallback = false)
        {
            var item = GetValueInfoInternal(name);
            if (item != null && item.IsBoolean())
                return item.GetBoolean();
            return fallback;
        }

        public T GetEnum<T>(string name, T fallback = default(T)) where T : struct
        {
            var item = GetValueInfoInternal(name);
            // Enums are read from their stored text. A name that doesn't parse gives default(T),
            // not the fallback.
            if (item != null && item.IsEnum())
                return item.GetEnum<T>();
            return fallback;
        }

        public bool HasValue(string name)
        {
            try
            {
                // GetValueKind throws IOException when the value doesn't exist, and that is
                // reported as false.
                var type = RootKey.GetValueKind(name);
                return type != RegistryValueKind.None && type != RegistryValueKind.Unknown;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void RemoveValue(string name)
        {
            try
            {
                // Deleting a missing value throws ArgumentException, which is ignored, so removing
                // twice has no effect.
                RootKey.DeleteValue(name);
            }
            catch (ArgumentException)
            {
            }
        }

        public void SetValue(string name, object value)
        {
            // A null value writes nothing and leaves any existing value in place.
            if (value == null)
                return;

            // Strings keep this default kind, and so does any unmatched object that isn't
            // IConvertible.
            var type = RegistryValueKind.String;
            if (!(value is string))
            {
                if (value is int)
                    type = RegistryValueKind.DWord;
                else if (value is bool)
                {
                    var b = (bool)value;
                    type = RegistryValueKind.DWord;
                    // Stored as 1 or 0 so that GetBoolean and GetInteger can both read it.
                    value = b ? 1 : 0;
                }
                else if (value is sbyte)
                {
                    type = RegistryValueKind.DWord;
                    // Small integer types widen to int to fit a DWord; for example, (sbyte)-1
                    // stores -1.
                    value = (int)(sbyte)value;
                }
                else if (value is byte)
                {
                    type = RegistryValueKind.DWord;
                    value = (int)(byte)value;
                }
                else if (value is short)
                {
                    type = RegistryValueKind.DWord;
                    value = (int)(short)value;
                }
                else if (value is ushort)
                {
                    type = RegistryValueKind.DWord;
                    value = (int)(ushort)value;
                }
                else if (value is float)
                {
                    type = RegistryValueKind.Binary;
                    // Widened to double so every Binary number is eight bytes long, which GetFloat
                    // requires; for example, 1.5f stores the bytes of 1.5.
                    value = BitConverter.GetBytes((double)(float)value);
                }
                else if (value is double)
                {
                    type = RegistryValueKind.Binary;
                    value = BitConverter.GetBytes((double)value);
                }
                else if (value is IConvertible)
                {
                    type = RegistryValueKind.String;
                    // Other convertible values, such as long or decimal, become invariant text:
                    // 2.5m stores "2.5" whatever the current culture is.
                    value = ((IConvertible)value).ToString(CultureInfo.InvariantCulture);
                }
            }

            // Without RuntimeInfo.HasUnicodeSupport, text that contains any non-ASCII character is
            // stored as UTF-16 Binary instead.
            if (type == RegistryValueKind.String && !RuntimeInfo.HasUnicodeSupport)
            {
                string stringValue;
                if (value is string)
                    stringValue = (string)value;
                else
                    value = stringValue = value.ToString();

                // For example, "abc" has 3 UTF-8 bytes for 3 chars and stays a String, while "é"
                // has 2 bytes for 1 char and becomes Binary, which GetString decodes back as
                // UTF-16.
                if (Encoding.UTF8.GetByteCount(stringValue) != stringValue.Length)
                {
                    type = RegistryValueKind.Binary;
                    value = Encoding.Unicode.GetBytes(stringValue);
                }
            }

            RootKey.SetValue(name, value, type);
        }

        ~RegistryConfig()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
            // Closing has already happened, so the finalizer is skipped for this object.
            GC.SuppressFinalize(this);
        }

        void DoDispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            RootKey.Close();
        }
    }
}
