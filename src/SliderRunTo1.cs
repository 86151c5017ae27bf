/*
 * Raises the attached Slider's value at speed per second. Once time passes 1 it clears b and
 * resets time, so it stops; setting b true again restarts from 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderRunTo1 : MonoBehaviour
{

    public bool b = true;
    public float speed = 0.5f;

    public Slider slider;

    float time;


    void Start()
    {
        slider = GetComponent<Slider>();
    }

    void Update()
    {

        if (b)
        {
            time += Time.deltaTime * speed;

            slider.value = time;

            if (time > 1)
            {
                b = false;
                time = 0;
            }

        }
    }
}
