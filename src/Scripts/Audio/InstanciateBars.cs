using UnityEngine;

public class InstanciateBars : MonoBehaviour
{
    //SoundBar Prifab GameObject
    public GameObject _soundBarPrefab;
    /// <summary>
    /// One bar per spectrum bin; the length has to match VisualizerManager._samples, which Update
    /// indexes by bar number.
    /// </summary>
    private GameObject[] _sampleBar = new GameObject[512];

    // Start is called before the first frame update
    void Start()
    {
        //// Instantiates _soundBarPrefab for each _sample
        for (int _bar = 0; _bar < _sampleBar.Length; _bar++)
        {
            GameObject _instanceSampleBar = Instantiate(_soundBarPrefab);
            _instanceSampleBar.name = "SampleBar" + _bar;
            _instanceSampleBar.transform.parent = transform;
            // Bars sit one unit apart along x, so 512 bars span x = 0 to 511.
            _instanceSampleBar.transform.position = new Vector3(_bar, 0, 0);
            _sampleBar[_bar] = _instanceSampleBar;
        }
    }

    // Update is called once per frame
    void Update()
    {
        //Scale Bars by the _samples of the VisualizerManager.
        for (int _bar = 0; _bar < _sampleBar.Length; _bar++)
        {
            if (_sampleBar != null)
            {
                // Height is the bin value times 1000 plus 1, so a silent bin still shows a bar one
                // unit tall. For example, 0.002 gives 3. This needs VisualizerManager._singleton
                // to exist before the first Update.
                _sampleBar[_bar].transform.localScale = new Vector3(1, (VisualizerManager._singleton._samples[_bar] * 1000) + 1, 1);
            }
        }
    }
}
