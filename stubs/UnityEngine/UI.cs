// Stand-in for Unity's UI package (UnityEngine.UI): Dropdown, holding its options and shown caption.
using System.Collections.Generic;

namespace UnityEngine.UI;

public class Dropdown : MonoBehaviour
{
    public class OptionData
    {
        public string text;
        public OptionData() { }
        public OptionData(string text) { this.text = text; }
    }

    public List<OptionData> options = new List<OptionData>();
    int selected;

    /// <summary>The selected index; setting it clamps to the options and refreshes the caption.</summary>
    public int value
    {
        get => selected;
        set { selected = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); RefreshShownValue(); }
    }

    /// <summary>What the caption shows (Unity's captionText.text): options[value].text after RefreshShownValue.</summary>
    public string shownText { get; private set; } = "";

    public void RefreshShownValue() =>
        shownText = selected >= 0 && selected < options.Count ? options[selected].text ?? "" : "";
}
