/*
 * Each frame, fills the public 512-entry _samples array with channel 0 spectrum data from the
 * attached AudioSource, using a Blackman window.
 */
using UnityEngine;

[RequireComponent (typeof(AudioSource))]
public class AudioVisualiation : MonoBehaviour
{
    //Variable Setup
    [SerializeField]
    private AudioSource _audioSource;
    public float[] _samples = new float[512];

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        GetSpectrumAudioSource();
    }

    void GetSpectrumAudioSource()
    {
        _audioSource.GetSpectrumData(_samples, 0, FFTWindow.Blackman);
    }
}
