/*
 * Drives the booted game with console commands and simulated frames, then checks the results by
 * reading engine state directly: music, sound effects, lights, particles, the camera and the debug
 * text. SoundField uses reflection to reach private instance fields of the shared generator
 * PT2.sound_g, so the music and sfx checks look straight at its pools. Each test calls Play.Boot
 * first. Later steps in a test depend on the room and state that the earlier steps left behind.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EffectsTests
{
    /// <summary>
    /// Reads a non-public instance field of PT2.sound_g by name and casts it to T. A misspelt name
    /// makes GetField return null, so GetValue throws. A wrong T fails the cast.
    /// </summary>
    static T SoundField<T>(string name)
    {
        return (T)typeof(SoundGenerator).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PT2.sound_g);
    }

    [Fact]
    public void RoomMusicPlaysSfxSoundAndMusicAdjustFadesTheSong()
    {
        Play.Boot();
        // Single requires exactly one non-null slot in the active player array, so only one song
        // may be playing at boot.
        MusicPlayerLogic song = SoundField<MusicPlayerLogic[]>("ACTIVE_MUSIC_PLAYERS").Single(m => m != null);
        Assert.Equal("tutorial", song.music_name);
        Assert.True(song.audio_src.isPlaying && song.audio_src.loop);
        Assert.Equal(1f, song.audio_src.volume);

        AudioSource[] sfx = SoundField<AudioSource[]>("_audio_sources");
        // The count is taken before the command, so the check after it adds exactly one and does
        // not depend on how many sources the room already uses.
        int playing = sfx.Count(s => s.isPlaying);
        Play.Run("console gis common_sfx,3");
        Assert.Equal(playing + 1, sfx.Count(s => s.isPlaying));

        // The volume fades rather than jumping. After 20 frames it lies between the old 1 and the
        // target 0.3, and after 40 more frames it equals 0.3 exactly.
        Play.Run("console gis music_adjust,tutorial,vol$0.3,rate$1", "frames 20");
        Assert.InRange(song.audio_src.volume, 0.5f, 0.9f);
        Play.Run("frames 40");
        Assert.Equal(0.3f, song.audio_src.volume);
        Assert.True(song.audio_src.isPlaying);

        // the lab's song takes over, and the fly sentry's buzz loops where the sentry flies
        Play.Run("console load p2_lab", "frames 150");
        // The lab's player is read again from the array because it is a different object, and the
        // tutorial song held in song must have stopped.
        MusicPlayerLogic lab = SoundField<MusicPlayerLogic[]>("ACTIVE_MUSIC_PLAYERS").Single(m => m != null);
        Assert.Equal("p2_lab", lab.music_name);
        Assert.True(lab.audio_src.isPlaying);
        Assert.False(song.audio_src.isPlaying);
        // Single demands exactly one occupied looping source whose clip is the buzz. Its position
        // is then compared with the sentry's to within 0.5.
        LoopingAudioLogic buzz = PT2.sound_g._looping_audio_sources.Single(l => l.occupied && l._audio_src.clip.name == "flysentry_fly");
        Assert.True(buzz.gameObject.activeSelf && buzz._audio_src.isPlaying && buzz._audio_src.loop);
        Assert.True(Vector3.Distance(Play.Find("fly_sentry").transform.position, buzz.transform.position) < 0.5f);
    }

    [Fact]
    public void SetlightAndLightChangeRelightTheRoom()
    {
        Play.Boot();
        Light sun = Play.Find("Sun").GetComponent<Light>();
        Assert.Equal(Color.white, RenderSettings.ambientLight);
        Assert.Equal("done", Play.Run("console setlight black"));
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        Assert.False(sun.enabled);

        Light lamp = Play.Find("light1").GetComponentInChildren<Light>();
        Assert.Equal(1f, lamp.intensity);
        // intensity$3 with t$0.5 brings the lamp from 1 to exactly 3 within 40 frames.
        Play.Run("console gis light_change,light1,intensity$3,t$0.5", "frames 40");
        Assert.Equal(3f, lamp.intensity);

        // reopened, the room's pooled lights stand at their places again: light1 doesn't follow Gale as gale_glow does
        Play.Run("console load tutorial", "frames 120");
        Assert.Equal(new Vector3(30f, 15f, 0f), Play.Find("light1").transform.position);

        Play.Run("console load p2_lab", "frames 90");
        Assert.True(sun.enabled);
        // The third argument compares to 3 decimal places.
        Assert.Equal(0.4f, sun.intensity, 3);
    }

    [Fact]
    public void CpartSpawnsParticlesThatGoBackToThePool()
    {
        Play.Boot();
        CustomParticleLogic prefab = PT2.p_g.custom_particle_prefab;
        // The spawned count is read before the command, so only the six particles asked for by
        // intensity$6 are counted. They are still alive 5 frames later, and after 300 more frames
        // every one has returned.
        int before = prefab.CountSpawned();
        Play.Run("console gis cpart,LIQUID_SMALL,pos$tmx(20/115),intensity$6");
        Assert.Equal(before + 6, prefab.CountSpawned());
        Play.Run("frames 5");
        Assert.Equal(before + 6, prefab.CountSpawned());
        Play.Run("frames 300");
        Assert.Equal(before, prefab.CountSpawned());
    }

    [Fact]
    public void CameraFollowsGaleShakesZoomsAndFocusesInACutscene()
    {
        GameObject hero = Play.Boot();
        Transform cam = Play.Find("MainCam").transform;
        Camera lens = cam.GetComponent<Camera>();
        float size = lens.orthographicSize;
        Play.Run("console gis zoom_camera,lvl$1,t$0.5", "frames 40");
        // lvl$1 halves the orthographic size; a size of 10, for example, becomes 5 after 40
        // frames.
        Assert.Equal(size / 2f, lens.orthographicSize, 3);

        // Walking right for 60 frames and then idling for 30 lets the camera settle. rest is
        // therefore the follow position, with its x equal to Gale's to 2 places.
        Play.Run("hold RightArrow", "frames 60", "hold", "frames 30");
        Vector3 rest = cam.position;
        Assert.True(hero.transform.position.x > 8f);
        Assert.Equal(hero.transform.position.x, rest.x, 2);

        Play.Run("console gis action_shake,duration$0.5,intensity$0.5");
        bool moved = false;
        // The shake is sampled every frame, since any single frame may land back on rest. One
        // differing frame out of ten is enough.
        for (int i = 0; i < 10; i++) { Play.Run("frames 1"); moved |= cam.position != rest; }
        Assert.True(moved);
        Play.Run("frames 40");
        Assert.Equal(rest, cam.position);

        // MOVE_CAMERA in a cutscene line takes the camera away; closing the line gives it back to Gale
        Play.Run("console gis cutscene,line$CAMERA_TEST", "frames 60");
        Assert.Contains("[text] DialogueText: Look over there!", Play.Printed());
        // The camera keeps its own z while the line moves it to (30, 15).
        Assert.Equal(new Vector3(30f, 15f, rest.z), cam.position);
        Play.Run("hold D", "frames 1", "hold", "frames 60");
        Assert.False(PT2.director.is_directing);
        Assert.Equal(rest, cam.position);
    }

    [Fact]
    public void DebugTextShowsAnInformAndLetsItGo()
    {
        Play.Boot();
        TMPro.TextMeshProUGUI text = Play.Find("DebugText").GetComponent<TMPro.TextMeshProUGUI>();
        // The expected text is the uncommon-sfx miss, wrapped in GL.red_color and bold tags.
        string msg = "<color=" + GL.red_color + "><b>Uncommon Sfx 'security_cam_alert' not found in memory!</b></color>";
        Play.Run("console gis uncommon_sfx,security_cam_alert", "frames 1");
        // EndsWith allows earlier lines above this message in the debug text.
        Assert.EndsWith(msg + "\n", text.text);
        Play.Run("frames 400");
        // The message is still shown after 401 frames and gone after 441, which bounds its
        // lifetime between the two.
        Assert.Equal(msg + "\n", text.text);
        Play.Run("frames 40");
        Assert.Equal("", text.text);
    }
}
