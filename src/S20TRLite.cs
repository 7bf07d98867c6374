/*
 * Runs a 16-step pattern sequencer for eleven drum instruments, using a grid of hits indexed by
 * instrument and step. Start builds the grid. ProcessAudio, launched by the play button, schedules
 * each step's hits ahead of time against the audio DSP clock. Update calls ProcessDisplay, which
 * moves the lit step on a separate counter when that same clock reaches it. UI callbacks for keys,
 * instruments, tempo and volume edit the grid, the selection, the tempo and the mixer, and
 * TRKeyManager redraws the keys straight from the grid.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public class S20TRLite : MonoBehaviour {
    private enum InstName {
        BD, SD, LT, MT, HT, RS, HC, CH, OH, CC, RC
    }

    public DrumInstrument[] insts;
    public AudioMixerGroup[] instFaders;
    public TRKeyManager trKeyManager;
    public InstSelectKeyManager instSelectKeyManager;
    public Color playColor;
    public Color stopColor;
    public UILabel bpmLabel;

    private float bpm = 120;

    private int subbeatPos = 0;
    private int displaySubbeatPos = 0;

    private double nextNoteOnTime = 0f;
    private double displayNextNoteOnTime = 0f;

    private bool isRunning = false;

    /// <summary>
    /// Pattern grid indexed [instrument, step]: 11 rows in InstName order and 16 steps, where 1
    /// marks a hit and 0 a rest. It stays null until Start allocates it.
    /// </summary>
    private int[,] noteSlot;

    private int curInst = 0;
    private string[] mixerVolParamNames = { "BDVolume", "SDVolume", "LTVolume", "MTVolume", "HTVolume", "RSVolume", "HCVolume", "CHVolume", "OHVolume", "CCVolume", "RCVolume" };

    private double bufferTime = (4096d / 44100);

    private void Awake() {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            AudioConfiguration audioConfiguration = AudioSettings.GetConfiguration();
            audioConfiguration.sampleRate = 44100;
            AudioSettings.Reset(audioConfiguration);
        }
    }

	// Use this for initialization
	IEnumerator Start () {
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();

        yield return new WaitForEndOfFrame();
        AudioListener.pause = false;

        // Deselects any instrument. curInst starts at 0, so -1 differs and is stored as given.
        // noteSlot is still null here, but with no instrument selected TRKeyManager never reads
        // the grid.
        OnClickInstSelectKey(-1);
        bufferTime = (60d / bpm / 8);

        noteSlot = new int[11, 16];
        UpdateTRKeyState(0);
	}
	
    private IEnumerator ProcessAudio() {

        while (isRunning) {
            double time = AudioSettings.dspTime;
            // Schedules once the next step is closer than bufferTime, which is half a step (60 /
            // bpm / 8, so 0.0625 s at 120 BPM). Each hit therefore reaches the audio system early
            // and sounds on the exact DSP time. WaitForSeconds resumes on a later frame, so this
            // check runs about once per frame.
            if (time + bufferTime > nextNoteOnTime) {
                for (int i = 0; i < insts.Length; i++) {
                    if (noteSlot[i, subbeatPos] == 1) {
                        insts[i].PlayScheduled(nextNoteOnTime);
                        // CH and OH cut each other off: a hit on one force-stops the other at the
                        // same DSP time.
                        if (i == (int)InstName.CH) {
                            insts[(int)InstName.OH].SetForceStop(nextNoteOnTime);
                        }
                        if (i == (int)InstName.OH) {
                            insts[(int)InstName.CH].SetForceStop(nextNoteOnTime);
                        }
                    }
                }

                subbeatPos++;
                if (subbeatPos > 15) {
                    subbeatPos = 0;
                }
                // One step is a sixteenth note: 60 / bpm / 4, which is 0.125 s at 120 BPM.
                nextNoteOnTime += 60d / bpm / 4;
            }
            yield return new WaitForSeconds(0.001f);
        }
    }

    /// <summary>
    /// Advances the lit key each time the DSP clock passes displayNextNoteOnTime, so the display
    /// follows when a step sounds rather than when it was scheduled. It is called from Update, so
    /// it moves at most one step per frame.
    /// </summary>
    private void ProcessDisplay() {
        double time = AudioSettings.dspTime;
        if (time > displayNextNoteOnTime) {
            UpdateTRKeyState(displaySubbeatPos);
            displaySubbeatPos++;
            if (displaySubbeatPos > 15) {
                displaySubbeatPos = 0;
            }
            displayNextNoteOnTime += 60d / bpm / 4;
        }
    }

    // Update is called once per frame
    void Update () {
        
        if (Input.GetKeyUp(KeyCode.Escape)) {
            Application.LoadLevel("S00Top");
        }
        if (isRunning) {
            ProcessDisplay();
        }
	}

    public void OnChangeInstVolumeFader(UISlider slider, InstVolumeFader inst) {
        // Snaps 0.65–0.75 to 0.7, where the formula gives 0 dB (0.7 * 34 - 23.8 = 0). The range
        // runs to 10.2 dB at 1, and exactly 0 drops to -80 dB instead of -23.8.
        if (slider.value > 0.65f && slider.value < 0.75f) {
            slider.value = 0.7f;
        }
        float db = slider.value * 34f - 23.8f;
        if (slider.value == 0) {
            db = -80f;
        }
        instFaders[inst.num].audioMixer.SetFloat(mixerVolParamNames[inst.num], db);
    }

    public void OnChangeBpmSlider(UISlider slider) {
        // Maps the slider's 0–1 to 40–240 BPM. It then re-anchors the schedule half a step from
        // now and resyncs the display step and time to the audio.
        this.bpm = slider.value * 200 + 40;
        bufferTime = (60d / bpm / 8);

        nextNoteOnTime = AudioSettings.dspTime + bufferTime;
        displayNextNoteOnTime = nextNoteOnTime;
        displaySubbeatPos = subbeatPos;

        bpmLabel.text = string.Format("{0:000}", bpm);
    }

    public void OnClickPlayStopButton(UIButton button) {
        if (isRunning) {
            isRunning = false;
            subbeatPos = 0;
            displaySubbeatPos = subbeatPos;
            UpdateTRKeyState(displaySubbeatPos);
            button.GetComponent<TRLitePlayStartButton>().SetInActive();
        } else {
            isRunning = true;
            nextNoteOnTime = AudioSettings.dspTime + bufferTime;
            displayNextNoteOnTime = nextNoteOnTime;
            displaySubbeatPos = subbeatPos;
            UpdateTRKeyState(displaySubbeatPos);
            StartCoroutine(ProcessAudio());
            button.GetComponent<TRLitePlayStartButton>().SetActive();
        }
    }

    public void OnClickBackButton() {
        Application.LoadLevel("S00Top");
    }

    /// <summary>
    /// A plain press toggles the key for the selected instrument. With dragStartkeyNum set, the key
    /// instead takes the start key's value, so a drag paints that state rather than flipping each
    /// key. Nothing happens while curInst is -1.
    /// </summary>
    public void OnTRKeyClick(int keyNum, int dragStartkeyNum = -1) {
        if (curInst >= 0) {
            int val = noteSlot[curInst, keyNum];

            if (dragStartkeyNum != -1) {
                val = noteSlot[curInst, dragStartkeyNum];
            }
            else if (val == 0) {
                val = 1;
            } else {
                val = 0;
            }
            noteSlot[curInst, keyNum] = val;

            trKeyManager.curInst = curInst;
            trKeyManager.OnClickTRKey(keyNum, curInst);
            UpdateTRKeyState(displaySubbeatPos);
        }
    }
    public void OnTRKeySwipe( int keyNum, int dragStartKeyNum) {
        if (curInst >= 0) {
            int val = noteSlot[curInst, dragStartKeyNum];

            noteSlot[curInst, keyNum] = val;

            trKeyManager.curInst = curInst;
            trKeyManager.OnClickTRKey(keyNum, curInst);
            UpdateTRKeyState(displaySubbeatPos);
        }
    }

    /// <summary>
    /// Clicking the already selected instrument deselects it (-1), while a drag-over always
    /// selects. The redraw uses the display step, not the audio one.
    /// </summary>
    public void OnClickInstSelectKey(int instNum, bool isDragOver = false) {
        if (!isDragOver && curInst == instNum) {
            instNum = -1;
        }
        int oldInst = curInst;
        curInst = instNum;
        instSelectKeyManager.SelectInstKey(oldInst, curInst);
        trKeyManager.curInst = curInst;
        trKeyManager.UpdateColor(noteSlot, displaySubbeatPos, isRunning);
    }

    private void UpdateTRKeyState(int pos) {
        trKeyManager.UpdateColor(noteSlot, pos, isRunning);
    }

}
