/*
 * Shows one instance at a time from the Prefab array. A steps to the previous entry and D to the
 * next, wrapping at both ends.
 */
using UnityEngine;

public class PreviousAndNext_Shield02fx : MonoBehaviour
{
    public GameObject[] Prefab; 
    int number; 
    GameObject currentInstance;
    /// <summary>
    /// Blocks a second step until A or D is released. OnGUI can run more than once per frame while
    /// GetKeyDown stays true, so without this flag one press could step twice.
    /// </summary>
    bool IsPressed; 

    void Start()
    {
        ChangeCurrent(0);
    }

    void OnGUI()
    {
        if (Input.GetKeyUp("a")||Input.GetKeyUp("d"))
            IsPressed = false;     
        
        if (IsPressed == false && Input.GetKeyDown("a"))
        {
            IsPressed = true;
            ChangeCurrent(-1);
        }
        if (IsPressed == false && Input.GetKeyDown("d"))
        {
            IsPressed = true;
            ChangeCurrent(1);
        }

    }

    /// <summary>
    /// Wraps the index: with three prefabs, 2 plus 1 becomes 0 and 0 minus 1 becomes 2. Start
    /// passes 0 so the first prefab spawns. The old instance is destroyed before the new one is
    /// created.
    /// </summary>
    void ChangeCurrent(int delta)
    {
        number += delta;

        if (number > Prefab.Length - 1)
            number = 0;
        else if (number < 0)
            number = Prefab.Length - 1;

        if (currentInstance != null)
            Destroy(currentInstance);

        currentInstance = Instantiate(Prefab[number]);

    }

}
