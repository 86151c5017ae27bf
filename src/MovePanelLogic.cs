/*
 * Shared base of the move panels, holding the x and y input fields; SetCoordinates writes both
 * strings into them as given.
 */
using UnityEngine;
using TMPro;

public class MovePanelLogic : MonoBehaviour , ICommonFunctions
{
    // Publics
    public TMP_InputField m_xCoordinatesInputField;

    public TMP_InputField m_yCoordinatesInputField;

    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        
    }

    public void SetCoordinates(string xCoordinates, string yCoordinates)
    {
        m_xCoordinatesInputField.text = xCoordinates;
        m_yCoordinatesInputField.text = yCoordinates;
    }
}
