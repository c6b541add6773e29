// Stand-in for the Unity engine (a host these machines lack): AudioClip and AudioSource. The audio
// device is stood in: no sound comes out, but a playing clip's time advances in real time.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum AudioType { MPEG }

    public enum FFTWindow { Blackman }

    public sealed class AudioClip : Object
    {
        internal float[] data;
        internal int channels, frequency;

        public float length => data.Length / (float)channels / frequency;
    }

    public sealed class AudioSource : MonoBehaviour
    {
        readonly Stopwatch watch = new Stopwatch();
        AudioClip _clip;
        double offset;
        bool paused;

        public AudioClip clip
        {
            get => _clip;
            set
            {
                _clip = value;
                watch.Reset();
                offset = 0;
                paused = false;
            }
        }

        public float time => clip == null ? 0 : (float)Math.Min(offset + watch.Elapsed.TotalSeconds, clip.length);
        public bool isPlaying => watch.IsRunning && time < clip.length;

        /// <summary> Plays the clip from its start, or on from where Pause left it. </summary>
        public void Play()
        {
            if (clip == null) return;
            if (!paused) offset = 0;
            paused = false;
            watch.Restart();
        }

        public void Pause()
        {
            if (!isPlaying) return;
            offset = time;
            watch.Reset();
            paused = true;
        }

        /// <summary> Magnitudes of the playing clip's samples around time; zeros when nothing plays. </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples);
            if (!isPlaying) return;
            int size = samples.Length * 2, start = (int)(time * clip.frequency) - samples.Length;
            double[] signal = new double[size];
            for (int i = 0; i < size; i++)
            {
                int frame = start + i;
                if (frame >= 0 && frame * clip.channels < clip.data.Length) signal[i] = clip.data[frame * clip.channels + channel];
            }
            new FftSharp.Windows.Blackman().ApplyInPlace(signal);
            System.Numerics.Complex[] spectrum = FftSharp.FFT.Forward(signal);
            for (int i = 0; i < samples.Length; i++) samples[i] = (float)(spectrum[i].Magnitude / samples.Length);
        }
    }
}
