/*
 * Wraps one registry value together with its kind and converts it to the types RegistryConfig
 * reads. The Is methods test only the stored kind, while the Get methods inspect the actual object
 * and return 0, false or an empty string when it doesn't match.
 */
namespace Bribenia.Config
{
    using System;
    using System.Text;
    using Microsoft.Win32;

    public class RegistryConfigValue : IConfigValue
    {
        public readonly RegistryValueKind Kind;

        public string Name { get; }

        public object Value { get; }

        public RegistryConfigValue(string name, RegistryValueKind kind, object value)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Kind = kind;
            Value = value;
        }

        public bool GetBoolean()
        {
            switch (Value)
            {
                case int i:
                    // Any nonzero DWord is true, for example 2 as well as 1.
                    return i != 0;
            }
            return false;
        }

        public T GetEnum<T>() where T : struct
        {
            try
            {
                // Parses the text from GetString, so a UTF-16 Binary value works too; an unknown
                // name gives default(T).
                return (T)Enum.Parse(typeof(T), GetString());
            }
            catch (ArgumentException)
            {
                return default(T);
            }
        }

        public double GetFloat()
        {
            // Needs at least eight bytes, and only the first eight are read as a double.
            if (!(Value is byte[] array) || array.Length < sizeof(double))
                return 0;
            return BitConverter.ToDouble(array, 0);
        }

        public int GetInteger()
        {
            if (!(Value is int i))
                return 0;
            return i;
        }

        public string GetString()
        {
            if (Value is string s)
                return s;
            // Binary text is decoded as UTF-16, which matches how RegistryConfig.SetValue encodes
            // non-ASCII strings.
            if (Value is byte[] array)
                return Encoding.Unicode.GetString(array);
            return string.Empty;
        }

        public bool IsBoolean()
        {
            // Shares the DWord kind with IsInteger, because booleans are stored as 1 or 0.
            return Kind == RegistryValueKind.DWord;
        }

        public bool IsEnum()
        {
            return IsString();
        }

        public bool IsFloat()
        {
            return Kind == RegistryValueKind.Binary;
        }

        public bool IsInteger()
        {
            return Kind == RegistryValueKind.DWord;
        }

        public bool IsString()
        {
            switch (Kind)
            {
                case RegistryValueKind.String:
                // Binary counts as text because SetValue may store non-ASCII strings that way;
                // IsFloat also accepts Binary.
                case RegistryValueKind.Binary:
                    return true;
                default:
                    return false;
            }
        }
    }
}
