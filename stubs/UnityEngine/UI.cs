// Stand-in for the Unity engine (a host these machines lack): the UI components that the scripts
// read and write (UnityEngine.UI and TextMesh Pro).
namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn { get; set; }
    }

    public class Image : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
    }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
    }
}
