/*
 * Base description of an encoder format. Subclasses give its name, extension, required native
 * libraries and supported tags, and the two factory methods create the encoder and its parameters
 * by reflection from the declared types.
 */
namespace Bribenia.Audio.Encoding
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  public abstract class AudioEncoderInfo
  {
    public abstract string Name { get; }
    public virtual string[] Libraries => new string[0];
    public virtual string FileExtension => string.Empty;

    public abstract Type EncoderType { get; }
    public virtual Type EncodeParamsType { get; } = typeof(AudioEncodeParams);

    public virtual bool IsSupported { get; } = true;

    public virtual AudioEncodeTagFields SupportedTagFields {
      get { return AudioEncodeTagFields.None; }
    }

    /// <summary>
    /// Each library name is turned into its platform file name and looked for in
    /// RuntimeInfo.LibraryPath. The result lists the file names that are not found, and it is empty
    /// when Libraries is empty.
    /// </summary>
    public string[] MissingLibraries {
      get {
        var files = new List<string>();
        foreach (var library in this.Libraries) {
          var fileName = NativeLibrary.FilePath(library);
          if (!File.Exists(Path.Combine(RuntimeInfo.LibraryPath, fileName))) {
            files.Add(fileName);
          }
        }

        return files.ToArray();
      }
    }

    /// <summary>
    /// This calls the parameterless constructor. Encoders that need library handles override this
    /// method.
    /// </summary>
    public virtual IAudioEncoder CreateEncoder()
    {
      return Activator.CreateInstance(this.EncoderType) as IAudioEncoder;
    }

    /// <summary>
    /// Creates an instance of EncodeParamsType, which is AudioEncodeParams unless a subclass
    /// overrides it.
    /// </summary>
    public virtual AudioEncodeParams CreateEncodeParams()
    {
      return Activator.CreateInstance(this.EncodeParamsType) as AudioEncodeParams;
    }
  }
}
