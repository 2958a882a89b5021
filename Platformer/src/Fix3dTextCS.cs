using ArabicSupport;

public class Fix3dTextCS : UnityEngine.MonoBehaviour {
    public string text;
    public bool tashkeel = true;
    public bool hinduNumbers = true;

    // Use this for initialization
    void Start () {
        // Reshaped only once in Start, so later edits to text are not shown; needs a TextMesh on
        // this object.
        gameObject.GetComponent<UnityEngine.TextMesh>().text = ArabicFixer.Fix(text, tashkeel, hinduNumbers);
    }

    // Update is called once per frame
    void Update () {
	
	}
}
