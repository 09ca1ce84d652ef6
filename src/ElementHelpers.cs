/*
 * Maps a simulation element to its display color, parsed from fixed hex strings.
 */
using UnityEngine;

public class ElementHelpers
{
    public static Color GetColorFromElement(Simulation.Element element)
    {
        // Elements other than Red, Green and Blue fall through the switch and keep white.
        Color toReturn = Color.white;
        switch (element)
        {
            case Simulation.Element.Red:
                ColorUtility.TryParseHtmlString("#E55757FF", out toReturn);
                break;
            case Simulation.Element.Green:
                ColorUtility.TryParseHtmlString("#4BA73FFF", out toReturn);
                break;
            case Simulation.Element.Blue:
                ColorUtility.TryParseHtmlString("#4696BDFF", out toReturn);
                break;
        }

        return toReturn;
    }

}
