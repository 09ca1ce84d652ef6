/*
 * Builds the home screen once, in Start. Any objects it created earlier are destroyed, then one
 * left-panel button is created for each MenuButtonData key listed in the configured left menu
 * layout. It then creates one feature widget for each key in the configured feature layout and
 * sets the version label. Each created object is kept in _instances for Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomeScreen : NavigationScreen
{
    public Text VersionLabel;

    public GameObject ButtonPrefab;
    public GameObject LeftSideButtonPanel;

    public HomeScreenFeature FeaturePrefab;
    public GameObject FeaturePanel;

    // private variables
    private List<GameObject> _instances = new List<GameObject>();

    private void Start()
    {
        Populate();
    }

    private void Populate()
    {
        Clear();

        PopulateLeftSidePanel();
        PopulateFeaturePanel();

        //Set the version of labels
        SetVersion();
    }

    private void SetVersion()
    {
        VersionLabel.text = AssetHelpers.GetVersionLabelString();
    }

    private void PopulateLeftSidePanel()
    {
        if (ButtonPrefab != null && LeftSideButtonPanel != null)
        {
            // The layout key comes from GameData.Config; if it has no layout data, no buttons are
            // built.
            LeftMenuLayoutData data = GameData.Content.GetData<LeftMenuLayoutData>(GameData.Config.LeftMenuLayout);
            if (data != null)
            {
                foreach (string buttonDataKey in data.Buttons)
                {
                    // Buttons follow the order of the layout list, and keys with no MenuButtonData
                    // are skipped.
                    MenuButtonData buttonData = GameData.Content.GetData<MenuButtonData>(buttonDataKey);
                    if (buttonData != null)
                    {
                        GameObject instance = Instantiate(ButtonPrefab, LeftSideButtonPanel.transform);
                        if (instance != null)
                        {
                            HomeScreenLeftPanelButton homeScreenLeftPanelButton = instance.GetComponent<HomeScreenLeftPanelButton>();
                            if (homeScreenLeftPanelButton != null)
                            {
                                homeScreenLeftPanelButton.Initialize(buttonData, ScreenManager.Traversal.Root);
                            }

                            // The instance is tracked even when it lacks the button component, so
                            // Clear still removes it.
                            _instances.Add(instance);
                        }
                    }
                }

            }

        }
    }

    private void PopulateFeaturePanel()
    {
        if (FeaturePanel != null && FeaturePrefab != null)
        {
            HomeScreenFeaturePanelLayoutData data = GameData.Content.GetData<HomeScreenFeaturePanelLayoutData>(GameData.Config.HomescreenFeatureLayout);
            if (data != null)
            {
                foreach (string featureKey in data.Features)
                {
                    // A widget is created for every key without checking its data here; the widget
                    // is given the key itself.
                    HomeScreenFeature featureInstance = Instantiate<HomeScreenFeature>(FeaturePrefab, FeaturePanel.transform);
                    if (featureInstance != null)
                    {
                        _instances.Add(featureInstance.gameObject);
                        featureInstance.SetFeatureKey(featureKey);
                    }
                }
            }
        }
    }

    // remove all instantiated objects
    private void Clear()
    {
        // Destroying and then emptying the list lets Populate run again without leaving
        // duplicates.
        foreach (var i in _instances)
        {
            Destroy(i);
        }
        _instances.Clear();
    }
}
