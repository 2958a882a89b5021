using UnityEngine;
using ArabicSupport;

public class FixGUITextCS : MonoBehaviour {
    public string text;
    public bool tashkeel = true;
    public bool hinduNumbers = true;

    // Use this for initialization
    void Start () {
        // Fixed only once in Start, so text changed afterwards is not reshaped.
        gameObject.guiText.text = ArabicFixer.Fix(text, tashkeel, hinduNumbers);
    }

    // Update is called once per frame
    void Update () {

    }
}
