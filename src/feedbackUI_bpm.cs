/*
 * Shows the_bpm as on-screen text every frame and steps it by one through incBPM and decBPM, which
 * also push the new value to the sequencer object's ChucK instance as _bpm.
 */
using UnityEngine;
using TMPro;

public class feedbackUI_bpm : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI mText;
    public GameObject sequencer;
    /// <summary>
    /// PolySequencer5.updateBPM reads this every frame and sends it to ChucK as _bpm.
    /// </summary>
    public float the_bpm = 80f;

    private PolySequencer5 seq_script;

    void Start()
    {
    }

    void Update()
    {
        mText.text = "bpm: " + the_bpm.ToString();
    }

    public void incBPM()
    {
        // The sequencer component is looked up on every call, and the ChucK component is then
        // fetched from that same object.
        seq_script = sequencer.GetComponent<PolySequencer5>();
        the_bpm += 1;
        seq_script.GetComponent<ChuckSubInstance>().SetFloat("_bpm", the_bpm);
    }

    public void decBPM()
    {
        seq_script = sequencer.GetComponent<PolySequencer5>();
        the_bpm -= 1;
        seq_script.GetComponent<ChuckSubInstance>().SetFloat("_bpm", the_bpm);
    }
}
