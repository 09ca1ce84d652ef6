/// <summary>
/// Answers tutorial progress questions from step indices. IsTutorialCompleted returns true when the
/// key has no TutorialData, false when the player has no progress record, and otherwise whether the
/// progress equals the highest step index. The step scans use int.MaxValue or int.MinValue as a
/// not-found mark and return -1 instead: with steps 0, 2 and 5, GetNextStep after 2 gives 5 and
/// after 5 gives -1, GetLowestStepIndex gives 0 and GetHighestStepIndex gives 5; with no steps,
/// each returns -1.
/// </summary>
public class TutorialHelpers
{
    public static bool IsTutorialCompleted(string key)
    {
        var result = true;
        var tutorialData = GameData.Content.GetData<TutorialData>(key);
        if (tutorialData != null)
        {
            var tutorialProgress = GameData.Player.GetTutorialProgress(key);
            if (tutorialProgress != null)
            {
                result = tutorialProgress.Value == GetHighestStepIndex(tutorialData);
            }
            else
            {
                result = false;
            }
        }

        return result;
    }

    public static int GetNextStep(TutorialData tutorialData, int lastCompletedIndex)
    {
        int result = int.MaxValue;
        foreach (var step in tutorialData.Steps)
        {
            if (step.Index > lastCompletedIndex && step.Index < result)
            {
                result = step.Index;
            }
        }
        if (result == int.MaxValue)
        {
            result = -1;
        }
        return result;
    }

    public static int GetLowestStepIndex(TutorialData tutorialData)
    {
        int result = int.MaxValue;
        foreach (var step in tutorialData.Steps)
        {
            if (step.Index < result)
            {
                result = step.Index;
            }
        }
        if (result == int.MaxValue)
        {
            result = -1;
        }
        return result;
    }

    public static int GetHighestStepIndex(TutorialData tutorialData)
    {
        int result = int.MinValue;
        foreach (var step in tutorialData.Steps)
        {
            if (step.Index > result)
            {
                result = step.Index;
            }
        }
        if (result == int.MinValue)
        {
            result = -1;
        }
        return result;
    }
}
