/*
 * Configures a home-screen side button from a MenuButtonData: localized title, icon sprite,
 * navigation target and a tutorial target name of the form "HomeScreenButton_<key>".
 */
using Prilalio.Localization;
using UnityEngine;
using UnityEngine.UI;

public class HomeScreenLeftPanelButton : NavigationButton
{
    public Text Text;
    public Image Icon;

    const string HomeScreenButtonTutorialTargetPrefix = "HomeScreenButton";

    public void Initialize(MenuButtonData buttonData, ScreenManager.Traversal traversalType)
    {
        if (buttonData != null)
        {
            if (Text != null)
            {
                string localizedTitle;
                // The lookup writes into localizedTitle through an out parameter, and that value
                // is shown as is.
                LocalizationManager.GetInstance().GetLocalizedString(buttonData.LocalizedTextUID, out localizedTitle);
                Text.text = localizedTitle;
            }

            if (Icon != null)
            {
                Icon.sprite = AssetLoader.Instance.GetAssetByKey<Sprite>(buttonData.IconKey);
            }

            ScreenName = buttonData.Target;

            TutorialTarget targetComp = gameObject.GetComponent<TutorialTarget>();

            if (targetComp != null)
            {
                targetComp.Name = string.Format("{0}_{1}", HomeScreenButtonTutorialTargetPrefix, buttonData.Key);
            }
        }

        // Applied even when buttonData is null, so the traversal type is always set.
        TraversalType = traversalType;
    }
}
