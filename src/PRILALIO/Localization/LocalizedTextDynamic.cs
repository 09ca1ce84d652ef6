/*
 * Localized text whose database string is a composite format template filled from the Arguments
 * array. SetArg stores one argument as a string and redraws the text. SetText runs string.Format
 * before writing to the Text component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Prilalio.Localization
{
    public class LocalizedTextDynamic : LocalizedText
    {
        public string[] Arguments;

        public void SetArg(int argIndex, object value)
        {
            // The index must already exist in Arguments. For example, with two arguments, index 2
            // is rejected and logged.
            if (argIndex >= 0 && argIndex < Arguments.Length)
            {
                Arguments[argIndex] = value.ToString();
                UpdateText();
            }
            else
            {
                Debug.LogError("LocalizedTextDynamic: Trying to set argument on out of range index!");
            }
        }

        protected override void SetText(string localizedText)
        {
            Text text = GetComponent<Text>();

            if (text == null)
            {
                Debug.LogError(string.Format("Failed to find text component for localized text with key: \"{0}\"", Key));
                return;
            }

            try
            {
                // Format throws FormatException when the template refers to a missing index, such
                // as "{2}" with two arguments, so a marker text is shown instead.
                localizedText = string.Format(localizedText, Arguments);
            }
            catch (FormatException exception)
            {
                Debug.LogWarning(exception.Message);
                localizedText = "***NOT ENOUGH ARGUMENTS!***";
            }            

            text.text = localizedText;
        }
    }
}
