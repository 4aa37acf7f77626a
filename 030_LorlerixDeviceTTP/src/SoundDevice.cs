using System;
using System.Runtime.InteropServices;

namespace Lorlerix.Device.TTP
{
    /// <summary>
    /// The unit's loudspeaker: the host's wave output volume in steps of 0 to 10, and mute.
    /// The level is read from the host on first use; mute sets the output to 0 and keeps the step.
    /// </summary>
    public class SoundDevice
    {
        private const uint Steps = 10;
        private uint volume;
        private bool isKnown;
        private bool isMuted;

        [DllImport("winmm.dll")]
        private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        public uint Volume
        {
            get
            {
                if (!isKnown)
                {
                    uint level;
                    waveOutGetVolume(IntPtr.Zero, out level);
                    volume = ((level & 0xFFFF) * Steps + 0x7FFF) / 0xFFFF;
                    isKnown = true;
                }
                return volume;
            }
            set
            {
                volume = Math.Min(value, Steps);
                isKnown = true;
                Apply();
            }
        }

        public bool IsMuted
        {
            get { return isMuted; }
        }

        /// <summary>
        /// The action the mute button offers next.
        /// </summary>
        public string MuteLabel
        {
            get { return isMuted ? "Unmute" : "Mute"; }
        }

        public void Mute()
        {
            isMuted = true;
            Apply();
        }

        public void UnMute()
        {
            isMuted = false;
            Apply();
        }

        private void Apply()
        {
            // Both channels get the same level, in the low and high words.
            uint level = isMuted ? 0 : Volume * 0xFFFF / Steps;
            waveOutSetVolume(IntPtr.Zero, level | (level << 16));
        }
    }
}
