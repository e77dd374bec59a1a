/*
 * Plays clips from one SoundBank through a fixed pool of maxSimultaneousSounds AudioSources, each
 * on its own child GameObject under a shared root. Slots 0..freeSourceIndex-1 are in use: PlayAt
 * fills the slot at freeSourceIndex, and Update, walking used slots from last to first, fades,
 * moves, restarts or frees them. Cleanup swaps a freed slot with the last used one so the used
 * range stays contiguous. Callers identify a sound by the hash code of its GameObject, which
 * handlerIndex maps to that slot's current index across swaps. Volume is template volume times
 * per-slot factor times the global level, reapplied when SoundController reports a change.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Sound
{
    public class SoundBankEx : IEffectPlayer
    {
        readonly bool isLooped = false;
        readonly bool isDelayed = false;
        readonly bool isShuffleForLooped = false;

        readonly int maxSimultaneousSounds = 1;
        readonly float minPlayingDelay = 0;
        readonly float maxPlayingDelay = 0;
        readonly bool isRandomVolume = false;
        readonly float minVolume = 0;
        readonly float maxVolume = 0;
        readonly bool isRandomPitch = false;
        readonly float minPitch = 0;
        readonly float maxPitch = 0;
        readonly float delayToPlaySameSound = 0;
        readonly float fadeOutVolumeDecrement = 0;

        public readonly AudioClip[] sounds; // array is needed not to instantiate new every time
        /// <summary>
        /// One entry per clip in sounds, holding the realtime it last started; NextClip uses it to
        /// enforce delayToPlaySameSound.
        /// </summary>
        readonly float[] lastTimeClipPlayed;

        /// <summary>
        /// Per-slot arrays, all of length maxSimultaneousSounds and all reordered together by
        /// SwapArrays.
        /// </summary>
        readonly AudioSource[] audioSource;
        readonly float[] startTime;
        /// <summary>
        /// Pending start delay in seconds per slot; a negative value means no delay is pending.
        /// </summary>
        readonly float[] delay;
        readonly bool[] isFading;
        /// <summary>
        /// Per-slot volume factor before template and global volume are applied; a fade lowers it
        /// toward zero.
        /// </summary>
        readonly float[] currentVolume;

        /// <summary>
        /// Volume of the template AudioSource, or 1 when there is no template.
        /// </summary>
        readonly float defaultVolume = 0;

        readonly GameObject[] attachedGameObject;
        readonly bool[] isPlaying;
        readonly DelegateTransformHolder[] delegateTransform;
        /// <summary>
        /// Set once any sound is started through PlayWithDelegateAndTransform; from then on each
        /// Cleanup reports completion to SoundSystem.
        /// </summary>
        bool isUsingDelegate = false;
        /// <summary>
        /// Index into sounds of the previous pick; -1 before the first pick, so the first pick is
        /// not adjusted.
        /// </summary>
        int lastPlayedIndex = -1;

        /// <summary>
        /// Maps a GameObject hash code (the handler given to callers) to the slot index currently
        /// holding that GameObject.
        /// </summary>
        readonly Dictionary<int, int> handlerIndex = new Dictionary<int, int>();

        public SoundBankEx(SoundBank bank, GameObject root)
        {
            this.maxSimultaneousSounds = bank.maxSimultaneousSounds;
            this.minPlayingDelay = bank.minPlayingDelay;
            this.maxPlayingDelay = bank.maxPlayingDelay;
            this.sounds = bank.sounds;
            this.isLooped = bank.isLooped;
            this.isShuffleForLooped = bank.isShuffleForLooped;
            this.isDelayed = bank.isDelayed;
            this.isRandomVolume = bank.isRandomVolume;
            this.minVolume = bank.minVolume;
            this.maxVolume = bank.maxVolume;
            this.isRandomPitch = bank.isRandomPitch;
            this.minPitch = bank.minPitch;
            this.maxPitch = bank.maxPitch;
            this.delayToPlaySameSound = bank.delayToPlaySameSound;
            this.fadeOutVolumeDecrement = bank.volumeFadePerSecond;

            attachedGameObject = new GameObject[maxSimultaneousSounds];
            lastTimeClipPlayed = new float[sounds.Length];
            audioSource = new AudioSource[maxSimultaneousSounds];
            startTime = new float[maxSimultaneousSounds];
            delay = new float[maxSimultaneousSounds];
            isFading = new bool[maxSimultaneousSounds];
            isPlaying = new bool[maxSimultaneousSounds];
            currentVolume = new float[maxSimultaneousSounds];

            delegateTransform = new DelegateTransformHolder[maxSimultaneousSounds];

            var tempT = bank.audioSourceTemplate;
            GameObject tempGO = null;
            AudioSource tempSource = null;
            var parent = root.transform;
            var thisName = bank.ToString();

            if (tempT == null)
            {
                this.defaultVolume = 1;
            }
            else
            {
                this.defaultVolume = tempT.GetComponent<AudioSource>().volume;
            }

            for (int i = 0; i < maxSimultaneousSounds; ++i)
            {
                if (tempT == null)
                {
                    tempGO = new GameObject(thisName);
                    tempSource = tempGO.AddComponent<AudioSource>();
                    tempSource.dopplerLevel = 0.0f; // disable doppler effect
                }
                else
                {
                    // The template must be a GameObject carrying an AudioSource, or the next line
                    // fails.
                    tempGO = Object.Instantiate(tempT, Vector3.zero, Quaternion.identity) as GameObject;
                    tempSource = tempGO.GetComponent<AudioSource>();
                    tempSource.dopplerLevel = 0.0f;
                }

                tempGO.transform.parent = parent;
                // if looped and no shuffle, make audio source loop
                if (isLooped && !isShuffleForLooped)
                {
                    tempSource.loop = true;
                }
                else
                {
                    tempSource.loop = false;
                }
                tempSource.playOnAwake = false;

                attachedGameObject[i] = tempGO;
                // Registered before any swap, so each handler starts out mapping to its creation
                // index.
                this.handlerIndex[tempGO.GetHashCode()] = i;
                audioSource[i] = tempSource;

                // Slots stay inactive until PlayAt activates them.
                tempGO.SetActive(false);

                delegateTransform[i] = new DelegateTransformHolder();
                isPlaying[i] = false;
                delay[i] = -1;
            }

            // Subscribed for this object's lifetime; Destroy must be called to unsubscribe, or the
            // handler keeps setting these sources' volumes.
            SoundController.OnVolumeLevelChanged += this.OnVolumeChanged;
            LevelManager.objectsTracker.AddTrackedObject(this);
        }

        public void Destroy()
        {
            SoundController.OnVolumeLevelChanged -= this.OnVolumeChanged;
        }

        public bool IsLooped
        {
            get { return this.isLooped; }
        }

        /// <summary>
        /// Recomputes every slot's volume, in use or not, from its stored factor; for example
        /// template 0.8, factor 0.5 and new level 0.5 give 0.2.
        /// </summary>
        void OnVolumeChanged(float oldVolume, float newVolume)
        {
            for (int i = 0; i < maxSimultaneousSounds; ++i)
            {
                audioSource[i].volume = defaultVolume * this.currentVolume[i] * newVolume;
            }
        }

        /// <summary>
        /// Must be called each frame. Walking from the last used slot downward means a Cleanup at i
        /// swaps in only a slot already handled in this pass.
        /// </summary>
        public void Update()
        {
            Transform objectTransform = null;
            for (int i = freeSourceIndex - 1; i >= 0; --i)
            {
                AudioSource source = audioSource[i];
                bool isPlaying = source.isPlaying;
                bool isFading = this.isFading[i];
                if (isFading)
                {
                    // Fades at fadeOutVolumeDecrement per second of RuntimeVars.deltaTime; a
                    // factor of 1 fading at 0.5 per second stops after about 2 seconds.
                    if (isPlaying && currentVolume[i] > 0)
                    {
                        currentVolume[i] -= this.fadeOutVolumeDecrement * RuntimeVars.deltaTime;
                        source.volume = defaultVolume * currentVolume[i] * SoundController.volumeLevel;
                    }

                    if (!isPlaying || currentVolume[i] <= 0)
                    {
                        this.isFading[i] = false;
                        source.Stop();

                        // Re-read so the rest of this pass treats the slot as stopped.
                        isPlaying = source.isPlaying;
                    }
                }
                float delay = this.delay[i];
                // A slot is freed when silent with no pending delay, unless it is a shuffled loop
                // that is not fading; those are restarted below with a new clip.
                if (i < freeSourceIndex && !isPlaying && delay < 0 && (isFading || !(isLooped && isShuffleForLooped)))
                {
                    Cleanup(i);
                    continue;
                }

                // A delayed sound fires once the realtime since PlayAt exceeds its delay; looping
                // sources skip delays.
                bool willPlayDelayed = isDelayed && !source.loop && !isPlaying && delay >= 0 && Time.realtimeSinceStartup - startTime[i] > delay;
                if (isPlaying || (isLooped && isShuffleForLooped) || willPlayDelayed)
                {
                    var gameObject = attachedGameObject[i];
                    // A slot bound to a transform follows it every frame, including while it waits
                    // for its delay.
                    if ((objectTransform = this.delegateTransform[i].objectTransform) != null)
                    {
                        gameObject.transform.position = objectTransform.position;
                    }
                    if (!isPlaying)
                    {
                        Vector3 position = gameObject.transform.position;
                        ContinueToPlayLoopedOrDelayed(i, ref position);
                        if (willPlayDelayed)
                        {
                            // clear to avoid doing the same unnecessarily
                            this.delay[i] = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Frees a slot: notifies SoundSystem when transforms are bound, deactivates the
        /// GameObject, clears the delay, then moves the slot to the end of the used range and
        /// shrinks the range. With slots 0..3 used, freeing 1 swaps it with 3, leaving 0..2 used.
        /// </summary>
        void Cleanup(int index)
        {
            if (isUsingDelegate)
            {
                DelegateTransformHolder transformHolder = this.delegateTransform[index];
                SoundSystem.instance.OnSoundPlayCompleteDelegate(transformHolder.unit, this);
                transformHolder.objectTransform = null;
            }

            isPlaying[index] = false;
            if (isLooped)
            {
                // PlayAt sets loop again for plain looped banks, so shuffled-loop slots come back
                // with loop off.
                this.audioSource[index].loop = false;
            }
            this.attachedGameObject[index].SetActive(false);
            delay[index] = -1;

            if (index < freeSourceIndex - 1)
            {
                SwapArrays(from: index, to: freeSourceIndex - 1);
            }

            freeSourceIndex--;
        }

        /// <summary>
        /// Exchanges every per-slot value between two slots and rewrites handlerIndex for both
        /// GameObjects, so handlers held by callers still reach their sound; lastTimeClipPlayed is
        /// per clip and is not swapped.
        /// </summary>
        void SwapArrays(int from, int to)
        {
            AudioSource tA = audioSource[to];
            audioSource[to] = audioSource[from];
            audioSource[from] = tA;

            var tG1 = attachedGameObject[to];
            var tG2 = attachedGameObject[from];
            attachedGameObject[to] = tG2;
            attachedGameObject[from] = tG1;
            this.handlerIndex[tG1.GetHashCode()] = from;
            this.handlerIndex[tG2.GetHashCode()] = to;

            bool tBI = isPlaying[to];
            isPlaying[to] = isPlaying[from];
            isPlaying[from] = tBI;

            DelegateTransformHolder tT = delegateTransform[to];
            delegateTransform[to] = delegateTransform[from];
            delegateTransform[from] = tT;

            float t1F = startTime[to];
            startTime[to] = startTime[from];
            startTime[from] = t1F;

            float t2F = delay[to];
            delay[to] = delay[from];
            delay[from] = t2F;

            bool t2B = isFading[to];
            isFading[to] = isFading[from];
            isFading[from] = t2B;

            float t3F = currentVolume[to];
            currentVolume[to] = currentVolume[from];
            currentVolume[from] = t3F;
        }

        /// <summary>
        /// Number of used slots, which is also the index of the next slot PlayAt fills.
        /// </summary>
        int freeSourceIndex = 0;

        /// <summary>
        /// Starts a sound at the transform's position and binds it to the unit and transform;
        /// handler receives the GameObject hash for StopSound, or -1 when no slot or clip was
        /// available.
        /// </summary>
        public bool PlayWithDelegateAndTransform(GOAP.UnitModel unit, Transform transform, out int handler)
        {
            Vector3 position = transform.position;
            handler = -1;

            // This local shadows the field; it holds the slot index PlayAt returned.
            int freeSourceIndex = PlayAt(position);
            if (freeSourceIndex >= 0)
            {
                var index = freeSourceIndex;
                var holder = delegateTransform[index];
                holder.objectTransform = transform;
                isUsingDelegate = true;
                holder.unit = unit;
                handler = this.attachedGameObject[index].GetHashCode();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a fade-out rather than stopping at once; an unknown handler, a slot already
        /// fading or a silent source is left alone.
        /// </summary>
        public void StopSound(int handler)
        {
            int index;
            if (this.handlerIndex.TryGetValue(handler, out index))
            {
                if (this.isFading[index])
                {
                    return;
                }

                var source = this.audioSource[index];
                if (source.isPlaying)
                {
                    this.isFading[index] = true;
                }
            }
        }

        /// <summary>
        /// Replays slot index by pointing freeSourceIndex at it for one PlayAt call and then
        /// restoring it, because PlayAt advances the field and would otherwise change the used-slot
        /// count.
        /// </summary>
        private void ContinueToPlayLoopedOrDelayed(int index, ref Vector3 pos)
        {
            int savedFreeSourceIndex = freeSourceIndex;
            freeSourceIndex = index;
            PlayAt(pos);
            freeSourceIndex = savedFreeSourceIndex;
        }

        /// <summary>
        /// Picks a random clip and steps past the last pick with wraparound: with 3 clips and last
        /// index 2, a roll of 2 becomes 0, and a single clip is always picked. Returns null if that
        /// clip started less than delayToPlaySameSound seconds ago, while lastPlayedIndex is still
        /// updated. Since times start at 0, clips are also refused while realtimeSinceStartup is
        /// below that delay.
        /// </summary>
        private AudioClip NextClip()
        {
            int soundsLength = sounds.Length;
            int index = UnityEngine.Random.Range(0, soundsLength);
            if (index == lastPlayedIndex)
            {
                if (index >= soundsLength - 1)
                {
                    index = 0;
                }
                else
                {
                    index = index + 1;
                }
            }
            lastPlayedIndex = index;

            float time = Time.realtimeSinceStartup;
            if (time - lastTimeClipPlayed[index] < delayToPlaySameSound)
            {
                return null;
            }
            lastTimeClipPlayed[index] = time;

            return sounds[index];
        }

        /// <summary>
        /// Fills the slot at freeSourceIndex and returns its index, or -1 when all slots are used
        /// or NextClip refused. A slot with a pending delay keeps its clip and settings and is only
        /// started; otherwise clip, volume, pitch and position are set first.
        /// </summary>
        public int PlayAt(Vector3 pos)
        {
            if (freeSourceIndex < maxSimultaneousSounds)
            {
                float delay = this.delay[freeSourceIndex];
                AudioSource source = audioSource[freeSourceIndex];
                if (delay < 0)
                {
                    AudioClip clip = NextClip();
                    if (clip == null)
                    {
                        return -1;
                    }
                    source.clip = clip;

                    // random volume
                    if (isRandomVolume)
                    {
                        // With randomness turned off in player preferences the midpoint is used,
                        // so a range of 0.6 to 1.0 gives 0.8.
                        currentVolume[freeSourceIndex] = !MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? (this.minVolume + this.maxVolume) * 0.5f : RandomHelper.Range(this.minVolume, this.maxVolume);
                    }
                    else
                    {
                        currentVolume[freeSourceIndex] = 1;
                    }
                    source.volume = defaultVolume * currentVolume[freeSourceIndex] * SoundController.volumeLevel;
                    // random pitch
                    if (isRandomPitch)
                    {
                        source.pitch = !MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? (this.minPitch + this.maxPitch) * 0.5f : RandomHelper.Range(this.minPitch, this.maxPitch);
                    }
                    if (isLooped && !isShuffleForLooped)
                    {
                        source.loop = true;
                    }

                    var attachedObject = attachedGameObject[freeSourceIndex];
                    attachedObject.transform.position = pos;
                    attachedObject.SetActive(true);
                }

                // Delayed banks record a delay and start time instead of playing; Update starts
                // the source once the delay has passed.
                if (isDelayed && delay < 0 && !source.loop)
                {
                    this.delay[freeSourceIndex] = !MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? (minPlayingDelay + maxPlayingDelay) * 0.5f : RandomHelper.Range(minPlayingDelay, maxPlayingDelay);
                    this.startTime[freeSourceIndex] = Time.realtimeSinceStartup;
                }
                else
                {
                    source.Play();
                }
                // Counted as used even while only waiting for its delay.
                isPlaying[freeSourceIndex] = true;
                ++freeSourceIndex;
                return freeSourceIndex - 1;
            }
            return -1;
        }

        /// <summary>
        /// Per-slot binding to the unit and the transform the sound follows; moved between slots by
        /// SwapArrays.
        /// </summary>
        class DelegateTransformHolder
        {
            public GOAP.UnitModel unit;
            public Transform objectTransform;

            public DelegateTransformHolder()
            {
                LevelManager.objectsTracker.AddTrackedObject(this);
            }
        }
    }

}
