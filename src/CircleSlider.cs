/*
 * While b is true, fills the attached Image from 0 toward 1 at speed units per second and loops
 * back to 0. Progress is shown as a percentage on a Text when one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleSlider : MonoBehaviour
{

    public bool b = true;
    public float speed = 0.5f;

    public Image image;

    float time;

    public Text progress;

    void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {

        if (b)
        {
            time += Time.deltaTime * speed;

            image.fillAmount = time;

            if (progress)
            {
                // The int cast truncates, so a fill of 0.457 shows "45%".
                progress.text = ((int)(image.fillAmount * 100)).ToString() + "%";
            }

            // Resets only after time passes 1, so the last frame of each cycle shows full.
            if (time > 1)
                time = 0;
        }
    }
}
