using System.Collections.Generic;
using UnityEngine;

public class CloseUILogic : MonoBehaviour
{
    public GameObject m_currentObject;

    public List<GameObject> m_childrenObjects;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Children are hidden explicitly so they stay hidden when the panel is reactivated later.
    /// Activating a parent does not reactivate inactive children.
    /// </summary>
    public void CloseCurrentUIClick()
    {
        foreach (GameObject childObject in m_childrenObjects)
        {
                childObject.SetActive(false);

        }

        m_currentObject.SetActive(false);
    }
}
