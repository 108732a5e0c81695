// Stand-in for Unity's UI widgets (UnityEngine.UI): each holds what it shows; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour { public string text = ""; }
    public class InputField : MonoBehaviour { public string text = ""; }
    public class Image : MonoBehaviour { public Sprite sprite; }
    public class RawImage : MonoBehaviour { public Texture2D texture; }

    public class ScrollRect : MonoBehaviour
    {
        public float horizontalNormalizedPosition, verticalNormalizedPosition;
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData { public string text; }
        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// Stores any number as given, unlike Unity, which clamps the value into the options'
        /// range.
        /// </summary>
        public int value { get; set; }
        public void ClearOptions() => options.Clear();

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) this.options.Add(new OptionData { text = option });
        }
    }
}
