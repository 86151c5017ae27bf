/*
 * Holds one defense addition of an attack: the defense and how many there are, kept unparsed as
 * the strings it was built from.
 */
using UnityEngine;

public class PortBattleDefenseAdditionLogic
{
    private string m_defense;
    private string m_numberOfDefenses;

    public PortBattleDefenseAdditionLogic(string defense, string numberOfDefenses)
    {
        m_defense = defense;
        m_numberOfDefenses = numberOfDefenses;
    }

    public string GetDefense()
    {
        return m_defense;
    }

    public string GetNumberOfDefenses()
    {
        return m_numberOfDefenses;
    }
}
