using UnityEngine;

/// <summary>
/// Starts the looping background ambience each time the port battle panel is shown.
/// </summary>
public class PortBattlePanelLogic : MonoBehaviour
{
    public AudioSource m_backgroundAmbienceAudioSource;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnEnable()
    {
        // Set before Play so the clip repeats on every enable, whatever the inspector setting.
        m_backgroundAmbienceAudioSource.loop = true;
        m_backgroundAmbienceAudioSource.Play();
    }
}
