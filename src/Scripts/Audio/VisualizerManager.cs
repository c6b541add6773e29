using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class VisualizerManager : MonoBehaviour
{
    /// <summary> Singleton </summary>
    public static VisualizerManager _singleton;

    /// <summary>
    /// Audio Visualiation
    /// </summary>
    private AudioSource _audioSource;
    [Header ("Audio Visualization")]
    public float[] _samples = new float [512];
    public float[] _freqBand = new float [8];

    #region MonoBehaviors

    /// <summary>
    /// Only the first instance survives scene loads; any later one destroys its whole GameObject,
    /// AudioSource included.
    /// </summary>
    private void Awake ()
    {
        if (_singleton == null)
        {
            _singleton = this;
            _audioSource = GetComponent<AudioSource> ();
            DontDestroyOnLoad (this.gameObject);
        }
        else
        {
            Destroy (this.gameObject);
        }
    }

    void Start ()
    {
    }

    void Update ()
    {
        GetSpectrumAudioSource ();
        // Must run after GetSpectrumAudioSource so the bands use this frame's samples.
        GetFrequencyBands ();
    }

    #endregion;

    #region Audio Visualiation

    /// <summary>
    /// Audio Spectrum visualiation data data has different levels of detail depending on window type
    /// </summary>
    void GetSpectrumAudioSource ()
    {
        _audioSource.GetSpectrumData (_samples, 0, FFTWindow.Blackman);
    }

    /// <summary>
    /// Group the samples in 8 different buckets, Audio Spectrum data
    /// </summary>
    void GetFrequencyBands ()
    {  
        int _count = 0;

        for (int i = 0; i < 8; i++)
        {
            float _average = 0;
            // Band i takes 2^(i+1) bins: 2, 4, 8 … 256. That is 510 bins in total, so the last 2
            // of the 512 are never read.
            int _sampleCount = ((int)Mathf.Pow (2, i)) * 2;

            for (int j = 0; j < _sampleCount; j++)
            {
                // Each bin is weighted by its 1-based index, which lifts the higher, quieter bins.
                _average += _samples [_count] * (_count + 1);
                _count++;
            }

            // _count is the running total of bins read so far, not the size of this band. For
            // example, band 1 divides by 6 and band 7 by 510.
            _average /= _count;
            _freqBand[i]  = _average * 10;
        }
    }

    #endregion
}
