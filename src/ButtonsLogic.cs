/*
 * Switches between the ground base, space base and galaxy views: each click handler activates its
 * own object and deactivates the other two.
 */
using UnityEngine;

public class ButtonsLogic : MonoBehaviour
{
    /// <summary>
    /// All three must be assigned before any click, since each handler touches every one.
    /// </summary>
    public GameObject m_groundBase;
    public GameObject m_spaceBase;
    public GameObject m_galaxy;

    public void OnGroundBaseClick()
    {
        m_groundBase.SetActive(true);
        m_spaceBase.SetActive(false);
        m_galaxy.SetActive(false);
    }

    public void OnSpaceBaseClick()
    {
        m_groundBase.SetActive(false);
        m_spaceBase.SetActive(true);
        m_galaxy.SetActive(false);
    }

    public void OnGalaxyClick()
    {
        m_groundBase.SetActive(false);
        m_spaceBase.SetActive(false);
        m_galaxy.SetActive(true);
    }
}
