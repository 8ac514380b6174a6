namespace Bribenia.Audio.Encoding
{
  using System;
  using System.Linq;
  using System.Reflection;
  using Bribenia.Audio.Encoding.Attributes;

  /// <summary>
  /// One property of a parameters or tags object that carries an AudioEncodeParamFieldAttribute,
  /// read and written through the object.
  /// </summary>
  public class AudioEncodeParamField
  {
    readonly object Target;

    readonly PropertyInfo Property;

    readonly AudioEncodeParamFieldAttribute Attribute;

    public string Name => this.Attribute.Name;

    public int Order => this.Attribute.Order;

    public AudioEncodeParamFieldType DisplayType => this.Attribute.Type;

    public string FormatString => this.Attribute.FormatString;

    public Type PropertyType => this.Property.PropertyType;

    /// <summary>
    /// The destination must be given; every other field may stay as it is.
    /// </summary>
    public bool IsRequired => this.DisplayType == AudioEncodeParamFieldType.FilePath && this.GetRules<FilePathFieldRules>().IsDestination;

    public object Value {
      get { return this.Property.GetValue(this.Target, null); }
      set { this.Property.SetValue(this.Target, value, null); }
    }

    AudioEncodeParamField(object target, PropertyInfo property, AudioEncodeParamFieldAttribute attribute)
    {
      this.Target = target;
      this.Property = property;
      this.Attribute = attribute;
    }

    /// <summary>
    /// The object's fields in their display order.
    /// </summary>
    public static AudioEncodeParamField[] GetFields(object target)
    {
      if (target == null) {
        throw new ArgumentNullException(nameof(target));
      }

      return target.GetType().GetProperties()
        .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<AudioEncodeParamFieldAttribute>() })
        .Where(p => p.Attribute != null)
        .Select(p => new AudioEncodeParamField(target, p.Property, p.Attribute))
        .OrderBy(f => f.Order)
        .ToArray();
    }

    /// <summary>
    /// The values of an enum field from the least to the greatest, each under its option name, or
    /// its own name where it has none.
    /// </summary>
    public EnumOption[] GetEnumOptions()
    {
      return Enum.GetValues(this.PropertyType).Cast<object>()
        .OrderBy(v => Convert.ToInt64(v))
        .Select(v => new EnumOption(v, this.PropertyType.GetField(Enum.GetName(this.PropertyType, v)).GetCustomAttribute<AudioEncodeParamOptionNameAttribute>()?.Name ?? Enum.GetName(this.PropertyType, v)))
        .ToArray();
    }

    /// <summary>
    /// Reads the rules of the given kind from the field's attributes.
    /// </summary>
    public T GetRules<T>() where T : FieldRules
    {
      return (T)Activator.CreateInstance(typeof(T), this.Property);
    }

    public class EnumOption
    {
      public object Value { get; }

      public string DisplayName { get; }

      public EnumOption(object value, string displayName)
      {
        this.Value = value;
        this.DisplayName = displayName;
      }

      public override string ToString() => this.DisplayName;
    }

    public abstract class FieldRules
    {
    }

    public class TagTypeFieldRules : FieldRules
    {
      public AudioEncodeTagFields Field { get; }

      public TagTypeFieldRules(PropertyInfo property)
      {
        this.Field = property.GetCustomAttribute<AudioEncodeParamTagTypeAttribute>()?.Field ?? AudioEncodeTagFields.None;
      }
    }

    public class FilePathFieldRules : FieldRules
    {
      public bool IsSource { get; }

      public bool IsDestination { get; }

      /// <summary>
      /// The encoder's output: a destination with no filter of its own.
      /// </summary>
      public bool IsOutputPath => this.IsDestination && string.IsNullOrEmpty(this.ExtFilter);

      public string ExtFilter { get; }

      public string DefaultExt { get; }

      public FilePathFieldRules(PropertyInfo property)
      {
        var path = property.GetCustomAttribute<AudioEncodeParamPathAttribute>();
        this.IsSource = path?.PathType == AudioEncodeParamPathType.Source;
        this.IsDestination = path?.PathType == AudioEncodeParamPathType.Destination;
        this.ExtFilter = path?.ExtFilter;
        this.DefaultExt = path?.DefaultExt;
      }
    }

    public class NumberRangeFieldRules : FieldRules
    {
      public double[] Range { get; }

      public NumberRangeFieldRules(PropertyInfo property)
      {
        this.Range = property.GetCustomAttribute<AudioEncodeParamRangeAttribute>()?.Range ?? new double[0];
      }
    }

    public class NumberBoxFieldRules : FieldRules
    {
      public double MinimumValue { get; }

      public double MaximumValue { get; }

      public NumberBoxFieldRules(PropertyInfo property)
      {
        var box = property.GetCustomAttribute<AudioEncodeParamNumberBoxAttribute>();
        this.MinimumValue = box?.MinimumValue ?? int.MinValue;
        this.MaximumValue = box?.MaximumValue ?? int.MaxValue;
      }
    }

    /// <summary>
    /// No field limits its text, so the length is left to the text box (-1).
    /// </summary>
    public class TextBoxFieldRules : FieldRules
    {
      public int MaximumLength => -1;

      public TextBoxFieldRules(PropertyInfo property)
      {
      }
    }
  }
}
