using UnityEngine;

/// <summary>
/// University building; its panel opens the university screen.
/// </summary>
public class UniversityBuildingLogic : GroundBuildingLogic
{
    public GameObject m_university;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void GetInformation()
    {

    }

    public void OnEnterUniversityClick()
    {
        m_university.SetActive(true);
    }
}
