/*
 * While b is true, fills the attached Image from 0 toward 1 at speed per second, restarting from 0
 * once time passes 1.
 */
using UnityEngine;
using UnityEngine.UI;


public class SimpleProgress1 : MonoBehaviour
{

    public bool b = true;
    public Image image;
    /// <summary>
    /// Has no default, so nothing moves until a value is set in the inspector.
    /// </summary>
    public float speed;

    float time;

    public void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {

        if (b)
        {
            time += Time.deltaTime * speed;

            image.fillAmount = time;

            if (time > 1)
                time = 0;
        }
    }

}
