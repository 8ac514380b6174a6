/*
 * Holds the identity and state of one playback device in properties that can't change after
 * construction. Two devices are equal only when both are BASS devices with the same numeric id.
 */
namespace Bribenia.Audio.BASS
{
    using System;

    public class BASSAudioDevice : IAudioDevice, IEquatable<IAudioDevice>
    {
        public int DeviceId { get; private set; }

        public string Name { get; private set; }

        public string Driver { get; private set; }

        public int Flags { get; private set; }

        public bool IsActive { get; private set; }

        public BASSAudioDevice(int deviceId, string name, string driver, int flags, bool active)
        {
            DeviceId = deviceId;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Driver = driver;
            Flags = flags;
            IsActive = active;
        }

        public override string ToString()
        {
            return Name;
        }

        public bool Equals(IAudioDevice other)
        {
            // Any device that isn't a BASSAudioDevice compares unequal; two BASS devices with the
            // same DeviceId are equal even if their name, driver or flags differ.
            return !(other is BASSAudioDevice device) ? false : device.DeviceId == DeviceId;
        }
    }
}
