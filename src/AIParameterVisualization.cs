/*
 * Builds a debug list of AI intentions. Each AddIntention call clones the hidden entry template
 * under this object, then reorders every entry created so far by score and hides the ones that
 * should not show. Entries with no positive score are hidden. A skill shows only once, on its
 * first positive entry in sorted order, so later entries for the same skill id are hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using Simulation;
using static Simulation.AIHelpers;

public class AIParameterVisualization : MonoBehaviour
{
	public AIParameterVisualizationEntry EntryTemplate;

    const int MaxIntentions = 500;

    List<AIParameterVisualizationEntry> _entryInstances = new List<AIParameterVisualizationEntry>();

	/// <summary>
	/// The template is only a clone source, so it is hidden; AddIntention activates each clone one
	/// by one.
	/// </summary>
	void Start()
	{
		if (EntryTemplate != null)
		{
			EntryTemplate.gameObject.SetActive(false);
		}
	}

	public void AddIntention(Intention intention)
	{ 
		if (EntryTemplate != null)
		{
			AIParameterVisualizationEntry newInstance = GameObject.Instantiate(EntryTemplate, transform);

			if (newInstance != null)
			{
				newInstance.SetIntention(intention);
				newInstance.gameObject.SetActive(true);

				_entryInstances.Add(newInstance);
			}
		}

        // Entries are never removed, so the sort covers every intention added since this component
        // was created.
        List<Intention> sortedIntentions = new List<Intention>();
        foreach(AIParameterVisualizationEntry entry in _entryInstances)
        {
            sortedIntentions.Add(entry._intention);
        }

        sortedIntentions.Sort(new Simulation.AIHelpers.IntentionScoreSorter());
        {
            // Shown entries get sibling positions 10, 11, 12 and so on in sorted order, and hidden
            // ones do not use up a position. Once the position reaches MaxIntentions, entries are
            // still placed but hidden.
            int sortedIndex = 10;
            List<string> skillsAddedToList = new List<string>();

            foreach (Intention sortedIntention in sortedIntentions)
            {
                // Finds the entry holding this intention; the break stops at the first match.
                foreach (AIParameterVisualizationEntry entry in _entryInstances)
                {
                    if (entry._intention == sortedIntention)
                    {
                        if (entry._intention.score <= 0)
                        {
                            entry.gameObject.SetActive(false);
                        }
                        else
                        {
                            entry.transform.SetSiblingIndex(sortedIndex);
                            entry.gameObject.SetActive(sortedIndex < MaxIntentions);

                            if (entry._intention.actionType == Action.Type.Skill)
                            {
                                if (!skillsAddedToList.Contains(entry._intention.skill.Id))
                                {
                                    skillsAddedToList.Add(entry._intention.skill.Id);
                                    ++sortedIndex;
                                }
                                else
                                {
                                    //don't want multiple versions of the same skill, one is enough
                                    entry.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                ++sortedIndex;
                            }
                        }

                        break;
                    }
                }
            }
        }
	}
}
