/*
 * Lets the player queue musical notes into songs that run as combo skills. Each activated skill
 * whose info is a MusicNote is appended, up to the first note's noteLimit; it opens the music bar
 * on the first note, sets a button icon and queues a song index. Only the first queued song is
 * started from here, and the animation events OnReadyForSong and OnSongStarted pull later songs,
 * activate their combo skills and play note sounds through RemoteCall. UI updates go through
 * Remote* methods, which send an RPC when GameSync exists and otherwise apply locally. EndSong
 * clears all song state, and energy regeneration is off while notes are held.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class SongweaverControls : PlayerControls
{
    public List<SingingAbm> biomeSongAudio = new List<SingingAbm>();
    public Animator musicBarAnimator;
    public List<Animator> buttonAnimators;
    private List<MusicNote> notes = new List<MusicNote>();
    private List<int> queuedSongs = new List<int>();
    private int singSoundIndex;

    /// <summary>
    /// Rows are picked by the first note's noteIndex and columns by the count of sounds sung so
    /// far, clamped to the last column.
    /// </summary>
    private static readonly string[,] songSequences = new string[ , ] { { "SingFirst", "SingFourth", "SingFirst" }, { "SingFourth", "SingFifth", "SingOctave" }, { "SingFifth", "SingFirst", "SingOctave" } };

    public bool Playing { get { return notes.Count > 0; } }
    public bool PlayingStarted { get; private set; }
    /// <summary>
    /// The limit comes from the first note played, so later notes cannot change it.
    /// </summary>
    public bool CanPlayNote { get { return notes.Count == 0 || notes.Count < notes[0].noteLimit; } }
    public int CurrentNoteLimit { get { return notes.Count == 0 ? 0 : notes[0].noteLimit; } }

    protected override void Awake()
    {
        base.Awake();
        RemoteCall.RegisterHandler<GameObject, string>(RemoteCall.Key.SongweaverSing, SingRemotely);
        SongweaverChargeManager.Init();
    }

    public override void Attack()
    {
    }

    private int CalculateInitialSongIndex(int noteIndex)
    {
        // Each note index owns a block of four combo slots, and the single-note song sits at the
        // start of the block.
        return noteIndex * 4;
    }

    private int CalculateSongIndex()
    {
        int songIndex = CalculateInitialSongIndex(notes[0].noteIndex);
        if(notes.Count > 1)
        {
            // With more than one note, the last note selects a later slot in the block. For
            // example, first note 1 and last note 2 gives 4 + 1 + 2 = 7, while a lone note 1 gives
            // 4.
            songIndex += 1 + notes[notes.Count - 1].noteIndex;
        }

        return songIndex;
    }

    protected override void ActivateSkill(string actionName)
    {
        base.ActivateSkill(actionName);
        MusicNote newNote = null;
        if(currentSkillData != null)
        {
            newNote = currentSkillData.skillInfo as MusicNote;
        }
        
        // Notes beyond the limit are silently ignored.
        if(newNote != null && CanPlayNote)
        {
            // Energy is checked only when starting, against the single-note song's cost minus any
            // reduction. A cost of 30 with a reduction of 10 needs at least 20 energy; failing
            // returns before anything is queued or shown.
            if(!Playing)
            {
                var nextSkillData = skillManager.comboSkills[CalculateInitialSongIndex(newNote.noteIndex)];
                // Check that we have the minimum amount of energy to play a song
                int energyCost = nextSkillData.skillInfo.activateCost;
                if (nextSkillData.AggregateData != null)
                {
                    energyCost -= nextSkillData.AggregateData.activeCostReduction;
                }
                if (baseStats.stats.Energy < energyCost)
                {
                    return;
                }
            }

            notes.Add(newNote);
            if(notes.Count == 1)
            {
                RemoteMusicOpen();
            }

            RemoteMusicSetIcon(notes.Count - 1, newNote.noteIndex);
            // Every note queues a song, and songs already in the queue keep their indexes.
            queuedSongs.Add(CalculateSongIndex());

            // Later songs wait in the queue until the OnReadyForSong animation event sends them.
            if (queuedSongs.Count == 1)
            {
                SendNextSong();
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        baseStats.allowEnergyCharge = !Playing;
    }

    public void RemoteMusicOpen()
    {
        if (GameSync.instance != null)
        {
            // The second integer is unused for this RPC type.
            CallCmdRemoteCall2Integers(RPCType.SongweaverMusicOpen, CurrentNoteLimit, 0);
        }
        else
        {
            OnMusicOpen(CurrentNoteLimit);
        }
    }

    public void RemoteMusicSetIcon(int buttonId, int icon)
    {
        if (GameSync.instance != null)
        {
            CallCmdRemoteCall2Integers(RPCType.SongweaverMusicSetIcon, buttonId, icon);
        }
        else
        {
            OnMusicSetIcon(buttonId, icon);
        }
    }

    public void RemoteMusicClose()
    {
        if (GameSync.instance != null)
        {
            CallCmdRemoteCall2Integers(RPCType.SongweaverMusicClose, 0, 0);
        }
        else
        {
            OnMusicClose();
        }
    }

    public void OnMusicOpen(int noteLimit)
    {
        musicBarAnimator.SetBool("Visible", true);
        // Only the first noteLimit buttons are shown, so buttonAnimators must hold at least that
        // many entries.
        for (int i = 0; i < noteLimit; i++)
        {
            var anim = buttonAnimators[i];
            anim.ResetTrigger("SetIcon");
            anim.ResetTrigger("Hide");
            anim.SetTrigger("Show");
        }
    }

    public void OnMusicSetIcon(int buttonId, int icon)
    {
        var anim = buttonAnimators[buttonId];
        anim.SetInteger("Icon", icon);
        anim.SetTrigger("SetIcon");
    }

    public void OnMusicClose()
    {
        musicBarAnimator.SetBool("Visible", false);
        // Closing hides every button, not just those that were shown.
        for (int i = 0; i < buttonAnimators.Count; i++)
        {
            var anim = buttonAnimators[i];
            anim.ResetTrigger("SetIcon");
            anim.ResetTrigger("Show");
            anim.SetTrigger("Hide");
        }
    }

    private void EndSong()
    {
        RemoteMusicClose();

        PlayingStarted = false;
        notes.Clear();
        queuedSongs.Clear();

        // Animator triggers are set only on the local instance.
        if (IsLocalBmm)
        {
            animator.ResetTrigger("PlaySong");
            animator.SetTrigger("StopSong");
        }

        // Resetting makes the next song start from the first column of songSequences.
        singSoundIndex = 0;
    }

    private void SendNextSong()
    {
        if(queuedSongs.Count > 0)
        {
            // The song is only peeked here; OnSongStarted removes it from the queue.
            var songIndex = queuedSongs[0];
            if(IsLocalBmm)
            {
                animator.SetInteger("SongIndex", songIndex);
                animator.ResetTrigger("StopSong");
                animator.SetTrigger("PlaySong");
            }
        }
    }

    private void Sing(string key)
    {
        // Routing through RemoteCall runs SingRemotely for this object through the handler
        // registered in Awake.
        RemoteCall.Send(SingRemotely, gameObject, key);
    }

    /// <summary>
    /// Static because it is the registered handler; it recovers the Songweaver from the object
    /// passed in.
    /// </summary>
    private static void SingRemotely(GameObject gameObject, string key)
    {
        var songweaver = gameObject.GetComponent<SongweaverControls>();
        if(songweaver.biomeSongAudio != null && songweaver.biomeSongAudio.Count > 0)
        {
            SingingAbm singingAbm = null;
            if(MusicManager.Instance != null)
            {
                // Prefers the audio entry whose key matches the current background sound type, and
                // falls back to the first entry.
                singingAbm = songweaver.biomeSongAudio.Find(pair => pair.key == MusicManager.Instance.BGSoundType);
            }
            if(singingAbm == null)
            {
                singingAbm = songweaver.biomeSongAudio[0];
            }

            if(singingAbm != null)
            {
                singingAbm.abm.Play(key);
            }
        }
    }

    /// <summary>
    /// Called by animation event.
    /// The actual skill ability is triggered when a song is ready to be "played" (specifically, when ready for the audio to start = "ReadyForSong").
    /// </summary>
    public void OnSongStarted()
    {
        if(queuedSongs.Count > 0)
        {
            var songIndex = queuedSongs[0];
            queuedSongs.RemoveAt(0);
            // An index outside the combo list is dropped after dequeuing, and the song state is
            // left as it is.
            if(songIndex >= 0 && songIndex < skillManager.comboSkills.Count)
            {
                var nextSkillData = skillManager.comboSkills[songIndex];
                var nextSkill = nextSkillData.skillInfo.ActivateSkill(this, null);
                if (nextSkill != null)
                {
                    PlayingStarted = true;
                    activeSkills.Add(nextSkill);
                    currentSkillData = nextSkillData;

                    // Trigger the animation for the skill
                    musicBarAnimator.SetTrigger("Play");

                    // We play the sound for the current note as soon as the skill is actually used, not when the song actually starts playing
                    Sing(songSequences[notes[0].noteIndex, Mathf.Clamp(singSoundIndex, 0, 2)]);
                    // Past the third sound the clamp keeps replaying the last column.
                    singSoundIndex++;
                }
                else
                {
                    // This means the skill couldn't be activated for some reason, and we should abort
                    EndSong();
                }
            }
        }
    }

    /// <summary>
    /// Called by animation event when the character is ready to start playing a song.
    /// </summary>
    public void OnReadyForSong()
    {
        SendNextSong();
    }

    /// <summary>
    /// Called by Notes when any of them are hit by an attack or knocbacked.
    /// </summary>
    public void InterruptSong()
    {
        // Any interruption ends the whole song, including queued songs.
        EndSong();
    }

    // UNet Stuff

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Adds no state of its own to serialization.
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
