using Bribenia.Audio.Services.AudioPlayerService;

namespace Bribenia.Audio.BASS
{
    /// <summary>
    /// BASS format-specific exception component.
    /// </summary>
    public class BASSAudioException : AudioException
    {
        /// <summary>
        /// BASS error code associated with this exception.
        /// </summary>
        public readonly int ErrorCode;

        /// <summary>
        /// Constructs a new <see cref="BASSAudioException"/> instance.
        /// </summary>
        /// <param name="errorCode">BASS error code associated with this exception.</param>
        /// <param name="message">An exception message that describes this exception. Can be null.</param>
        public BASSAudioException(int errorCode, string? message = null)
            : base(message)
            => ErrorCode = errorCode;

        /// <summary>
        /// Resolves a BASS error code and returns its managed exception representation.
        /// </summary>
        /// <param name="errorCode">A valid BASS error code.</param>
        /// <returns>A new <see cref="BASSAudioException"/> instance.</returns>
        public static BASSAudioException Resolve(int errorCode)
            => errorCode switch
            {
                1 => new MemoryBASSAudioException(),

                2 => new FileOpenBASSAudioException(),
                3 => new NoDriverBASSAudioException(),
                4 => new BufferLostBASSAudioException(),
                5 => new InvalidHandleBASSAudioException(),
                6 => new UnsupportedFormatBASSAudioException(),
                7 => new InvalidPositionBASSAudioException(),
                8 => new NotInitialisedBASSAudioException(),
                9 => new NotStartedBASSAudioException(),
                10 => new NoSSLSupportBASSAudioException(),
                14 => new AlreadyInStateBASSAudioException(),
                17 => new FileNoAudioBASSAudioException(),
                18 => new NoFreeChannelsBASSAudioException(),
                19 => new IllegalTypeBASSAudioException(),
                20 => new IllegalParametersBASSAudioException(),
                21 => new No3DSupportBASSAudioException(),
                22 => new NoEAXSupportBASSAudioException(),
                23 => new InvalidDeviceIdBASSAudioException(),
                24 => new NotPlayingBASSAudioException(),
                25 => new InvalidSampleRateBASSAudioException(),
                27 => new NotFileStreamBASSAudioException(),
                29 => new NoHardwareVoicesAvailableBASSAudioException(),
                31 => new ModuleEmptyBASSAudioException(),
                32 => new InternetIsGoneBASSAudioException(),
                33 => new FileCreateBASSAudioException(),
                34 => new EffectsNotAvailableBASSAudioException(),
                37 => new DataNotAvailableBASSAudioException(),
                38 => new NotDecodeChannelBASSAudioException(),
                39 => new DirectXOutdatedBASSAudioException(),
                40 => new TimeoutBASSAudioException(),
                41 => new UnsupportedFileFormatBASSAudioException(),
                42 => new SpeakerUnavailableBASSAudioException(),
                43 => new InvalidVersionBASSAudioException(),
                44 => new CodecNotAvailableBASSAudioException(),
                45 => new ChannelEndedBASSAudioException(),
                46 => new DeviceBusyBASSAudioException(),
                47 => new FileUnstreamableBASSAudioException(),

                2000 => new ACMCodecSelectionFailedBASSAudioException(),
                2100 => new CastDeniedBASSAudioException(),

                7000 => new SFZIncludeFailedBASSAudioException(),

                _ => new BASSAudioException(errorCode)
            };
    }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_MEM" of the BASS library.
    /// </summary>
    public class MemoryBASSAudioException : BASSAudioException
    { public MemoryBASSAudioException() : base(1, "A memory error has occurred.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_FILEOPEN" of the BASS library.
    /// </summary>
    public class FileOpenBASSAudioException : BASSAudioException
    { public FileOpenBASSAudioException() : base(2, "Unable to open file.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_DRIVER" of the BASS library.
    /// </summary>
    public class NoDriverBASSAudioException : BASSAudioException
    { public NoDriverBASSAudioException() : base(3, "Cannot find a valid driver.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_BUFLOST" of the BASS library.
    /// </summary>
    public class BufferLostBASSAudioException : BASSAudioException
    { public BufferLostBASSAudioException() : base(4, "Sample buffer was lost.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_HANDLE" of the BASS library.
    /// </summary>
    public class InvalidHandleBASSAudioException : BASSAudioException
    { public InvalidHandleBASSAudioException() : base(5, "An invalid handle was provided.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_FORMAT" of the BASS library.
    /// </summary>
    public class UnsupportedFormatBASSAudioException : BASSAudioException
    { public UnsupportedFormatBASSAudioException() : base(6, "Unsupported sample format.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_POSITION" of the BASS library.
    /// </summary>
    public class InvalidPositionBASSAudioException : BASSAudioException
    { public InvalidPositionBASSAudioException() : base(7, "Invalid position.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_INIT" of the BASS library.
    /// </summary>
    public class NotInitialisedBASSAudioException : BASSAudioException
    { public NotInitialisedBASSAudioException() : base(8, "BASS Library has not been initialised.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_START" of the BASS library.
    /// </summary>
    public class NotStartedBASSAudioException : BASSAudioException
    { public NotStartedBASSAudioException() : base(9, "BASS Library has not been started.") { } }

    /// <summary>
    /// Represents errors that result from missing SSL/HTTPS support in the BASS library.
    /// </summary>
    public class NoSSLSupportBASSAudioException : BASSAudioException
    { public NoSSLSupportBASSAudioException() : base(10, "SSL/HTTPS support is not available.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_ALREADY" of the BASS library.
    /// </summary>
    public class AlreadyInStateBASSAudioException : BASSAudioException
    { public AlreadyInStateBASSAudioException() : base(14, "Track is already in the provided state.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOTAUDIO" of the BASS library.
    /// </summary>
    public class FileNoAudioBASSAudioException : BASSAudioException
    { public FileNoAudioBASSAudioException() : base(17, "File does not contain any audio.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOCHAN" of the BASS library.
    /// </summary>
    public class NoFreeChannelsBASSAudioException : BASSAudioException
    { public NoFreeChannelsBASSAudioException() : base(18, "Cannot get a free audio channel.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_ILLTYPE" of the BASS library.
    /// </summary>
    public class IllegalTypeBASSAudioException : BASSAudioException
    { public IllegalTypeBASSAudioException() : base(19, "An invalid type was provided.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_ILLPARAM" of the BASS library.
    /// </summary>
    public class IllegalParametersBASSAudioException : BASSAudioException
    { public IllegalParametersBASSAudioException() : base(20, "An invalid parameter was provided.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NO3D" of the BASS library.
    /// </summary>
    public class No3DSupportBASSAudioException : BASSAudioException
    { public No3DSupportBASSAudioException() : base(21, "Driver does not have 3D support.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOEAX" of the BASS library.
    /// </summary>
    public class NoEAXSupportBASSAudioException : BASSAudioException
    { public NoEAXSupportBASSAudioException() : base(22, "Driver does not have EAX support.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_DEVICE" of the BASS library.
    /// </summary>
    public class InvalidDeviceIdBASSAudioException : BASSAudioException
    { public InvalidDeviceIdBASSAudioException() : base(23, "Invalid device specified.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOPLAY" of the BASS library.
    /// </summary>
    public class NotPlayingBASSAudioException : BASSAudioException
    { public NotPlayingBASSAudioException() : base(24, "Nothing is playing.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_FREQ" of the BASS library.
    /// </summary>
    public class InvalidSampleRateBASSAudioException : BASSAudioException
    { public InvalidSampleRateBASSAudioException() : base(25, "Invalid sample rate.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOTFILE" of the BASS library.
    /// </summary>
    public class NotFileStreamBASSAudioException : BASSAudioException
    { public NotFileStreamBASSAudioException() : base(27, "Provided stream is not a file stream.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOHW" of the BASS library.
    /// </summary>
    public class NoHardwareVoicesAvailableBASSAudioException : BASSAudioException
    { public NoHardwareVoicesAvailableBASSAudioException() : base(29, "There are no hardware voices available.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_EMPTY" of the BASS library.
    /// </summary>
    public class ModuleEmptyBASSAudioException : BASSAudioException
    { public ModuleEmptyBASSAudioException() : base(31, "MOD music has no sequence data.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NONET" of the BASS library.
    /// </summary>
    public class InternetIsGoneBASSAudioException : BASSAudioException
    { public InternetIsGoneBASSAudioException() : base(32, "No internet connection could be opened.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_CREATE" of the BASS library.
    /// </summary>
    public class FileCreateBASSAudioException : BASSAudioException
    { public FileCreateBASSAudioException() : base(33, "Was unable to create file.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOFX" of the BASS library.
    /// </summary>
    public class EffectsNotAvailableBASSAudioException : BASSAudioException
    { public EffectsNotAvailableBASSAudioException() : base(34, "Effects are not available.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_NOTAVAIL" of the BASS library.
    /// </summary>
    public class DataNotAvailableBASSAudioException : BASSAudioException
    { public DataNotAvailableBASSAudioException() : base(37, "Requested data or action is not available.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_DECODE" of the BASS library.
    /// </summary>
    public class NotDecodeChannelBASSAudioException : BASSAudioException
    { public NotDecodeChannelBASSAudioException() : base(38, "This channel is not a decode channel.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_DX" of the BASS library.
    /// </summary>
    public class DirectXOutdatedBASSAudioException : BASSAudioException
    { public DirectXOutdatedBASSAudioException() : base(39, "DirectX is outdated.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_TIMEOUT" of the BASS library.
    /// </summary>
    public class TimeoutBASSAudioException : BASSAudioException
    { public TimeoutBASSAudioException() : base(40, "Connected timed out.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_FILEFORM" of the BASS library.
    /// </summary>
    public class UnsupportedFileFormatBASSAudioException : BASSAudioException
    { public UnsupportedFileFormatBASSAudioException() : base(41, "Unsupported file format.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_SPEAKER" of the BASS library.
    /// </summary>
    public class SpeakerUnavailableBASSAudioException : BASSAudioException
    { public SpeakerUnavailableBASSAudioException() : base(42, "Speaker is unavailable.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_VERSION" of the BASS library.
    /// </summary>
    public class InvalidVersionBASSAudioException : BASSAudioException
    { public InvalidVersionBASSAudioException() : base(43, "Incompatible BASS Library version.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_CODEC" of the BASS library.
    /// </summary>
    public class CodecNotAvailableBASSAudioException : BASSAudioException
    { public CodecNotAvailableBASSAudioException() : base(44, "Request codec is not available.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_ENDED" of the BASS library.
    /// </summary>
    public class ChannelEndedBASSAudioException : BASSAudioException
    { public ChannelEndedBASSAudioException() : base(45, "This channel has ended.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_BUSY" of the BASS library.
    /// </summary>
    public class DeviceBusyBASSAudioException : BASSAudioException
    { public DeviceBusyBASSAudioException() : base(46, "Device is busy.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_UNSTREAMABLE" of the BASS library.
    /// </summary>
    public class FileUnstreamableBASSAudioException : BASSAudioException
    { public FileUnstreamableBASSAudioException() : base(47, "File is unstreamable.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_FORM_DECLINED" of the additional BASS audio format support plugin to the BASS library.
    /// </summary>
    public class ACMCodecSelectionFailedBASSAudioException : BASSAudioException
    { public ACMCodecSelectionFailedBASSAudioException() : base(2000, "ACM codec selection cancelled.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_DENIED" of the chromium browser communication plugin to the BASS library.
    /// </summary>
    public class CastDeniedBASSAudioException : BASSAudioException
    { public CastDeniedBASSAudioException() : base(2100, "Access denied.") { } }

    /// <summary>
    /// Represents errors that result from the "BASS_ERROR_INCLUDE" of the SoundFont related additional audio format support plugin to the BASS library.
    /// </summary>
    public class SFZIncludeFailedBASSAudioException : BASSAudioException
    { public SFZIncludeFailedBASSAudioException() : base(7000, "SFZ include file could not be opened.") { } }
}
