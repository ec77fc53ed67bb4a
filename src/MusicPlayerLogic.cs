/*
 * Fades a looping, non-spatial AudioSource toward a goal volume at a set rate per second. The
 * component stays enabled only while a fade is in progress. PlayMusic, AdjustVolumeAndRate and
 * FadeOutMusic set the goal, rate and direction and then enable it. Update moves the volume each
 * frame and disables the component once the goal is reached.
 */
using UnityEngine;


public class MusicPlayerLogic : MonoBehaviour
{
    public AudioSource audio_src;
    private bool _increase_vol;
    public string music_name;

    private float _goal_volume = 1.0f;
    private float _vol_change_rate = 1.0f;

    private void Awake()
    {
        audio_src = GetComponent<AudioSource>();
        audio_src.spatialBlend = 0.0f;
        // Start disabled so that Update does nothing until a fade is requested.
        enabled = false;
    }

    public void PlayMusic(AudioClip song_to_play, float goal_volume = 1.0f, float fade_rate = 1.0f, string initial_transition = null)
    {

        // The old clip is unloaded only when a different clip replaces it, so replaying the same
        // clip keeps it loaded.
        if (audio_src.clip != null && audio_src.clip != song_to_play) {
            DebugTexter.Inform(string.Concat("Kicked out of memory this clip: ", audio_src.clip.name));
            Resources.UnloadAsset(audio_src.clip);
        }

        music_name = song_to_play.name;
        audio_src.clip = song_to_play;
        audio_src.loop = true;

        _goal_volume = goal_volume;
        _vol_change_rate = fade_rate;

        audio_src.volume = 0.0f;
        _increase_vol = true;

        if (initial_transition != null) { 
            float wait_time = PT2.sound_g.PlayGlobalUncommonSfx(initial_transition, goal_volume, 1, 2);
            // Playback is scheduled on the DSP clock to begin after the time returned by the
            // transition sound.
            audio_src.PlayScheduled(AudioSettings.dspTime + wait_time);        
        } else { 
            audio_src.Play();
        }

        enabled = true; 
    }


    public void Bench()
    {
        AdjustVolumeAndRate(0, 0.5f, false);
    }

    public void AdjustVolumeAndRate(float new_goal_vol, float vol_change_rate, bool restart_song = false)
    {
        _goal_volume = new_goal_vol;
        // Exact float comparison: if the volume already equals the goal, no fade starts.
        if (new_goal_vol == audio_src.volume && !restart_song) { 
            enabled = false;
            return;
        }
 
        _vol_change_rate = vol_change_rate;
        // The direction is fixed once per request: volume 0.8 with goal 0.3 fades down.
        _increase_vol = _goal_volume > audio_src.volume;

        enabled = true;

        if (restart_song)
        {
            audio_src.Stop();
            audio_src.Play();
        }

        // A source stopped by an earlier fade-out is restarted when the new goal is audible.
        if (_goal_volume > 0.01f && !audio_src.isPlaying) { 
            audio_src.Play();
        }
    }

    public void FadeOutMusic()
    {
        _goal_volume = 0;
        if(audio_src.volume == _goal_volume )
        {
            enabled = false;
            return;
        }
        _increase_vol = false;
        enabled = true;
    }

    // Update is called once per frame
    void Update ()
    {
        if (_increase_vol)
        {
            // At rate 0.5 and deltaTime 0.02, the volume rises 0.01 per frame, so going from 0 to
            // 1 takes 2 seconds.
            audio_src.volume += _vol_change_rate * Time.deltaTime;
            if (audio_src.volume >= _goal_volume)
            {
                // Clamp any overshoot from the last step to the exact goal.
                audio_src.volume = _goal_volume;
                DebugTexter.Inform("Song reached GOAL at Time = " + Time.time);
                enabled = false;
            }
        }
        else
        {
            audio_src.volume -= _vol_change_rate * Time.deltaTime;
            if (audio_src.volume <= _goal_volume)
            {
                audio_src.volume = _goal_volume;
                enabled = false;

                // Stop playback once the fade ends at near silence.
                if (audio_src.volume <= 0.01f) { 
                    audio_src.Stop();
                }
            }
        }
    }
}
