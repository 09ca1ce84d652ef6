/*
 * Holds a factor row's three texts: name, raw value, weighted score.
 */
using UnityEngine;
using UnityEngine.UI;

public class AIParameterVisualizationEntryRow : MonoBehaviour
{
    public Text Label;
    public Text Value;
    public Text Score;
}
