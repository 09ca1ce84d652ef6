/*
 * Declares SkillScriptSegment, the base for every script step, and the singleton that loads and
 * serves skill scripts. In Awake, the first instance registers itself, is kept across scene loads,
 * and reads a JSON directory listing from Resources. It parses each listed file through
 * SkillScriptLoader into a dictionary keyed by script key. A lookup goes through two steps: the
 * inspector's SkillScriptMapping turns a skill key into a script key, and the dictionary returns
 * the script.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;
using Prilalio.Json;

/// <summary>
/// Each subclass parses its own fields in Load, and in CreatePlaybackSegment appends its playback
/// segments to parent. WaitMode is filled in by SkillScriptLoader before Load runs.
/// </summary>
public abstract class SkillScriptSegment
{
    public string Type = string.Empty;
    public PlaybackSegment.EWaitMode WaitMode;
    
    public abstract void CreatePlaybackSegment( string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx );
    public abstract void Load( JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage );
}

public class SkillScriptManager : MonoBehaviour
{
    [System.Serializable]
    public struct SkillScriptMappingDesc
    {
        public string SkillKey;
        public string SkillScriptKey;
    }

    public SkillScriptMappingDesc[] SkillScriptMapping;

    private static SkillScriptManager _instance;
    private Dictionary<string, SkillScript> _loadedSkillScripts = new Dictionary<string, SkillScript>();

    public static SkillScriptManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        if (_instance != null)
        {
            // A second instance removes only this component, not its GameObject, and returns
            // before it could replace _instance or load scripts.
            DestroyImmediate(this);
            return;
        }

        _instance = this;

        DontDestroyOnLoad(this);

        PreloadScripts();
    }

    public void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so a reload event reaches only a live
        // manager.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ReloadSkillScripts, OnReloadSkillScripts);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ReloadSkillScripts, OnReloadSkillScripts);
    }

    private void PreloadScripts()
    {
        // The listing must be a JSON array of objects with "path" and "name". "path" is a
        // Resources path, given without a file extension, and "name" is used only in log messages.
        TextAsset directoryListingText = Resources.Load<TextAsset>("SkillScripts/DirectoryListing");
        if (directoryListingText != null)
        {
            JSONObject directoryListing = new JSONObject(directoryListingText.text); 
            if ( !directoryListing.IsNull && directoryListing.IsArray )
            {
                foreach (JSONObject entry in directoryListing.list)
                {
                    if ( entry.HasField("path") && entry.HasField("name") )
                    {
                        string fileName = entry.GetField("path").str;
                        string description = entry.GetField("name").str;
                        
                        TextAsset scriptText = Resources.Load<TextAsset>( fileName );
                        if ( scriptText != null )
                        {
                            PreloadSingleScript( scriptText.text, description );
                            Debug.Log(string.Format("Successfully loaded skill script {0} from resource path {1}", description, fileName));
                        }
                        else
                        {
                            Debug.LogError(string.Format("Failed to find skill script {0} at resource path {1}", description, fileName));
                        }
                    }
                    else
                    {
                        Debug.LogError(string.Format("Skill script list contained an invalid entry {0}", entry));
                    }
                }
            }
            else
            {
                Debug.LogError("Could not parse the list of skill scripts");
            }
        }
        else 
        {
            Debug.LogWarning("Did not find a list of skill scripts to load");
        }
    }

    private void PreloadSingleScript( string text, string description )
    {
        JSONObject scriptJSON = new JSONObject(text);
        
        SkillScript script = SkillScriptLoader.Load(scriptJSON);
        
        if ( script != null && !string.IsNullOrEmpty(script.Key) )
        {
            // A later file with the same key replaces the earlier one, and a reload replaces
            // scripts in place.
            if ( _loadedSkillScripts.ContainsKey(script.Key) )
            {
                _loadedSkillScripts[ script.Key ] = script;
            }
            else
            {
                _loadedSkillScripts.Add( script.Key, script );
            }
        }
        else
        {
            Debug.LogWarning( string.Format( "Failed to load skill script {0}!", description ) );
        }
    }

    public SkillScript GetSkillScript(string skillKey)
    {
        // An unmapped skill key gives an empty script key. Since scripts with empty keys are never
        // stored, the result is null.
        string skillScriptKey = GetSkillScriptKeyFromSkillKey(skillKey);

        SkillScript script = null;
        _loadedSkillScripts.TryGetValue(skillScriptKey, out script);

        return script;
    }

    private string GetSkillScriptKeyFromSkillKey(string skillKey)
    {
        string skillScriptKey = string.Empty;
        
        if ( SkillScriptMapping != null )
        {
            for ( int i=0; i < SkillScriptMapping.Length; ++i)
            {
                // The first entry whose SkillKey matches, compared ordinally and case-sensitively,
                // wins.
                if ( SkillScriptMapping[i].SkillKey.Equals(skillKey) )
                {
                    skillScriptKey = SkillScriptMapping[i].SkillScriptKey;
                    break;
                }
            }
        }

        return skillScriptKey;
    }

    private void OnReloadSkillScripts(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Reloading rereads the listing and overwrites matching keys. Scripts whose files are no
        // longer listed stay in the dictionary.
        PreloadScripts();
    }
}
