/*
 * Shows an elemental advantage as a tinted, rotated image plus an optional percentage. Awake fills
 * the color and rotation tables, indexed by ElementalAdvantage, from the inspector colors.
 * Initialize picks an entry and updates Image and Number. Awake has to have run first; otherwise
 * the tables hold zero values.
 */
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;

public class TankTargetIndicator : MonoBehaviour
{
    public Image Image;
    public Text Number;

    public Color AdvantageColor;
    public Color NeutralColor;
    public Color DisadvantageColor;

    public int NeutralAdvantage = 100;

    public enum ElementalAdvantage : int
    {
        Advantage = 0,
        Neutral = 1,
        Disadvantage = 2,
        COUNT = 3,
    };

    private Color[] ColorArray = new Color[(int) ElementalAdvantage.COUNT];
    private float[] OrientationArray = new float[(int) ElementalAdvantage.COUNT];

    public void Awake()
    {
        ColorArray[(int) ElementalAdvantage.Advantage] = AdvantageColor;
        ColorArray[(int) ElementalAdvantage.Neutral] = NeutralColor;
        ColorArray[(int) ElementalAdvantage.Disadvantage] = DisadvantageColor;

        OrientationArray[(int) ElementalAdvantage.Advantage] = 0;
        OrientationArray[(int) ElementalAdvantage.Neutral] = 0;
        // Disadvantage reuses the same image turned upside down.
        OrientationArray[(int) ElementalAdvantage.Disadvantage] = 180.0f;
    }

    public void Initialize(ElementalAdvantage advantage, int advantageValue)
    {
        int index = (int)advantage;
        // A value above NeutralAdvantage forces the Advantage entry whatever was passed. For
        // example, with NeutralAdvantage 100, Disadvantage with 120 shows the Advantage color and
        // no rotation.
        if (advantageValue > NeutralAdvantage)
            index = (int) ElementalAdvantage.Advantage;

        if (Image != null)
        {
            Image.color = ColorArray[(int) index];
            Image.transform.rotation = Quaternion.Euler(0, 0, OrientationArray[(int) index]);
        }

        if (Number != null)
        {
            // The percentage appears only when it differs from NeutralAdvantage: 80 shows "80%",
            // while 100 hides the text.
            Number.gameObject.SetActive(advantageValue != NeutralAdvantage);

            if (advantageValue != NeutralAdvantage)
                Number.text = string.Format("{0}%", advantageValue);
        }
    }
}
