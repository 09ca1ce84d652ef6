/*
 * Compares two Unity gradients by evaluating both at a few fixed positions and checking the colors
 * for equality.
 */
using UnityEngine;

public class GradientComparer
{
    public static bool CompareGradient(Gradient gradient0, Gradient gradient1)
    {

        return false;
    }

    public static bool EqualStartEnd(Gradient gradient0, Gradient gradient1)
    {
        bool areEqual = true;

        // Checks positions 0 and 1 only.
        for (int i = 0; i < 2; i++)
        {
            if (gradient0.Evaluate(i) != gradient1.Evaluate(i))
            {
                areEqual = false;
                break;
            }
        }

        return areEqual;
    }

    public static bool EqualStartMiddleEnd(Gradient gradient0, Gradient gradient1)
    {
        bool areEqual = true;

        // Checks positions 0, 0.5 and 1.
        for(int i = 0; i < 3; i++)
        {
            if(gradient0.Evaluate(i*0.5f) != gradient1.Evaluate(i*.5f))
            {
                areEqual = false;
                break;
            }
        }

        return areEqual;
    }

    public static bool Equal(Gradient gradient0, Gradient gradient1, int comparePoints)
    {
        bool areEqual = true;

        // Samples comparePoints evenly spaced positions from 0 to 1; for example 5 gives 0, 0.25,
        // 0.5, 0.75 and 1. A negative count is made positive, and zero checks nothing and returns
        // true.
        comparePoints = Mathf.Abs(comparePoints);

        for (int i = 0; i < comparePoints; i++)
        {
            if (gradient0.Evaluate((float)i / ((float)comparePoints - 1)) != gradient1.Evaluate((float)i / ((float)comparePoints - 1)))
            {
                areEqual = false;
                break;
            }
        }

        return areEqual;
    }
}
