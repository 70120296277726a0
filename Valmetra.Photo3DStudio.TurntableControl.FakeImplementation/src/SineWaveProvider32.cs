/*
 * Generates a mono sine tone whose frequency is requested from a callback for every sample, which
 * lets the caller change the pitch while audio plays.
 */
using System;
using Microsoft.Win32;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    /// <summary>
    /// Simple Sine wave provider for testing, 32 bit IEEE float
    /// </summary>
    internal class SineWaveProvider32 : WaveProvider32
    {
        public SineWaveProvider32(Func<float> frequencyProvider)
        {
            this._frequencyProvider = frequencyProvider;
            this.Amplitude = 0.25f; // let's not hurt our ears            
        }

        public float Amplitude { get; set; }

        public override int Read(float[] buffer, int offset, int sampleCount)
        {
            int sampleRate = this.WaveFormat.SampleRate;
            for (int n = 0; n < sampleCount; n++)
            {
                // The sample counter resets after one second of samples so it stays bounded. The
                // phase stays continuous across that reset only for whole-number frequencies.
                buffer[n + offset] = (float) (this.Amplitude * Math.Sin((2 * Math.PI * this._sample * this._frequencyProvider.Invoke()) / sampleRate));
                this._sample++;
                if (this._sample >= sampleRate) this._sample = 0;
            }
            // Always fills the full request, so playback never ends by itself.
            return sampleCount;
        }

        private readonly Func<float> _frequencyProvider;
        private int _sample;
    }
}
