/*
 * A named setting's raw Value, with a Get and an Is method for each of five kinds.
 */
namespace Bribenia.Config
{
    public interface IConfigValue
    {
        string Name { get; }

        object Value { get; }

        bool GetBoolean();

        T GetEnum<T>() where T : struct;

        double GetFloat();

        int GetInteger();

        string GetString();

        bool IsBoolean();

        bool IsEnum();

        bool IsFloat();

        bool IsInteger();

        bool IsString();
    }
}
