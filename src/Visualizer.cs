/*
 * Drives two banks of note lights, one for correct notes and one for live notes, and exposes
 * per-note brightness to other scripts. PlayNotes queues a full-intensity pulse per note and
 * records those notes as the frame's new pulses. Update fades each queued pulse, paints its sprite
 * grey at that level and copies the level into the matching PulseSet, which GetIntensity reads.
 * LateUpdate then clears the new-pulse lists. Instrument numbers are 1-based throughout, and Start
 * must run before any PlayNotes call because it allocates both PulseSets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Visualizer : MonoBehaviour
{
    public GridManager liveGrid;
    public float lightDecay;

    [System.Serializable]
    public class LightPulse
    {
        public int inst;
        public int note;
        public float instensity = 1.0f;
    }

    [System.Serializable]
    public class LightSet
    {
        [System.NonSerialized]
        public Queue<LightPulse> pulses = new Queue<LightPulse>();

        public InstLights[] instruments;

        public void Update(Visualizer visualizer, PulseSet pulseSet)
        {
            foreach (var pulse in this.pulses)
            {
                // Example: with lightDecay 2 and deltaTime 0.05, intensity drops from 1.0 to 0.9;
                // the Max keeps a negative decay from brightening the pulse.
                pulse.instensity -= Mathf.Max(visualizer.lightDecay * Time.deltaTime, 0f);
                Color col = new Color(1, 1, 1) * pulse.instensity;
                // Multiplying a Color by a float also scales alpha, so alpha is set back to
                // opaque.
                col.a = 1f;

                // An out-of-range instrument or note only logs and skips that pulse.
                try
                {
                    instruments[pulse.inst - 1].sprites[pulse.note].color = col;
                    pulseSet.insts[pulse.inst - 1].pulses[pulse.note] = pulse.instensity;
                }
                catch (System.IndexOutOfRangeException)
                {
                    Debug.Log("Foo");
                }
            }

            // Only the front pulse is checked, so at most one faded pulse leaves the queue per
            // frame.
            if (this.pulses.Count > 0 && this.pulses.Peek().instensity <= 0f)
            {
                this.pulses.Dequeue();
            }
        }
        public void Reset()
        {
            foreach (var instLights in instruments)
            {
                foreach (var spriteRenderer in instLights.sprites)
                {
                    spriteRenderer.color = Color.black;
                }
            }
        }
    }

    public LightSet correctLights;
    public LightSet liveLights;

    private PulseSet livePulses;
    private PulseSet correctPulses;

    public class PulseInstSet
    {
        public float[] pulses;
        public List<int> newPulses;
    }

    public class PulseSet
    {
        public PulseInstSet[] insts;
        public float decay;

        public PulseSet(int nInsts, int nNotes)
        {
            insts = new PulseInstSet[nInsts];

            for (var i = 0; i < nInsts; i++)
            {
                insts[i] = new PulseInstSet();
                insts[i].pulses = new float[nNotes];
            }
        }
    }

    public void PlayNotes(int instrument, List<int> notes, bool correct)
    {
        LightSet lightSet = correct ? this.correctLights : this.liveLights;
        PulseSet pulseSet = correct ? this.correctPulses : this.livePulses;

        foreach (int note in notes)
        {
            lightSet.pulses.Enqueue(new LightPulse { inst = instrument, note = note });
        }
        // Stores the caller's list itself, replacing any notes recorded earlier this frame for
        // that instrument.
        pulseSet.insts[instrument - 1].newPulses = notes;
    }

    void Start()
    {
        this.correctLights.Reset();
        this.liveLights.Reset();

        this.livePulses = new PulseSet(this.liveGrid.numInstruments, PatternManager.NUM_NOTES);
        this.correctPulses = new PulseSet(this.liveGrid.numInstruments, PatternManager.NUM_NOTES);
    }

    void Update()
    {
        this.correctLights.Update(this, this.correctPulses);
        this.liveLights.Update(this, this.livePulses);
    }

    /// <summary>
    /// Here live selects the opposite bank from PlayNotes' correct flag, and inst_1 is 1-based.
    /// </summary>
    public float GetIntensity(int inst_1, int note, bool live)
    {
        PulseSet pulseSet = live ? this.livePulses : this.correctPulses;
        PulseInstSet inst = pulseSet.insts[inst_1 - 1];
        return inst.pulses[note];
    }

    public List<int> GetNewPulses(int inst_1, bool live)
    {
        PulseSet pulseSet = live ? this.livePulses : this.correctPulses;
        PulseInstSet inst = pulseSet.insts[inst_1 - 1];
        if (inst.newPulses != null)
        {
            return inst.newPulses;
        }

        return new List<int>();
    }

    /// <summary>
    /// Runs after every Update this frame, so GetNewPulses only reports notes played since the
    /// previous frame's clear.
    /// </summary>
    private void LateUpdate()
    {
        for (var inst = 0; inst < this.liveGrid.numInstruments; inst++)
        {
            var livePulseInst = this.livePulses.insts[inst];
            var correctPulseInst = this.correctPulses.insts[inst];
            livePulseInst.newPulses = new List<int>();
            correctPulseInst.newPulses = new List<int>();
        }
    }
}
