/*
 * Plays music and sound effects from named audio bundles, which are read from a JSON master file
 * in Resources once the asset loader signals it is ready. Music requests arrive as queued events
 * and are cross-faded one at a time between two looping sources. Sound effect requests arrive as
 * immediate events and play on one of ten pooled sources chosen by priority. Both paths look up
 * the bundle by id and pick a clip from it at random. The object survives scene loads, and the
 * listeners registered in Start are removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Prilalio.Json;
using UnityEngine;
using Prilalio.Events;
using UnityEngine.Audio;

public class AudioHandler : MonoBehaviour
{
    /// <summary>
    /// Argument keys that callers put in event dictionaries: the bundle id, and for music the fade
    /// time in seconds.
    /// </summary>
    public const string AudioRequestIdString = "requestId";
    public const string AudioMusicFadeDurationString = "fadeDuration";

    private const string MasterFilePath = "Audio/AudioMasterFile";
    private const string AudioCollectionString = "audioCollections";
    private const int NumberOfSoundEffectChannels = 10;

    private const string ExposedMusicVolume = "MusicVol";
    private const string ExposedSFXVolume = "SoundEffectVol";

    public GameObject SoundEffectAudioSource;

    [Header("Mixer Groups")]
    public AudioMixerGroup MusicMixerGroup;
    public AudioMixerGroup SoundEffectMixerGroup;

    public AudioMixer MasterMixer;

    float _sfxVolume;
    float _musicVolume;

    private List<MusicRequest> _musicRequests = new List<MusicRequest>();

    /// <summary>
    /// Starts on Two so the first track fades in on channel One.
    /// </summary>
    private MusicChannel _currentActiveMusicChannel = MusicChannel.Two;

    private string _currentTrack = string.Empty;

    /// <summary>
    /// True while a cross-fade coroutine runs; Update starts no new fade until it clears.
    /// </summary>
    private bool _changingMusic = false;

    private List<AudioSource> _musicChannels = new List<AudioSource>((int)MusicChannel.COUNT);

    List<AudioChannel> _soundEffectChannels = new List<AudioChannel>(NumberOfSoundEffectChannels);

    Dictionary<string, AudioBundle> _audioBundles = new Dictionary<string, AudioBundle>();

    /// <summary>
    /// Orders channels by ascending priority, so idle channels (-1) sort first; for example
    /// priorities 1, -1, 1 sort to -1, 1, 1. The same object compares equal.
    /// </summary>
    public class AudioChannelComparer : IComparer<AudioChannel>
    {
        public int Compare(AudioChannel x, AudioChannel y)
        {
            if (x != y)
            {
                return x.currentPriority - y.currentPriority;
            }

            return 0;
        }
    }
    public class AudioChannel
    {
        public AudioSource AudioSource;
        public int currentPriority = -1;
    }

    public class AudioBundle
    {
        public string Id;
        public AudioSelectionMode SelectionMode;
        public float[] PitchRange;
        public List<AudioClip> AudioClips;
    }

    public enum AudioSelectionMode
    {
        Random,
    }

    public enum MusicChannel
    {
        One,
        Two,
        COUNT
    }

    struct MusicRequest
    {
        public AudioClip Track;
        public float FadeDuration;
    }

    void Awake()
    {
        if (MasterMixer != null)
        {
            // Stores the mixer's current values so UnMuteAudio can restore them after MuteAudio.
            MasterMixer.GetFloat(ExposedMusicVolume, out _musicVolume);
            MasterMixer.GetFloat(ExposedSFXVolume, out _sfxVolume);
        }

        CheckForExternalAudioPlayingAndMute();

        // Keeps this handler and its audio sources alive across scene loads.
        DontDestroyOnLoad(this);
    }

    private void OnApplicationFocus(bool focus)
    {
        if(focus)
        {
            CheckForExternalAudioPlayingAndMute();
        }
    }

    bool CheckForExternalAudioPlayingAndMute()
    {
        bool shouldMute = false;

        return shouldMute;
    }

    void MuteAudio()
    {
        SetMusicVolume(-80f);
        SetSFXVolume(-80f);
    }

    void UnMuteAudio()
    {
        SetMusicVolume(_musicVolume);
        SetSFXVolume(_sfxVolume);
    }

    // Use this for initialization
    void Start()
    {
        if (MusicMixerGroup != null)
        {
            // Both music sources start silent and looping; FadeMusic raises one and lowers the
            // other.
            for (int i = 0; i < (int)MusicChannel.COUNT; i++)
            {
                var newAudioSrc = gameObject.AddComponent<AudioSource>();
                newAudioSrc.outputAudioMixerGroup = MusicMixerGroup;

                newAudioSrc.volume = 0.0f;
                newAudioSrc.loop = true;
                newAudioSrc.Stop();

                _musicChannels.Add(newAudioSrc);
            }
        }

        // Sound effect sources live on a separate object and are created only when both it and the
        // mixer group are set; GetAvailableAudioChannel needs at least one of them.
        if (SoundEffectAudioSource != null && SoundEffectMixerGroup != null)
        {
            for (int i = 0; i < NumberOfSoundEffectChannels; i++)
            {
                AudioChannel audioChannel = new AudioChannel();

                audioChannel.AudioSource = SoundEffectAudioSource.AddComponent<AudioSource>();
                audioChannel.AudioSource.outputAudioMixerGroup = SoundEffectMixerGroup;

                audioChannel.AudioSource.loop = false;
                audioChannel.AudioSource.Stop();
                audioChannel.currentPriority = -1;

                _soundEffectChannels.Add(audioChannel);

            }
        }

        // Bundles need loaded assets, so the master file is parsed only when the asset loader
        // reports ready.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.AssetLoaderReady, OnAssetsLoaded);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PlayMusic, OnPlayMusic);
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.PlaySFX, OnPlaySFX);
    }

    private void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.AssetLoaderReady, OnAssetsLoaded);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PlayMusic, OnPlayMusic);
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.PlaySFX, OnPlaySFX);
    }

    public void OnAssetsLoaded(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        LoadMasterFile();
    }

    void LoadMasterFile()
    {
        // Each collection gives an id, a selection mode, a pitch list and a list of asset keys.
        // Parse failures add to errorMessage, which is logged once at the end.
        TextAsset masterFile = (TextAsset)Resources.Load(MasterFilePath, typeof(TextAsset));
        if(masterFile != null)
        {
            bool error = false;
            string errorMessage = "Parsing Audio Master File: ";

            JSONObject rootObject = new JSONObject(masterFile.text);

            JSONObject audioCollectionList = new JSONObject();
            if (JSONParserHelper.TryGetChildObject(rootObject, AudioCollectionString, ref audioCollectionList, ref error, ref errorMessage))
            {
                if (!audioCollectionList.IsNull && audioCollectionList.IsArray)
                {
                    foreach (JSONObject audioCollection in audioCollectionList.list)
                    {
                        AudioBundle newAudioBundle = new AudioBundle();

                        JSONParserHelper.TryParseField(audioCollection, "id", ref newAudioBundle.Id, ref error, ref errorMessage);

                        string selectionMode = string.Empty;
                        JSONParserHelper.TryParseField(audioCollection, "selectionMode", ref selectionMode, ref error, ref errorMessage);
                        newAudioBundle.SelectionMode = GetSelectionModeFromString(selectionMode);

                        JSONObject pitchList = new JSONObject();
                        if (JSONParserHelper.TryGetChildObject(audioCollection, "pitch", ref pitchList, ref error, ref errorMessage))
                        {
                            if (!pitchList.IsNull && pitchList.IsArray)
                            {
                                // Only the first and last values are read later, as the range for
                                // a random pitch; for example [0.9, 1.0, 1.1] plays between 0.9
                                // and 1.1, and a single value gives a fixed pitch.
                                newAudioBundle.PitchRange = new float[pitchList.Count];
                                if(pitchList.Count > 2)
                                {
                                    Debug.LogWarning(string.Format("Pitch for Audio [{0}] has more than 2 pitch values, only the first and last will be used", newAudioBundle.Id));
                                }

                                for (int i = 0; i < pitchList.Count; i++)
                                {
                                    newAudioBundle.PitchRange[i] = pitchList[i].f;
                                }
                            }
                        }

                        JSONObject audioClipNames = new JSONObject();
                        if (JSONParserHelper.TryGetChildObject(audioCollection, "audioClips", ref audioClipNames, ref error, ref errorMessage))
                        {
                            if (!audioClipNames.IsNull && audioClipNames.IsArray)
                            {
                                newAudioBundle.AudioClips = new List<AudioClip>(audioClipNames.Count);

                                for (int i = 0; i < audioClipNames.Count; i++)
                                {
                                    newAudioBundle.AudioClips.Add(AssetLoader.Instance.GetAssetByKey<AudioClip>(audioClipNames[i].str));
                                }
                            }
                        }

                        // Dictionary.Add throws on a repeated id, so each collection id must be
                        // unique in the file.
                        _audioBundles.Add(newAudioBundle.Id, newAudioBundle);
                    }
                }
            }

            if (error)
            {
                Debug.LogError(errorMessage);
            }
        }
    }

    AudioSelectionMode GetSelectionModeFromString(string selectionMode)
    {
        AudioSelectionMode retVal = AudioSelectionMode.Random;

        // Matching ignores case, and any unmatched name falls back to Random.
        switch (selectionMode.ToUpper())
        {
            case "RANDOM":
                retVal = AudioSelectionMode.Random;
                break;
        }

        return retVal;
    }

    public void SetMusicVolume(float musicVol)
    {
        if(MasterMixer != null)
        {
            MasterMixer.SetFloat(ExposedMusicVolume, musicVol);
        }
    }

    public void SetSFXVolume(float sfxVol)
    {
        if(MasterMixer != null)
        {
            MasterMixer.SetFloat(ExposedSFXVolume, sfxVol);
        }
    }

    void OnPlayMusic(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // The id must be a string, and the fade duration must be boxed as a float, because
        // unboxing another numeric type to float throws.
        string requestId = (string)args[AudioRequestIdString];

        if (!string.IsNullOrEmpty(requestId))
        {
            AudioBundle audioBundle = new AudioBundle();
            if (_audioBundles.TryGetValue(requestId, out audioBundle))
            {
                MusicRequest newMusicRequest = new MusicRequest();
                newMusicRequest.FadeDuration = (float)args[AudioMusicFadeDurationString];
                // The clip is chosen when the request is queued, not when it starts playing.
                newMusicRequest.Track = GetAudioClip(audioBundle);
                _musicRequests.Add(newMusicRequest);
            }
            else
            {
                Debug.LogError(string.Format("Could not find Audio handle with id: [{0}]", requestId));
            }
        }
    }

    void Update()
    {
        // StartCoroutine runs FadeMusic up to its first yield at once. The request is therefore
        // dequeued and _changingMusic set before Update returns, so only one fade runs at a time.
        if(_musicRequests.Count > 0 && !_changingMusic)
        {
            StartCoroutine(FadeMusic());
        }
    }

    IEnumerator FadeMusic()
    {
        MusicRequest request = _musicRequests[0];
        _musicRequests.Remove(request);

        // A request for the track already playing, matched by clip name, is dropped without a
        // fade.
        if (request.Track.name != _currentTrack)
        {
            _changingMusic = true;

            _currentTrack = request.Track.name;


            AudioSource fadingFrom = _musicChannels[(int)_currentActiveMusicChannel];

            // Flips between the two channels: index 1 gives 0 and 0 gives 1.
            int newActiveChannelIndex = Mathf.Abs((int)_currentActiveMusicChannel - 1);
            AudioSource fadingTo = _musicChannels[newActiveChannelIndex];

            fadingTo.clip = request.Track;
            fadingTo.volume = 0.0f;
            fadingTo.Play();

            float time = 0;
            float fadeDuration = request.FadeDuration;
           
            while (time < fadeDuration)
            {
                time += Time.deltaTime;

                // Linear cross-fade: with a 2 second fade, at 0.5 seconds t is 0.25, so the old
                // track plays at 0.75 and the new one at 0.25. A zero duration skips the loop.
                float t = Mathf.Clamp(time / fadeDuration, 0, 1);

                fadingFrom.volume = 1 - t;
                fadingTo.volume = t;
               
                yield return new WaitForEndOfFrame();
            }

            // Needed for a zero duration, where the loop never sets the volumes.
            fadingTo.volume = 1.0f;
            fadingFrom.volume = 0.0f;

            // Stops the old channel before the active index moves to the new one.
            _musicChannels[(int)_currentActiveMusicChannel].Stop();

            _currentActiveMusicChannel = (MusicChannel)newActiveChannelIndex;

            _changingMusic = false;
        }
        
    }


    void OnPlaySFX(ImmediateEventManager.ImmediateEventType eventType, Dictionary<string, object> args)
    {
        string requestId = (string)args[AudioRequestIdString];

        // Every effect plays at priority 1, above the idle value -1.
        int priority = 1;

        if (!string.IsNullOrEmpty(requestId))
        {
            StartCoroutine(PlaySoundEffect(requestId, priority));
        }
    }

    IEnumerator PlaySoundEffect(string requestId, int priority)
    {
        AudioBundle audioBundle;
        if (_audioBundles.TryGetValue(requestId, out audioBundle))
        {
            AudioClip clip = GetAudioClip(audioBundle);
            if(clip != null)
            {
                AudioChannel channel = GetAvailableAudioChannel(priority);

                if(channel != null)
                {
                    channel.currentPriority = priority;

                    channel.AudioSource.Stop();
                    channel.AudioSource.clip = clip;

                    float pitch = Random.Range(audioBundle.PitchRange[0], audioBundle.PitchRange[audioBundle.PitchRange.Length-1]);
                    channel.AudioSource.pitch = pitch;

                    channel.AudioSource.Play();

                    // Waits the clip's length in unscaled time, then marks the channel idle again.
                    yield return new WaitForSecondsRealtime(clip.length);

                    channel.currentPriority = -1;
                }
            }
        }
        else
        {
            Debug.LogError(string.Format("Could not find Audio handle with id: [{0}]", requestId));
        }
    }

    AudioChannel GetAvailableAudioChannel(int priority)
    {
        // Sorting puts the lowest priority first, so only that channel is checked. With all ten
        // playing at priority 1, no channel qualifies and the effect is dropped.
        _soundEffectChannels.Sort(new AudioChannelComparer());

        AudioChannel queuedChannel = _soundEffectChannels[0];

        // A finished source is reused even if its priority has not been reset yet.
        if (queuedChannel.AudioSource.isPlaying == false)
        {
            return queuedChannel;
        }
        else
        {
            if(queuedChannel.currentPriority < priority)
            {
                return queuedChannel;
            }
            else
            {
                return null;
            }
        }

    }

    AudioClip GetAudioClip(AudioBundle audioBundle)
    {
        AudioClip retVal = null;

        switch (audioBundle.SelectionMode)
        {
            case AudioSelectionMode.Random:
                // Random.Range with ints excludes the upper bound, so every index from 0 to
                // Count-1 can come up.
                retVal = audioBundle.AudioClips[Random.Range(0, audioBundle.AudioClips.Count)];
                break;
        }

        return retVal;
    }
}
