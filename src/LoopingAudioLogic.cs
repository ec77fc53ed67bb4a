/*
 * Drives one looping, positional AudioSource that stays switched off while idle. Awake caches the
 * components, applies defaults and deactivates the object. SetUp or Follow mark it occupied, and
 * Play or AdjustVolumeGradually activate it and start playback. Release deactivates, stops and
 * clears it. FixedUpdate steps the volume toward a goal and keeps the object on a followed
 * transform.
 */
using UnityEngine;

public class LoopingAudioLogic : MonoBehaviour
{
    public bool occupied;

    public AudioSource _audio_src;
    private Transform _transform;
    private Transform _client_to_follow;

    private bool _adjust_vol_gradually = false;
    private float _adjust_vol_rate;
    private float _adjust_vol_goal;

    void Awake()
    {
        this.occupied = false;
        this._transform = base.transform;
        _audio_src = GetComponent<AudioSource>();
        // Reset runs before deactivation so the 3D defaults exist before the first SetUp; it
        // leaves clip, volume and pitch untouched.
        this.Reset();

        base.gameObject.SetActive(false);
    }
    public void Reset()
    {
        this._audio_src.rolloffMode = AudioRolloffMode.Logarithmic;
        this._audio_src.spread = 90;
        this._audio_src.loop = true;
        this._audio_src.spatialBlend = 1.0f;
        this._audio_src.maxDistance = 50;
        this._adjust_vol_gradually = false;
    }

    public void SetUp(bool use_common_sfx, int common_sfx_id, string uncommon_sfx_name,
        bool loop_audio = true, float max_vol =1f, float pan_level = .95f, float pitch_level = 1f,
        float max_distance = 50f, bool linear_rolloff = true)
    {

        if (use_common_sfx)
        { this._audio_src.clip = PT2.sound_g.GetCommonAudioClip(common_sfx_id); }
        else
        { this._audio_src.clip = PT2.sound_g.GetUncommonAudioClip(uncommon_sfx_name); }

        this._audio_src.volume = max_vol;
        this._audio_src.spatialBlend = pan_level;
        this._audio_src.pitch = pitch_level;
        this._audio_src.maxDistance = max_distance;
        // SetUp's default is linear rolloff, unlike the logarithmic mode Reset applies.
        this._audio_src.rolloffMode = linear_rolloff? AudioRolloffMode.Linear : AudioRolloffMode.Logarithmic;
        this._audio_src.loop = loop_audio;

        this.occupied = true;
    }

    public void ChangeAudioProperties(float max_vol = 1f, float pan_level = .95f, float pitch_level = 1f)
    {
        this._audio_src.volume = max_vol;
        this._audio_src.spatialBlend = pan_level;
        this._audio_src.pitch = pitch_level;
    }

    public void AdjustVolumeGradually(float goal_volume, float change_per_fixed_frame = 0.01f)
    {
        // A pending ramp ends only when it reaches its goal or Reset runs; Release does not cancel
        // it.
        this._adjust_vol_gradually = true;
        this._adjust_vol_goal = goal_volume;
        this._adjust_vol_rate = change_per_fixed_frame;
        this.Play();
    }

    public void Follow(Transform client_to_follow)
    {
        this._client_to_follow = client_to_follow;
        this._transform.position = this._client_to_follow.position;
        this.occupied = true;
    }

    public void Play()
    {
        base.gameObject.SetActive(true);
        // Checking isPlaying keeps repeated Play calls from restarting the clip from the
        // beginning.
        if(this._audio_src.isPlaying == false) { this._audio_src.Play(); }
    }
    public void Stop()
    { this._audio_src.Stop(); }

    public void Release()
    {
        base.gameObject.SetActive(false);
        this.occupied = false;

        if (this._audio_src.isPlaying) { this._audio_src.Stop(); }
        this._client_to_follow = null;
        
        this._audio_src.clip = null;
    }

    void FixedUpdate()
    {
        if(this._adjust_vol_gradually)
        {
            // The volume moves one rate step per physics tick, then snaps to the goal once it is
            // within a step. For example, volume 0.5, goal 0.2 and rate 0.1 give 0.4, then 0.3,
            // which is within 0.1 of the goal and becomes 0.2.
            this._audio_src.volume += (_audio_src.volume < this._adjust_vol_goal) ? this._adjust_vol_rate : -_adjust_vol_rate;
            if (Mathf.Abs(_audio_src.volume - this._adjust_vol_goal) <= this._adjust_vol_rate)
            {
                _audio_src.volume = this._adjust_vol_goal;
                this._adjust_vol_gradually = false;
            }
        }

        // The position is copied every tick until Release clears the target.
        if(this._client_to_follow != null) { this._transform.position = this._client_to_follow.position; }
    }
}
