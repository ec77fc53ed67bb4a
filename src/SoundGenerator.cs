/*
 * Central audio service for one Unity scene. Awake builds fixed pools of sources: three 2D global
 * sources, ten positional sources used in rotation, a growable set of looping sources and four
 * music players. The public methods route every request through those pools. Short clips come from
 * two stores: an integer-indexed array filled by LoadAllCommonSfx from one of two name lists, and
 * a name-keyed dictionary that loads on demand and is trimmed or filled by
 * ManageUncommonSfxMemory. PlayMusic parses a phrase string and moves the four music players
 * between an active array and a benched array.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity refuses to add a second SoundGenerator to the same GameObject, so one object holds only
/// one set of these pools.
/// </summary>
[DisallowMultipleComponent]
public class SoundGenerator : MonoBehaviour
{
    /// <summary>
    /// Next slot of _audio_sources to hand out. PlayCommonSfx and PlayUncommonSfx advance it by one
    /// after each play and wrap it to 0 at the array length, so it stays within 0..9.
    /// </summary>
    private int _audio_index;
    /// <summary>
    /// Three sources that Awake sets to spatialBlend 0, so they play as plain stereo wherever their
    /// objects sit. Callers choose one with src_index 0, 1 or 2.
    /// </summary>
    AudioSource[] _global_audio_sources = new AudioSource[3]; //For things like music and freyna announcement.
    /// <summary>
    /// Ten positional sources shared by the positional play methods in rotation. The eleventh play
    /// call lands on the same source as the first.
    /// </summary>
    AudioSource[] _audio_sources = new AudioSource[10];
    /// <summary>
    /// Pool of looping sources. RequestLoopingAudioObj replaces this field with a new, larger array
    /// when every entry is occupied. Code that kept the old array reference does not see the added
    /// entry.
    /// </summary>
    public LoopingAudioLogic[] _looping_audio_sources;
    /// <summary>
    /// Tracks the length of _looping_audio_sources. PauseAllSounds, RequestLoopingAudioObj and
    /// StopAllLoopingAudio use it as their loop bound, so it must change together with every
    /// replacement of that array.
    /// </summary>
    int _max_num_looping_audio = 5;
    /// <summary>
    /// Clips addressed by integer id. The id is the position of the clip's name in the list that
    /// LoadAllCommonSfx chose, and ids whose name is null hold null. The array has 200 slots, so a
    /// name list must not exceed that length.
    /// </summary>
    AudioClip[] _common_sfx;
    /// <summary>
    /// Cache of clips keyed by name, filled on demand from Resources/UncommonSfx, and also from
    /// Resources/Music for transition clips added by PlayMusic. A key can map to null when no asset
    /// of that name exists; the key still counts as present, so later lookups do not retry the
    /// load.
    /// </summary>
    private Dictionary<string, AudioClip> _uncommon_sfx_audioclip_map;
    /// <summary>
    /// Records which of the two name lists currently fills _common_sfx. LoadAllCommonSfx compares
    /// the request against it to decide whether a reload is needed.
    /// </summary>
    private bool _pho2_sfx_in_memory;
    /// <summary>
    /// Players assigned to the latest PlayMusic phrases. Awake creates four players and puts them
    /// all on the bench. Every later move takes a player out of one of these two arrays and inserts
    /// it into the other, so together the arrays hold those four players.
    /// </summary>
    private MusicPlayerLogic[] ACTIVE_MUSIC_PLAYERS = new MusicPlayerLogic[4];
    /// <summary>
    /// Players not assigned to the current phrase list. PlayMusic draws from here: first a player
    /// already holding the requested song, otherwise the quietest one.
    /// </summary>
    private MusicPlayerLogic[] BENCHED_MUSIC_PLAYERS = new MusicPlayerLogic[4];

	/// <summary>
	/// Builds every pool once at startup. Each source gets its own new root GameObject, not
	/// parented to this component's object. The pools keep their sizes afterwards, except the
	/// looping pool, which can grow.
	/// </summary>
	void Awake ()
    {
        // 200 slots cover either name list. Ids beyond the end of the loaded list stay null.
        _common_sfx = new AudioClip[200];
        for (int i = 0; i < _global_audio_sources.Length; i++)
        {
            GameObject source = new GameObject("GlobalAudioSRC_object");
            _global_audio_sources[i] = source.AddComponent<AudioSource>();
            // Logarithmic rolloff, spread and maxDistance only shape 3D playback. With
            // spatialBlend 0 below, these global sources play unattenuated.
            _global_audio_sources[i].rolloffMode = AudioRolloffMode.Logarithmic;
            _global_audio_sources[i].spread = 90;            
            _global_audio_sources[i].spatialBlend = 0f;
            _global_audio_sources[i].maxDistance = 50;
        }

        for (int i = 0; i < _audio_sources.Length; i++)
        {
            GameObject source = new GameObject("AudioSRC_object");
            _audio_sources[i] = source.AddComponent<AudioSource>();
            _audio_sources[i].rolloffMode = AudioRolloffMode.Logarithmic;
            _audio_sources[i].spread = 90;
            // Fully 3D by default, but PlayCommonSfx and PlayUncommonSfx overwrite spatialBlend on
            // each call with their pan_level argument.
            _audio_sources[i].spatialBlend = 1f;
            _audio_sources[i].maxDistance = 50;
        }

        // The array is sized from _max_num_looping_audio (5), so the counter and the array length
        // start out equal.
        _looping_audio_sources = new LoopingAudioLogic[_max_num_looping_audio];
        for (int i = 0; i < _looping_audio_sources.Length; i++)
        {
            GameObject source = new GameObject("LoopAudioSRC_object");
            // The looping objects carry both an AudioSource and a LoopingAudioLogic.
            // PauseAllSounds reaches the source through the logic component's _audio_src field.
            source.AddComponent<AudioSource>();
            _looping_audio_sources[i] = source.AddComponent<LoopingAudioLogic>();
        }
        for (int i = 0; i < BENCHED_MUSIC_PLAYERS.Length; i++)
        {
            GameObject source = new GameObject("MusicPlayer");
            // Music sources start at volume 0. Fresh players therefore read as the quietest
            // candidates in _RetrieveMostSuitableMusicPlayerForNewSong.
            AudioSource audio_src = source.AddComponent<AudioSource>(); audio_src.volume = 0f;
            BENCHED_MUSIC_PLAYERS[i] = source.AddComponent<MusicPlayerLogic>();            
        }

        // Starts empty; entries appear only through the on-demand loads, ManageUncommonSfxMemory
        // or PlayMusic's transition loading.
        _uncommon_sfx_audioclip_map = new Dictionary<string, AudioClip>();

        // Disabling the component switches off its per-frame Unity callbacks. The public methods
        // still run when other code calls them directly.
        enabled = false;
    }

    /// <summary>
    /// Fills _common_sfx from one of two name lists, chosen by load_pho2_sfx, loading each clip
    /// from Resources/CommonSfx. Position is the contract, because callers pass these ids to
    /// PlayCommonSfx and GetCommonAudioClip. Both lists keep shared sounds at the same ids: 0
    /// low_health_warning, 5 switch_hit, 12 and 13 camera zoom, 20 request_denied, 30 to 33
    /// footsteps, 40 footstep_water_01, and the voice clips from 50. Null padding keeps later
    /// blocks aligned, so adding or removing one entry shifts every id after it.
    /// </summary>
    public void LoadAllCommonSfx(bool load_pho2_sfx)
    {
        // Slot 0 names low_health_warning in both lists, so a non-null slot 0 is read as "a set is
        // loaded". If that set is the one requested, the call returns without touching anything.
        if (_common_sfx[0] != null && load_pho2_sfx == _pho2_sfx_in_memory)
        {
            return;
        }

        // When switching sets, every slot is unloaded and cleared first. This stops ids that are
        // null in the new list from keeping a clip from the old one.
        if (_common_sfx[0] != null) //Free up potentially previously allocated sfx...
        {
            for (int i = 0; i < _common_sfx.Length; i++)
            {
                // Resources.UnloadAsset releases the clip data loaded through Resources.Load.
                // Setting the slot to null then drops this class's reference to it.
                Resources.UnloadAsset(_common_sfx[i]);
                _common_sfx[i] = null;
            }
        }

        string[] sfx_names_array;
        // Id meanings differ between the two lists wherever they aren't shared. For example, id 3
        // is gale_atk_01 here but gale_roll in the other list, so a caller's id only makes sense
        // for the set currently loaded.
        if (!load_pho2_sfx)    //SPEED HERO SOUNDS!!!
        {
            // Null entries reserve ids without loading anything. The six nulls after the gravel
            // footstep put footstep_water_01 at id 40, and the nine after it start the f_ voice
            // block at id 50, the same ids as in the other list.
            sfx_names_array = new string[]{ "low_health_warning",
                                            "P1_sling_cursor",
                                            "P1_sling_cursor_lock",
                                            "gale_atk_01",
                                            "p1_gale_atk_air_01",
                                            "switch_hit",
                                            "P1_slingshot_fired",
                                            "rail_door_stop",
                                            "P1_slingrock_hit",
                                            "stone_gears",
											"p1_door_entry",
                                            "P1_small_metal_hit",
                                            "camera_zoom_in",
                                            "camera_zoom_out",
                                            "P1_big_metal_hit",
                                            "P1_small_wood_break",
                                            "P1_big_wood_hit",
                                            "P1_big_wood_break",
                                            "p1_gale_jump",
                                            "gale_ledge_drop",
                                            "request_denied",
                                            "P1_punch1",
                                            "P1_punch2",
                                            "P1_punch3",
                                            "P1_punchF",
                                            "p1_bomb_fuse",
                                            "p1_bomb_fuse_warn",
                                            "p1_explode",
											"p1_bump",
                                            "p1_weapon_charge",
                                            "footstep_tile_01",
                                            "footstep_grass_01",
                                            "footstep_dirt_01",
                                            "footstep_gravel_01",
                                            null, null, null, null, null, null,
                                            "footstep_water_01",
                                            null, null, null, null, null, null, null, null, null,
                                            "f_Q", // idle
                                            "f_T", //Thinking
                                            "f_Z", //Pondering
                                            "f_B", //Bye!
                                            "f_C", //Congrats
                                            "f_D", //Do(and)
                                            "f_E", //Easy
                                            "f_G", //Great/Good
                                            "m_Q", //idle
                                            "m_T", //Thinking
                                            "m_Z", //Pondering
                                            "m_B", //Bye!
                                            "m_C", //Congrats
                                            "m_D", //Do(and)
                                            "m_E", //Easy
                                            "m_G", //Great/Good
                                            "m_K", //Look
                                            "m_H", //Hero
                                            "m_I", //Impress
                                            "m_J", //JOB (Good job!)
                                            "r_A", //Remember(the time)...
                                            "r_B", //King Tut
                                            "r_C", //Ducky...
                                            "r_D", /* "When all else is lost, cakes soothe the soul." */
                                            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                                            "p1_gale_hit",
                                            "p1_death_smoke",
                                            "p1_javelin_hit",
                                            "p1_javelin_throw",
                                            "p1_javelin_explode",
                                            "p1_javelin_spark",
                                            "p1_javelin_detonate",
                                            "gale_roll",
                                            "gale_hard_landing",
                                            "p1_bomb_get",
											"p1_ladder_step",
                                            "p1_gale_headbutt_shout",
                                            "p1_gale_headbutt_impact",
                                            "p1_katash_gun",
                                            "p1_kobold_explosion",
                                            "p1_tool_fail",
                                            "p1_katash_gun2",
                                            "p1_kobold_bullet_impact",
                                            "metal_box_1",
                                            "metal_box_2",
                                            "p1_menu_enter",
                                            "p1_menu_exit",
                                            "p1_menu_confirm",
                                            "p1_menu_back",
                                            "p1_menu_cursor",
                                            "p1_menu_swap",
                                            "badge_earned",
                                            "badge_not_earned",
                                            "wheel_equip",
                                            "p1_item_discard",
                                            "gale_gulp",
                                            "gale_chomp",
                                            "gale_swallow",
                                            "small_item_get",
                                            "small_item_get_fail",
                                            "coin_get",
                                            "coin_clink_01",
                                            "coin_continue",
                                            "coin_drop",
                                            "p1_body_thud",
											"p1_water_wade",
											"p1_splash_in1",
											"p1_splash_in2",
											"p1_splash_out",
											"p1_splash_multi",
                                            "moonstone_get",
                                            "metal_hit_01",
                                            "metal_hit_02",
                                            "metal_hit_hollow",
                                            "metal_hit_hard",
                                            "secret_discovered",
                                            "loot_bounce",
                                            "loot_spawn",
                                            "rock_hit",
                                            "rock_hit_small",
                                            "wind_push",
                                            "p1_bomb_fizz",
                                            "item_stolen",
                                            "p1_lamp_crank",
                                            "p1_lamp_switch",
                                            "heal_low",
                                            "heal_mid",
                                            "heal_high",
                                            "status_down",
                                            "p1_bombable_rock",
                                            "p1_gale_charge_atk_shout",
                                            "p1_gale_leap_shout",
                                            "gale_drowning",
                                            "p1_gale_head_hurt",
                                            "p1_gale_death",
                                            "dirt_impact",
                                            "bombed_rocks",
                                            "p1_tool_get_out",
                                            "p1_tool_put_away",
                                            "gale_skid",
                                            "p1_small_pot_break",
                                            "p1_big_pot_break",
                                            "p1_big_pot_hit",
                                            "p1_gale_atk_air_01_prep",
                                            "start_sprint",
                                            "p1_gale_hurt1",
                                            "p1_gale_hurt2",
                                            "p1_gale_hurt3",
                                            null, null,
                                            "max_health_upgrade",
                                            "big_item_get",
                                            "max_stamina_upgrade",
                                            "new_tool_get",
                                            null,
                                            "save_game",
                                            null, null, null, null, null, null, null, null, null};
        }
        else //    ------------ PATHO ZWO SOUNDS!!!! --------------
        {
            // Second name list, with the same length-sensitive layout as the first. Ids 0, 5, 12,
            // 13, 20, 30 to 33, 40 and the 50-onward voice block match the other list, while most
            // other ids hold different sounds.
            sfx_names_array = new string[]{ "low_health_warning",   //childID = 0
                                            "tool_electric_shot",
                                            "tool_electric_thud",
                                            "gale_roll",
                                            "gale_ledge_drop",
                                            "switch_hit",
                                            "tool_gun_draw",
                                            "explode_01",
                                            "gale_mine_ready",
                                            "gale_mine_stick",
                                            "gale_mine_detonate",
                                            "gale_mine_dud",
                                            "camera_zoom_in",
                                            "camera_zoom_out",
                                            "flashlight_switch",
                                            "flashlight_adjust",
                                            "flashlight_charge",
                                            "flashlight_burst",
                                            "gale_jump",
                                            "gale_leap",
                                            "request_denied",
                                            "death_smoke",
                                            "gale_atk_01",
                                            "gale_atk_02",
                                            "gale_atk_03",
                                            "gale_atk_air_01",
                                            "gale_atk_air_02",
                                            "gale_atk_down_01",
                                            "gale_atk_up_01",
                                            "punch_thud",
                                            "footstep_tile_01",
                                            "footstep_grass_01",
                                            "footstep_dirt_01",
                                            "footstep_gravel_01",
                                            null, null, null, null, null, null,
                                            "footstep_water_01",    //Childid = 40
                                            null, null, null, null, null, null, null, null, null,
                                            "f_Q", // idle
                                            "f_T", //Thinking
                                            "f_Z", //Pondering
                                            "f_B", //Bye!
                                            "f_C", //Congrats
                                            "f_D", //Do(and)
                                            "f_E", //Easy
                                            "f_G", //Great/Good
                                            "m_Q", //idle
                                            "m_T", //Thinking
                                            "m_Z", //Pondering
                                            "m_B", //Bye!
                                            "m_C", //Congrats
                                            "m_D", //Do(and)
                                            "m_E", //Easy
                                            "m_G", //Great/Good
                                            "m_K", //Look
                                            "m_H", //Hero
                                            "m_I", //Impress
                                            "m_J", //JOB (Good job!)
                                            "r_A", //Remember(the time)...
                                            "r_B", //King Tut
                                            "r_C", //Ducky...
                                            "r_D", /* "When all else is lost, cakes soothe the soul." */
                                            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                                            "defeat_flourish_01",
                                            "defeat_flourish_02",
                                            "defeat_flourish_03",
                                            "body_hit_stick_01",
                                            "body_hit_stick_02",
                                            "body_hit_stick_03",
                                            "body_hit_stick_final",
                                            "tool_electric_ricochet_01",
                                            "tool_electric_ricochet_02",
                                            "big_wood_hit",
                                            "big_wood_break",
                                            "small_wood_break_01",
                                            "small_wood_break_02",
                                            "bomb_ipeas_rxn",
                                            "tool_gun_empty",
                                            "stamina_bar_too_low",
                                            "pillow_hit",
                                            "cut_stab_01",
                                            "metal_box_1",
                                            "metal_box_2",
                                            "p1_menu_enter",
                                            "p1_menu_exit",
                                            "p1_menu_confirm",
                                            "p1_menu_back",
                                            "p1_menu_cursor",
                                            "p1_menu_swap",
                                            "badge_earned",
                                            "badge_not_earned",
                                            "wheel_equip",
                                            "p2_item_discard",
                                            "gale_gulp",
                                            "gale_chomp",
                                            "gale_swallow",
                                            "small_item_get",
                                            "small_item_get_fail",
                                            "coin_get",
                                            "coin_clink_01",
                                            "coin_continue",
                                            "coin_drop",
                                            "body_thud_1",
                                            "p1_water_wade",
                                            "p1_splash_in1",
                                            "p1_splash_in2",
                                            "p1_splash_out",
                                            "p1_splash_multi",
                                            "gale_hard_landing",
                                            "metal_hit_01",
                                            "metal_hit_02",
                                            "metal_hit_hollow",
                                            "metal_hit_hard",
                                            "secret_discovered",
                                            "loot_bounce",
                                            "loot_spawn",
                                            "rock_hit",
                                            "rock_hit_small",
                                            "wind_push",
                                            "gale_slide",
                                            "item_stolen",
                                            "gale_skid",
                                            null,
                                            "heal_low",
                                            "heal_mid",
                                            "heal_high",
                                            "status_down",
                                            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                                            "p1_gale_hurt1",
                                            "p1_gale_hurt2",
                                            "p1_gale_hurt3",
                                            null, null,
                                            "max_health_upgrade",
                                            "big_item_get",
                                            "max_stamina_upgrade",
                                            null, null,
                                            "save_game",
                                            null, null, null, null, null, null, null, null, null};
        }

        // The flag is updated before the loads, and the loading loop below does not consult it.
        _pho2_sfx_in_memory = load_pho2_sfx;

        // The loop runs over the chosen name list, not all 200 slots. Slots beyond the list, and
        // slots whose name is null, are left as they are; after the clearing step or on first
        // load, that means null.
        for (int i = 0; i < sfx_names_array.Length; i++)
        {
            if (sfx_names_array[i] != null)
            {
                // For example, "gale_roll" loads from "CommonSfx/gale_roll". Resources.Load
                // returns null when no such asset exists, and the `as` cast keeps that null, so a
                // missing file leaves an empty slot instead of throwing here.
                _common_sfx[i] = Resources.Load("CommonSfx/" + sfx_names_array[i], typeof(AudioClip)) as AudioClip;
            }
        }
    }



    /// <summary>
    /// Pauses or resumes the looping pool and the positional pool together. The global sources and
    /// the music players are left alone, so music and global announcements keep playing while
    /// gameplay sounds are paused.
    /// </summary>
    public void PauseAllSounds(bool pause_it)
    {
        if( pause_it )
        {
            // The bound is _max_num_looping_audio, which equals the current array length, so
            // looping slots added by RequestLoopingAudioObj are included.
            for (int c = 0; c < _max_num_looping_audio; c++)
            {
                _looping_audio_sources[c]._audio_src.Pause();
            }

            // All ten positional sources are paused, whether or not they are playing. UnPause
            // later resumes each from where it stopped.
            for (int i = 0; i < this._audio_sources.Length; i++)
            {
                _audio_sources[i].Pause();
            }
        }
        else
        {
            for (int c = 0; c < _max_num_looping_audio; c++)
            {
                _looping_audio_sources[c]._audio_src.UnPause();
            }
            
            for (int i = 0; i < this._audio_sources.Length; i++)
            {
                _audio_sources[i].UnPause();
            }
        }
    }


    /// <summary>
    /// Sends a target volume and change rate to one active player, found by case-insensitive name,
    /// or, when adjust_all_songs is true, to every active player, ignoring music_name. Only
    /// ACTIVE_MUSIC_PLAYERS is searched, so the named song must be part of the latest PlayMusic
    /// phrase list. Benched players are never touched here.
    /// </summary>
    public void AdjustMusicVolume(string music_name, float new_goal_volume, float vol_change_rate = 1f, bool restart_song = false, bool adjust_all_songs = false)
    {
        if (!adjust_all_songs)
        {
            MusicPlayerLogic music_player = _RetrieveMusicPlayerByMusicName(music_name, ACTIVE_MUSIC_PLAYERS);
            // Logs the restart flag before passing it on to the player.
            DebugTexter.Inform("Restart song C? " + restart_song, GL.yellow_color);
            music_player.AdjustVolumeAndRate(new_goal_volume, vol_change_rate, restart_song);
        }
        else
        {
            // Empty slots are skipped, so calling this with no active music does nothing.
            for (int i = 0; i < ACTIVE_MUSIC_PLAYERS.Length; i++)
            {
                if (ACTIVE_MUSIC_PLAYERS[i] != null)
                {
                    ACTIVE_MUSIC_PLAYERS[i].AdjustVolumeAndRate(new_goal_volume, vol_change_rate, restart_song);
                }
            }
        }
    }


    /// <summary>
    /// song_phrases is a ';'-separated list of phrases. Each phrase is a song name, optionally
    /// followed by ',key=value' pairs with the keys vol, rate and initial_trans; for example
    /// "forest,vol=0.6;cave,rate=0.5". Every active player is benched first. Each phrase then gets
    /// a player: a benched player already holding that song keeps playing with a new target,
    /// otherwise the quietest benched player starts the clip. Only four players exist, so at most
    /// four phrases can be placed.
    /// </summary>
    public void PlayMusic(string song_phrases)
    {
        // The text is split with no trimming, so spaces around ';' or ',' become part of song or
        // parameter names.
        string[] music_phrase_array = song_phrases.Split(';');
        //NOTE: The first music phrase always specifies the song that you want to OVERPOWER. How can this work? 
        // Well, let's say you want to transition into a song that was ALREADY bumpin. 
        // The first music phrase ensures that you will EITHER shut off a previously playing song OR create 
        // instances of a musice player that reduces the volume of the previously playing song down to zilch.

        //--------------------------------------------------------------------------------------------
        //NOTE: With that in mind, we have no choice but to move ALL of the active music players that are currently playing to the BENCHED MUSIC PLAYERS        
        //--------------------------------------------------------------------------------------------
        for (int i = 0; i < ACTIVE_MUSIC_PLAYERS.Length; i++)
        {
            // Each active player is told to Bench while still referenced from the active slot,
            // then moved to the bench and cleared. This leaves ACTIVE_MUSIC_PLAYERS empty, so the
            // phrase loop below refills it in phrase order. The bench always has room, because the
            // two arrays together hold only the four players.
            if (ACTIVE_MUSIC_PLAYERS[i] != null)
            {
                ACTIVE_MUSIC_PLAYERS[i].Bench();
                _InsertMusicPlayer(ACTIVE_MUSIC_PLAYERS[i], BENCHED_MUSIC_PLAYERS);
                ACTIVE_MUSIC_PLAYERS[i] = null;
            }
        }
        
        for (int i = 0; i < music_phrase_array.Length; i++)
        {
            //----------------------------------
            //Parse the song phrase...
            //----------------------------------
            string[] single_song_entries = music_phrase_array[i].Split(',');
            // The first comma-separated entry is always taken as the song name. Everything after
            // it must be key=value.
            string     song_name       = single_song_entries[0];
            // Defaults when a phrase gives no parameters are volume 1, change rate 2 and no
            // transition. For example, "cave" yields (1, 2, null), while "forest,vol=0.6" yields
            // (0.6, 2, null).
            float      max_vol         = 1f;
            float      vol_change_rate = 2f;
            string     initial_trans   = null;
            if (single_song_entries.Length > 1)    //The first entry is the song name, while the other entries are music parameters...
            {
                for (int j = 1; j < single_song_entries.Length; j++)
                {
                    // Each parameter is split on '='; index 0 is the key and index 1 the value.
                    string[] parameter_array = single_song_entries[j].Split('=');
                    if (parameter_array[0] == "vol")
                    {
                        // InvariantCulture makes "0.6" parse with a dot as the decimal separator
                        // whatever the device locale. A comma decimal could never reach this point
                        // anyway, since ',' already separates parameters.
                        max_vol = float.Parse(parameter_array[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (parameter_array[0] == "rate")
                    {
                        vol_change_rate = float.Parse(parameter_array[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (parameter_array[0] == "initial_trans")
                    {
                        initial_trans = parameter_array[1];
                    }
                    else
                    {
                        // An unknown key throws. By then every previously active player has been
                        // benched and earlier phrases have already been placed, so the call leaves
                        // music in that partial state.
                        throw new System.Exception("Unrecognized parameter while parsing 'music' object. Offender: " + parameter_array[0]);
                    }
                }
            }
            //----------
            //If an initial transition is specified, let's load that guy into memory now so that we can use it...
            if (initial_trans != null)
            {
                // The transition clip is loaded from Resources/Music and stored in the uncommon
                // map under its bare name, replacing any entry with that key. Because it shares
                // that map, a later ManageUncommonSfxMemory call that doesn't list the name will
                // unload it.
                AudioClip trans_clip = Resources.Load("Music/" + initial_trans, typeof(AudioClip)) as AudioClip;
                _uncommon_sfx_audioclip_map[initial_trans] = trans_clip;
            }

            //---------------------
            //First, check to see if there's already an instance of a musicplayer that contains this song name (this can happen if you are, say, decreasing the
            // volume of the currently playing song, while also fading in this song gradually)...
            MusicPlayerLogic music_player = _RetrieveMusicPlayerByMusicName(song_name, BENCHED_MUSIC_PLAYERS);
            if (music_player != null)
            {
                // On this reuse path the player leaves the bench and only its volume target and
                // rate change. initial_trans is not passed here, so a transition applies only to
                // songs started freshly below.
                _RemoveMusicPlayer(music_player, BENCHED_MUSIC_PLAYERS);
                music_player.AdjustVolumeAndRate(max_vol, vol_change_rate);
            }
            else
            {                
                //-----------
                //If there is no music player even in the makeshift bench, then we must pick the music player that is the softest (weakest) from the BENCHED array...
                music_player = _RetrieveMostSuitableMusicPlayerForNewSong();
                AudioClip song_audioclip = Resources.Load("Music/" + song_name, typeof(AudioClip)) as AudioClip;
                // A song name with no asset under Resources/Music throws, naming the song.
                if (song_audioclip == null) { throw new System.Exception("Requested a song to play that doesn't exist! Offender: " + song_name); }
                music_player.PlayMusic(song_audioclip, max_vol, vol_change_rate, initial_trans);
            }
            // Either path ends with the player in the first free active slot, so the active array
            // lists players in phrase order.
            _InsertMusicPlayer(music_player, ACTIVE_MUSIC_PLAYERS);
        }
    }



    /// <summary>
    /// Splits on ',' instead of ';', so it inspects only the text before the first comma of the
    /// whole string, and throws if that text contains '='. For example, "vol=1,forest" throws and
    /// "forest,vol=1" passes.
    /// </summary>
    private void _FormatCheck(string song_phrases)
    {
        //A music phrase is in the form;
        //music_name,vol=1.0,rate=0.8;music_name,rate=3.5;music_name,vol=0.75
        string[] music_phrase_array = song_phrases.Split(',');
        //Check that the first element in the music phrase is a song name, NOT a music parameter...
        if (music_phrase_array[0].IndexOf('=') != -1) { throw new System.Exception("The first entry in a song phrase must be the song name! Offender: " + song_phrases); }
    }

    /// <summary>
    /// Puts the player in the first null slot, so filled slots stay packed from the front when
    /// inserts follow a full clear. A full array throws instead of dropping the player.
    /// </summary>
    private void _InsertMusicPlayer(MusicPlayerLogic music_player_to_insert, MusicPlayerLogic[] array_to_insert)
    {
        for (int i = 0; i < array_to_insert.Length; i++)
        {
            if (array_to_insert[i] == null) { array_to_insert[i] = music_player_to_insert; return; }
        }
        throw new System.Exception("Unable to insert Music Player into array since it was full");
    }

    /// <summary>
    /// Matches by reference and clears only the first matching slot, which can leave a gap in the
    /// middle. Throws if the player is not in the array.
    /// </summary>
    private void _RemoveMusicPlayer(MusicPlayerLogic music_player_to_insert, MusicPlayerLogic[] array_to_remove_from)
    {
        for (int i = 0; i < array_to_remove_from.Length; i++)
        {
            if (array_to_remove_from[i] == music_player_to_insert) { array_to_remove_from[i] = null; return; }
        }
        throw new System.Exception("Unable to remove Music Player from this array since array did not contain it");        
    }

    /// <summary>
    /// Returns the first non-null player whose music_name equals the argument after lower-casing
    /// both sides; for example, "Forest" finds a player holding "forest". Players with a null
    /// music_name are skipped, and null is returned when nothing matches.
    /// </summary>
    private MusicPlayerLogic _RetrieveMusicPlayerByMusicName(string music_name, MusicPlayerLogic[] array_to_retrieve_from)
    {
        for (int i = 0; i < array_to_retrieve_from.Length; i++)
        {
            if (array_to_retrieve_from[i] != null)
            {
                if (array_to_retrieve_from[i].music_name != null)
                {
                    if (array_to_retrieve_from[i].music_name.ToLower().Equals(music_name.ToLower()))
                    {
                        return array_to_retrieve_from[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the benched player with the lowest audio_src.volume off the bench and returns it. The
    /// first loop seeds the search with the first non-null slot; the second compares only later
    /// slots with a strict '&lt;', so ties keep the earlier index. For example, bench volumes
    /// [null, 0.4, 0, 0] give seed index 1 (0.4), then index 2 wins (0 &lt; 0.4), and index 3 does
    /// not replace it (0 is not &lt; 0).
    /// </summary>
    private MusicPlayerLogic _RetrieveMostSuitableMusicPlayerForNewSong() //Find the music player with the lowest volume...
    {
        int smallest_vol_index = -1;
        // The 1f start value is replaced by the seed's volume whenever the bench holds any player.
        float currently_known_smallest_volume = 1f;
        int i;
        for (i = 0; i < BENCHED_MUSIC_PLAYERS.Length; i++)
        {
            if (BENCHED_MUSIC_PLAYERS[i] != null)
            {
                smallest_vol_index = i;
                currently_known_smallest_volume = BENCHED_MUSIC_PLAYERS[i].audio_src.volume;
                // A break skips the for-loop's own increment. Moving i past the seed here makes
                // the second loop begin at the next slot instead of comparing the seed with
                // itself.
                i++;
                break;
            }
        }

        for (; i < BENCHED_MUSIC_PLAYERS.Length; i++)
        {
            if (BENCHED_MUSIC_PLAYERS[i] != null)
            {
                if (BENCHED_MUSIC_PLAYERS[i].audio_src.volume < currently_known_smallest_volume)
                {
                    smallest_vol_index = i;
                    currently_known_smallest_volume = BENCHED_MUSIC_PLAYERS[i].audio_src.volume;
                }
            }
        }

        // Clearing the slot hands the player to the caller, which PlayMusic then inserts into
        // ACTIVE_MUSIC_PLAYERS. This keeps each player in exactly one array.
        MusicPlayerLogic player_to_return = BENCHED_MUSIC_PLAYERS[smallest_vol_index];
        BENCHED_MUSIC_PLAYERS[smallest_vol_index] = null;
        return player_to_return;
    }


















    /// <summary>
    /// Returns a cached uncommon clip, loading it from Resources/UncommonSfx on first request. The
    /// red log line marks a load that happened at play time because the name wasn't loaded
    /// beforehand by ManageUncommonSfxMemory. A missing asset is cached as null and returned as
    /// null from then on.
    /// </summary>
    public AudioClip GetUncommonAudioClip(string sfx_name)
    {
        if (!_uncommon_sfx_audioclip_map.ContainsKey(sfx_name))
        {
            _uncommon_sfx_audioclip_map[sfx_name] = Resources.Load("UncommonSfx/" + sfx_name, typeof(AudioClip)) as AudioClip;            
            DebugTexter.Inform("<b>Uncommon Sfx '" + sfx_name + "' not found in memory!</b>", GL.red_color);
        }
        return _uncommon_sfx_audioclip_map[sfx_name];
    }

    /// <summary>
    /// Direct array lookup with no bounds or load check. Valid ids are 0 to 199, padding ids and
    /// ids read before LoadAllCommonSfx return null, and the clip an id names depends on which set
    /// was loaded.
    /// </summary>
    public AudioClip GetCommonAudioClip(int sfx_id)
    {
        return _common_sfx[sfx_id];
    }

	/// <summary>
	/// Plays an id-addressed clip on one of the three 2D sources. PlayOneShot scales by volume and
	/// lets several one-shots overlap on the same source. The pitch is written to the shared source
	/// before playing.
	/// </summary>
	public void PlayGlobalCommonSfx(int audio_clip_index, float volume = 1, float pitch = 1, int src_index = 0)
    {
        this._global_audio_sources[src_index].pitch = pitch;
        this._global_audio_sources[src_index].PlayOneShot(_common_sfx[audio_clip_index], volume);
    }

    /// <summary>
    /// Same as PlayGlobalCommonSfx but by name, loading the clip on demand like
    /// GetUncommonAudioClip. It returns the clip's length in seconds so the caller can time
    /// follow-up actions. The length comes from the clip itself and is not scaled by the pitch
    /// argument.
    /// </summary>
    public float PlayGlobalUncommonSfx(string sfx_name, float volume = 1, float pitch = 1, int src_index = 0)
    {
        if( !_uncommon_sfx_audioclip_map.ContainsKey(sfx_name) )
        {
            _uncommon_sfx_audioclip_map[sfx_name] = Resources.Load("UncommonSfx/" + sfx_name, typeof(AudioClip)) as AudioClip;
            DebugTexter.Inform("<b>Uncommon Sfx '" + sfx_name + "' not found in memory!</b>", GL.red_color);
        }
        this._global_audio_sources[src_index].pitch = pitch;
        this._global_audio_sources[src_index].PlayOneShot(_uncommon_sfx_audioclip_map[sfx_name], volume);

        return _uncommon_sfx_audioclip_map[sfx_name].length;
    }

    /// <summary>
    /// Stops whatever the chosen global source is playing; src_index must be 0, 1 or 2.
    /// </summary>
    public void StopGlobalSfx(int src_index)
    {
        this._global_audio_sources[src_index].Stop();
    }

    /// <summary>
    /// audio_index is the value returned by PlayCommonSfx or PlayUncommonSfx. It only refers to
    /// that sound until ten more positional plays rotate back to the same source.
    /// </summary>
    public void StopSfx(int audio_index)
    {
        this._audio_sources[audio_index].Stop();
    }

    /// <summary>
    /// Plays an id-addressed clip at a world position on the next pooled source and returns that
    /// source's index for StopSfx. pan_level blends between stereo (0) and 3D (1), with a default
    /// of 0.95, mostly 3D. initial_delay is in seconds; only an exact 0 plays immediately.
    /// </summary>
    public int PlayCommonSfx(int audio_clip_index, Vector3 transform_position, float max_vol = 1f, float pan_level = 0.95f, float pitch_level = 1f, float initial_delay = 0f)
    {
        // The index is captured before the rotation advances, so the caller receives the slot that
        // actually plays this sound.
        int return_index = _audio_index;
        //Now that we have the right audio_source, we need to set up some parameters...
        AudioSource src = this._audio_sources[_audio_index];

        // Moving the pooled source's object to the requested point is what makes 3D attenuation
        // and panning relative to the listener work.
        src.transform.position = transform_position;
        // This overrides the spatialBlend set in Awake on every call, so each sound carries its
        // own 2D/3D mix.
        src.spatialBlend = pan_level;   //1 means 3D sound, 0 means stereo...               
        src.pitch = pitch_level;
        // Immediate play uses PlayOneShot with max_vol as the scale on a source at volume 1, which
        // lets it overlap earlier sounds on the same source. PlayDelayed needs the clip assigned
        // to the source, so max_vol goes on the source volume instead, and assigning the clip
        // replaces the source's previous clip.
        if( initial_delay == 0f )
        {
            src.volume = 1f;
            src.PlayOneShot(_common_sfx[audio_clip_index], max_vol);
        }
        else
        {
            src.clip = _common_sfx[audio_clip_index];
            src.volume = max_vol;
            src.PlayDelayed(initial_delay);
        }        
        
        // Rotation example: with _audio_index at 9, the call plays on source 9, returns 9, and the
        // index becomes 10, which wraps to 0 for the next call.
        _audio_index++;
        if (_audio_index >= _audio_sources.Length) { this._audio_index = 0; }

        return return_index;
    }

    /// <summary>
    /// Same rotation, positioning and delay handling as PlayCommonSfx, but the clip is looked up by
    /// name in the uncommon cache and loaded on demand when absent.
    /// </summary>
    public int PlayUncommonSfx(string sfx_name, Vector3 transform_position, float max_vol = 1f, float pan_level = 0.95f, float pitch_level = 1f, float initial_delay = 0f)
    {
        int return_index = _audio_index;
        //Now that we have the right audio_source, we need to set up some parameters...
        AudioSource src = this._audio_sources[_audio_index];

        src.transform.position = transform_position;
        src.spatialBlend = pan_level;   //1 means 3D sound, 0 means stereo...       
        src.pitch = pitch_level;

        //------------------------------------------------------------------------------
        if (!_uncommon_sfx_audioclip_map.ContainsKey(sfx_name))
        {
            _uncommon_sfx_audioclip_map[sfx_name] = Resources.Load("UncommonSfx/" + sfx_name, typeof(AudioClip)) as AudioClip;
            DebugTexter.Inform("<b>Uncommon Sfx '" + sfx_name + "' not found in memory!</b>", GL.red_color);
        }
        if( initial_delay == 0f )    //No initial delay...
        {
            src.volume = 1f;
            src.PlayOneShot(_uncommon_sfx_audioclip_map[sfx_name], max_vol);
        }
        else
        {
            src.clip = _uncommon_sfx_audioclip_map[sfx_name];
            src.volume = max_vol;
            src.PlayDelayed(initial_delay);
        }

        _audio_index++;
        if (_audio_index >= _audio_sources.Length) { this._audio_index = 0; }

        return return_index;
    }
    


    /// <summary>
    /// Hands out the first looping entry whose occupied flag is false, after calling Reset on it.
    /// When every entry is occupied, the pool grows by exactly one, so repeated shortages enlarge
    /// it one entry per request and it never shrinks.
    /// </summary>
    public LoopingAudioLogic RequestLoopingAudioObj()
    {
        int i;
        for (i = 0; i < _max_num_looping_audio; i++)
        {
            if (!_looping_audio_sources[i].occupied)
            {
                break;
            }
        }
        
        // Growth example: with 5 entries all occupied, i ends at 5. The counter becomes 6, the
        // five old references are copied into a new array of 6, and a new object fills index 5,
        // which is returned.
        if (i >= _max_num_looping_audio)    //No available slots, gotta expand looping audio array....
        {
            _max_num_looping_audio++;
            LoopingAudioLogic[] temp = this._looping_audio_sources;

            _looping_audio_sources = new LoopingAudioLogic[_max_num_looping_audio];
            for (int j = 0; j < temp.Length; j++)
            {
                _looping_audio_sources[j] = temp[j];
            }

            i = _max_num_looping_audio - 1;

            GameObject source = new GameObject("LoopAudioSRC_object");
            source.AddComponent<AudioSource>();
            _looping_audio_sources[i] = source.AddComponent<LoopingAudioLogic>();
            // The log reports the new pool size, which helps spot how many looping sounds a scene
            // really needs at once.
            DebugTexter.Inform("Not enough Looping Audio Sources! Had to expand. New Looping Audio size: " + _max_num_looping_audio, "ffffff");
        }

        // Reset runs for reused and newly created entries alike, so the caller always receives an
        // entry in its reset state.
        _looping_audio_sources[i].Reset();
        return _looping_audio_sources[i];
    }

    /// <summary>
    /// Calls Release on every looping entry, including any added by growth, because the bound
    /// follows _max_num_looping_audio.
    /// </summary>
    public void StopAllLoopingAudio()
    {
        for (int i = 0; i < _max_num_looping_audio; i++)
        {
            _looping_audio_sources[i].Release();
        }
    }





    /// <summary>
    /// Makes the uncommon cache hold exactly the named solo sounds plus every sound in the named
    /// packs. Both arguments are comma-separated, and either may be null. For example, with {a, b}
    /// cached and solo "b,c", a is unloaded, c is loaded and b stays. Anything else in the cache is
    /// unloaded too, including clips loaded on demand and music transition clips.
    /// </summary>
    public void ManageUncommonSfxMemory(string sound_packs_string, string solo_sfx_string)
    {
        // A HashSet collapses duplicates. Sounds shared between packs, such as metal_hit_1 in
        // flysentry and security_camera, are counted once.
        HashSet<string> set_of_sfx_sounds_that_should_be_in_memory_right_now = new HashSet<string>();         
        
        //1) Retrieve Solo Sounds...
        if( solo_sfx_string != null )
        {
            // Names are not trimmed, so "b, c" would ask for " c" with a leading space.
            string[] solo_sfx_names_array = solo_sfx_string.Split(',');
            for (int i = 0; i < solo_sfx_names_array.Length; i++) { set_of_sfx_sounds_that_should_be_in_memory_right_now.Add(solo_sfx_names_array[i]); }
        }

        //2) Retrieve Pack Sounds...
        if (sound_packs_string != null)
        {            
            string[] sfx_pack_names_array = sound_packs_string.Split(',');
            for (int i = 0; i < sfx_pack_names_array.Length; i++)
            {
                // An unknown pack name throws here, before steps 3 and 4 run, so the cache is left
                // unchanged by the failed call.
                string[] sfx_names_array = _ExtractPackSoundNames(sfx_pack_names_array[i]);
                for (int j = 0; j < sfx_names_array.Length; j++)
                {
                    set_of_sfx_sounds_that_should_be_in_memory_right_now.Add(sfx_names_array[j]);
                }
            }
        }

        //3) Go through all of the uncommon sound names and OFFLOAD the ones that should not be in memory...
        List<string> all_loaded_sfx = new List<string>(this._uncommon_sfx_audioclip_map.Keys);
        foreach (string sfx_name in all_loaded_sfx)
        {
            if (!set_of_sfx_sounds_that_should_be_in_memory_right_now.Contains(sfx_name))
            {
                // The removal drops only the entries whose name is missing from the wanted set.
                // Wanted names that are already cached keep their loaded clip.
                _LoadOrUnloadUncommonSfxIntoMemory(sfx_name, false);
            }
        }

        //4) Now go through all of the uncommon sounds that need to be in memory, and load them if they weren't already in memory...
        foreach (string sfx_name in set_of_sfx_sounds_that_should_be_in_memory_right_now)
        {
            // Names already cached, including those cached as null, are skipped by the loader.
            // Only new names trigger a Resources load.
            _LoadOrUnloadUncommonSfxIntoMemory(sfx_name, true);            
        }
    }

    /// <summary>
    /// Maps a pack name to the uncommon sound names it needs, with an exact, case-sensitive match.
    /// A null or empty pack name gives an empty list, and so do several recognized packs with empty
    /// lists. Any other unrecognized name throws. Many packs share entries: heavy_stomp appears in
    /// rock_eater and peace_keeper, and the three p1_zombot packs list identical names.
    /// </summary>
    private string[] _ExtractPackSoundNames(string sfx_pack_name)
    {
        if (string.IsNullOrEmpty(sfx_pack_name))    //Just in case...
        {
            return new string[] { };    //Return empty string array...
        }

        switch (sfx_pack_name)
        {
            case ("toad"):
                return new string[] {
                                        "frog_croak",
                                        "frog_die"
                                    };

            case ("flysentry"):
                return new string[] {
                                        "metal_hit_1",
                                        "metal_hit_2",
                                        "metal_hit_3",
                                        "metal_sweetener_1",
                                        "flysentry_fly"
                                    };

            case ("spider"):
                return new string[] {
                                        "spider_attack",
                                        "spider_crawling",
                                        "spider_death",
                                        "spider_hit"
                                    };

            // This pack is recognized but needs no sounds. Listing it is allowed, unlike an
            // unknown name, which throws.
            case ("keeper_gunner"):
                return new string[]
                {
                };

            case ("rock_eater"):
                return new string[] {
                                        "rockmimic_charge",
                                        "rockmimic_hurt",
                                        "rockmimic_death",
                                        "rockmimic_prepare_charge",
                                        "rockmimic_rebound",
                                        "rockmimic_awaken",
                                        "rockmimic_stirring",
                                        "heavy_stomp",
                                        "heavy_jump"
                                    };
            case ("security_camera"):
                return new string[] {
                                        "security_cam_alert",
                                        "security_cam_moving",
                                        "security_cam_lightning",
                                        "metal_hit_1",
                                        "metal_hit_2",
                                        "metal_hit_3",
                                        "metal_sweetener_1",
                                    };
            case ("peace_keeper"):
                return new string[]
                {
                    "peace_robo_wakeup",
                    "peace_robo_transform",
                    "heavy_stomp",
                    "robo_cooldown",
                    "robo_steam",
                    "robo_rocket",
                    "robo_movement",
                    "robo_punch",
                    "robo_rocket_fist_launch",
                    "robo_warning",
                    "robo_reconnect",
                    "robo_wail",
                    "big_explosion",
                    "health_bar_entrance"
                };
            case ("smart_projectile"):
                return new string[] { };
            //-------------------------
            //-------------------------
            case ("p1_target"):
                return new string[]
                {
                    "target_hit",
                    "target_hit_bells"
                };
            case ("p1_cave_bat"):
                return new string[]
                {
                    "bat_wake",
                    "bat_death"
                };
            case ("p1_bee"):
                return new string[]{

                        "bee_die",
                        "bee_charge"
                    };
            case ("p1_spider"):
                return new string[]
                {
                    "p1_spider_drop",
                    "p1_spider_rewind",
                    "p1_spider_death"
                };
            case ("p1_slug"):
                return new string[] { "p1_slug" };
            case ("p1_toad"):
                return new string[]
                {
                    "frog_croak",
                    "frog_die"
                };
            case ("p1_drake"):
                return new string[]
                {
                    "p1_drake_squeak",
                    "p1_drake_pain",
                    "p1_drake_death",
                    "p1_burrowing",
                    "p1_spit"
                };
            case ("p1_blue_bandit"):
                return new string[]{ "p1_alert",
                                     "p1_bandit_hurt",
                                     "p1_bandit_defeat",
                                     "p1_bandit_charge",
                                     "p1_bandit_charge_swing",
                                     "p1_bandit_axe_swing" };
            case ("p1_red_bandit"):
                return new string[]{ "p1_alert",
                                     "p1_bandit_hurt",
                                     "p1_bandit_defeat",
                                     "p1_axe_throw",
                                     "p1_bandit_throw",
                                     "p1_axe_hit"};
            case ("p1_arc"):
                return new string[]{ "p1_alert",
                                     "p1_arc_hurt",
                                     "p1_arc_defeat",
                                     "p1_bandit_charge",
                                     "p1_arc_charge_swing",
                                     "p1_bandit_axe_swing",
                                     "p1_axe_throw",
                                     "p1_arc_throw",
                                     "p1_axe_hit",
                                     "p1_rattle"};
            case ("p1_kobold"):
                return new string[]{ "p1_kobold_pain",
                                     "p1_kobold_defeat",
                                     "p1_kobold_draw",
                                     "p1_kobold_shoot",
                                     "p1_kobold_warp1",
                                     "p1_kobold_warp2"};
            case ("p1_zombot_white"):
                return new string[]
                {
                    "p1_zombot_gargle",
                    "p1_zombot_getup",
                    "p1_zombot_headturn",
                    "p1_zombot_scream",
                    "p1_zombot_shutoff",
                    "p1_zombot_spit",
                    "p1_zombot_walk",
                    "p1_metal_sweetener",
                    "p1_poison_creep",
                    "robo_reconnect",
                    "p1_axe_throw"
                };
            case ("p1_zombot_red"):
                return new string[]
                {
                    "p1_zombot_gargle",
                    "p1_zombot_getup",
                    "p1_zombot_headturn",
                    "p1_zombot_scream",
                    "p1_zombot_shutoff",
                    "p1_zombot_spit",
                    "p1_zombot_walk",
                    "p1_metal_sweetener",
                    "p1_poison_creep",
                    "robo_reconnect",
                    "p1_axe_throw"
                };
            case ("p1_zombot_broken"):
                return new string[]
                {
                    "p1_zombot_gargle",
                    "p1_zombot_getup",
                    "p1_zombot_headturn",
                    "p1_zombot_scream",
                    "p1_zombot_shutoff",
                    "p1_zombot_spit",
                    "p1_zombot_walk",
                    "p1_metal_sweetener",
                    "p1_poison_creep",
                    "robo_reconnect",
                    "p1_axe_throw"
                };
            case ("p1_boss_toad"):
                return new string[]{
                    "victory_fanfare",
                    "p1_boss_defeat",
                    "p1_boss_stomp",
                    "p1_boss_jump",
                    "p1_boss_breath",
                    "p1_boss_inhale",
                    "p1_boss_sniff",
                    "p1_boss_swallow",
                    "p1_boss_spit",
                    "p1_boss_pain",
                    "p1_gut_explosion",
                    "p1_boss_gargle",
                    "p1_boss_petrify",
                    "p1_boss_roof_break",
                    "p1_boss_snore",
                    "p1_cartoon_drop",
                    "p1_boss_roar",
                    "p1_health_bar_refill"
                };
            case ("p1_boss_drake"):
                return new string[]
                {
                    "victory_fanfare",
                    "p1_boss_defeat",
                    "p1_boss_drake_crash",
                    "p1_boss_drake_roll",
                    "p1_boss_jump",
                    "p1_boss_drake_burrow",
                    "p1_boss_drake_growl",
                    "p1_boss_drake_wakeup_roar",
                    "p1_fall_rock",
                    "p1_boss_drake_tail_prepare",
                    "p1_boss_drake_tail_whip",
                    "p1_boss_drake_chomp",
                    "p1_boss_swallow",
                    "p1_gut_explosion",
                    "p1_drake_summon",
                    "p1_boss_stomp",
                    "p1_health_bar_refill",
                    "p1_cartoon_drop"
                };
            case ("p1_boss_kobold"):
                return new string[]{
                    "p1_kobold_warp2",
                    "p1_kobold_boss_slash",
                    "p1_kobold_boss_unsheathe",
                    "p1_kobold_boss_sword_hit",
                    "p1_kobold_boss_slash_prep",
                    "p1_katash_programming",
                    "p1_kobold_boss_hurt1",
                    "p1_kobold_boss_hurt2",
                    "p1_alert",
                    "p1_chomp",
                };
            case ("p1_kobold_ship"):
                return new string[]{
                    "p1_kobold_ship_enter",
                    "p1_kobold_ship_idle",
                    "p1_kobold_ship_laser",
                    "p1_kobold_ship_deploy",
                    "p1_kobold_ship_charge_laser",
                    "p1_turret_explode",
                    "p1_zombot_shutoff",
                    "p1_deploy_metal",
                    "p1_kobold_ship_beep",
                    "p1_kobold_boss_laugh",
                    "p1_kobold_boss_bad_food",
                    "p1_kobold_boss_good_food"
                };
            case ("p1_slime"):
                return new string[]{
                    "p1_slime_pop",
                    "p1_slime_prepare_atk",
                    "p1_slime_attack",
                    "p1_slime_rise",
                    "p1_slime_drop_prepare"
                };
            case ("p1_poison_slime"):
                return new string[]{
                    "p1_slime_pop",
                    "p1_slime_prepare_atk",
                    "p1_slime_attack",
                    "p1_slime_rise",
                    "p1_slime_drop_prepare"
                };
            case ("p1_slimeboss"):
                return new string[]{
                    "slime_boss_spike",
                    "slime_boss_whip",
                    "slime_boss_shoot",
                    "slime_boss_death",
                    "slime_boss_rise",
                    "slime_boss_prepare_atk",
                    "slime_boss_shrink",
                    "slime_boss_grunt1",
                    "slime_boss_grunt2",
                    "slime_boss_grunt3",
                    "slime_boss_move",
                    "p1_zombot_spit",
                    "p1_poison_creep"
                };
            case ("p1_poison_slimeboss"):
                return new string[]{
                    "slime_boss_spike",
                    "slime_boss_whip",
                    "slime_boss_shoot",
                    "slime_boss_death",
                    "slime_boss_rise",
                    "slime_boss_prepare_atk",
                    "slime_boss_shrink",
                    "slime_boss_grunt1",
                    "slime_boss_grunt2",
                    "slime_boss_grunt3",
                    "slime_boss_move",
                    "p1_zombot_spit",
                    "p1_poison_creep"
                };
            case ("p1_flying_mine"):
                return new string[] { "p1_flying_mine_spin",
                                      "p1_flying_mine_open",
                                      "p1_flying_mine_fail" };
            case ("p1_enemy_cohort"):
                return new string[]
                {
                };
            //------------------------------------
            //------------------------------------
            case ("p_snaptrap"):
                return new string[] { "snap_trap_close" };
            case ("p_hitswitch"):
                return new string[]{"crystal_hit"};
            case ("p_weightswitch"):
                return new string[] { "weight_switch_pressed",
                                      "weight_switch_unpressed",
                                      "weight_switch_pressed_forever" };
            case ("p_tripwire"):
                return new string[] { "p1_tripwire_snap" };
            // Fall-through: p_triplaser and p_triplaserblock share the same three sounds.
            case ("p_triplaser"):
            case ("p_triplaserblock"):
                return new string[] { "p1_laser_alarm_fireonce",
                                      "p1_laser_alarm_loop",
                                      "p1_laser_alarm_touched" };
            case ("p_duri_fruit"):
                return new string[] { "p1_duri_smash",
                                      "p1_duri_crack",
                                      "p1_duri_impact" };
            // p_fruit returns the same list as p_duri_fruit, so either name loads the same three
            // clips.
            case ("p_fruit"):
                return new string[] { "p1_duri_smash",
                                      "p1_duri_crack",
                                      "p1_duri_impact" };
            case ("p_trapshooter"):
                return new string[] { "p1_rock_break",
                                      "p1_blow_dart",
                                      "p1_trap_arrow_reload",
                                      "p1_dart_hit",
                                      "p1_kobold_shoot"};
            case ("p_puki"):
                return new string[] { "p1_puki_bounce",
                                      "p1_puki_bleat1",
                                      "p1_puki_bleat2",
                                      "slide",
                                      "p1_puki_angry",
                                      "p1_puki_mad"};
            case ("p_perro"):
                return new string[]
                {
                    "p1_perro_chatter1",
                    "p1_perro_chatter2",
                    "p1_perro_hurt",
                    "p1_perro_fly",
                    "p1_cartoon_drop",
                };
            case ("p_bird"):
                return new string[] { "bird_die",
                                      "bird_fly",
                                      "bird_chirp1",
                                      "bird_chirp2",
                                      "bird_chirp3" };
            //-------------------------
            //-------------------------
            case ("p_liftdoor"):
            // These three packs fall through to one empty list. They are valid names that add
            // nothing to memory.
            case ("p_solidwall"):
            case ("p_fallingplatform"):
                return new string[] { };
            //-------------------------
            //-------------------------
            case ("duri_forest"):
                return new string[]{    "p1_duri_crack",
                                        "p1_branch_crack"};
            case ("anuri_environment"):
                return new string[]{    "bone_crack",
                                        "bone_break"};
            case ("keeper_environment"):
                return new string[]{	"pipe_keeper_elevator_open",
			                            "pipe_keeper_elevator_close",
			                            "pipe_keeper_elevator_move",
			                            "pipe_pneumo_tube_movement",
			                            "pipe_pneumo_gate_open",
			                            "pipe_pneumo_tube_launch"};
            // Any pack name not matched above ends here, which aborts ManageUncommonSfxMemory
            // before it changes the cache.
            default:
                throw new System.Exception("UnloadUncommonSfx received unrecognized 'pack' get request. The pack name was : " + sfx_pack_name);
        }
    }


    /// <summary>
    /// Loads a name into the cache only when the key is absent. It unloads and removes the entry
    /// only when the key is present, so repeated calls with the same arguments do nothing after the
    /// first.
    /// </summary>
    private void _LoadOrUnloadUncommonSfxIntoMemory(string sfx_name, bool load_into_memory)
    {        
        if (load_into_memory)
        {
            if (!_uncommon_sfx_audioclip_map.ContainsKey(sfx_name))
            {
                _uncommon_sfx_audioclip_map[sfx_name] = Resources.Load("UncommonSfx/" + sfx_name, typeof(AudioClip)) as AudioClip;
            }
        }
        else
        {
            if (_uncommon_sfx_audioclip_map.ContainsKey(sfx_name))
            {
                // The asset is released before the key is removed, so a later load request for the
                // same name goes back to Resources and reloads it.
                Resources.UnloadAsset(_uncommon_sfx_audioclip_map[sfx_name]);
                _uncommon_sfx_audioclip_map.Remove(sfx_name);
            }
        }
    }

    /// <summary>
    /// Writes a numbered list of every cached uncommon sound name, starting at 1, through
    /// DebugTexter, for checking which clips ManageUncommonSfxMemory and the on-demand loads have
    /// left in memory.
    /// </summary>
    public void DisplayUncommonSoundMemory()
    {
        string uncommon_sfx_memory_str = string.Empty;
        int counter = 0;
        // Dictionary enumeration order is unspecified, so the numbering reflects that order, not
        // the order in which clips were loaded.
        foreach( string sfx_name in _uncommon_sfx_audioclip_map.Keys )
        {
            counter++;
            uncommon_sfx_memory_str = uncommon_sfx_memory_str + counter + ". " + sfx_name + "\n";
        }
        DebugTexter.Inform("<color=#f5989d><size=13>UNCOMMON SFX MEMORY:\n" + uncommon_sfx_memory_str + "</size></color>", "ffffff");
    }


    private static Dictionary<string, int> sound_name_index;
}
