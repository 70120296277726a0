/*
 * Adapts NAudio's byte-based IWaveProvider to subclasses that produce 32-bit float samples,
 * defaulting to 44100 Hz mono IEEE float.
 */
using Microsoft.Win32;
using NAudio.Wave;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    /// <summary>
    /// Simplified WaveProvider that works around there being no Read method
    /// Just implement Read(float[] buffer, int offset, int sampleCount) instead
    /// </summary>
    internal abstract class WaveProvider32 : IWaveProvider
    {
        protected WaveProvider32()
            : this(44100, 1)
        {
        }

        protected WaveProvider32(int sampleRate, int channels)
        {
            this.SetWaveFormat(sampleRate, channels);
        }

        public WaveFormat WaveFormat { get; private set; }
        public void SetWaveFormat(int sampleRate, int channels)
        {
            this.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
        }

        public abstract int Read(float[] buffer, int offset, int sampleCount);

        public int Read(byte[] buffer, int offset, int count)
        {
            // WaveBuffer views the same byte array as floats, so the offset and count are divided
            // by 4 bytes per sample and the result is multiplied back. A 4410-byte request yields
            // 1102 samples and returns 4408 bytes.
            WaveBuffer waveBuffer = new WaveBuffer(buffer);
            int sampleCount = count / 4;
            return Read(waveBuffer.FloatBuffer, offset / 4, sampleCount)*4;
        }
    }
}
