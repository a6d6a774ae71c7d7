// Stand-in for NAudio's MediaFoundationResampler, which needs Windows Media Foundation (mfplat.dll).
// Built in only off Windows. Resamples with NAudio's managed WdlResamplingSampleProvider, mixes the
// source channels down to the output's channel count and writes 8-bit unsigned PCM, what Styler asks for.
using System;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public class MediaFoundationResampler : IWaveProvider, IDisposable
    {
        readonly ISampleProvider resampler;
        readonly WaveFormat outputFormat;
        readonly int sourceChannels;
        float[] samples = new float[0];

        public MediaFoundationResampler(IWaveProvider source, WaveFormat outputFormat)
        {
            this.outputFormat = outputFormat;
            sourceChannels = source.WaveFormat.Channels;
            resampler = new WdlResamplingSampleProvider(source.ToSampleProvider(), outputFormat.SampleRate);
        }

        public WaveFormat WaveFormat { get { return outputFormat; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            int channels = outputFormat.Channels;
            int frames = count / channels;
            if (samples.Length < frames * sourceChannels) samples = new float[frames * sourceChannels];
            frames = resampler.Read(samples, 0, frames * sourceChannels) / sourceChannels;
            int o = offset;
            for (int f = 0; f < frames; f++)
                for (int c = 0; c < channels; c++)
                {
                    float s = 0;
                    if (channels == sourceChannels) s = samples[f * sourceChannels + c];
                    else
                    {
                        for (int i = 0; i < sourceChannels; i++) s += samples[f * sourceChannels + i];
                        s /= sourceChannels;
                    }
                    s = Math.Max(-1f, Math.Min(1f, s));
                    buffer[o++] = (byte)Math.Round(128 + s * 127);
                }
            return o - offset;
        }

        public void Dispose() { }
    }
}
