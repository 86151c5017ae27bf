/*
 * Writes a slider value to the Text on this object as a rounded percentage, so 0.456 shows "46%".
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderValuePass : MonoBehaviour
{

    Text progress;

    void Start()
    {
        progress = GetComponent<Text>();
    }

    public void UpdateProgress(float content)
    {
        progress.text = Mathf.Round(content * 100.0f).ToString() + "%";
    }
}
