namespace Bribenia.Config
{
    using System;

    /// <summary>
    /// Named settings; each typed getter returns its fallback when the value is missing or of
    /// another kind.
    /// </summary>
    public interface IConfig : IDisposable
    {
        IConfigValue GetValueInfo(string name);

        string GetString(string name, string fallback = null);

        int GetInteger(string name, int fallback = 0);

        double GetFloat(string name, double fallback = 0.0);

        bool GetBoolean(string name, bool fallback = false);

        T GetEnum<T>(string name, T fallback = default(T)) where T : struct;

        bool HasValue(string name);

        void RemoveValue(string name);

        void SetValue(string name, object value);
    }
}
