/*
 * Provides one entry point for short visual effects: color and alpha tweens, scale and rotation
 * wobbles, shakes, flashes, lights, burn particles, and delayed or ordered tile-animation
 * instructions. Awake builds a pool from one JuiceSlaveLogic prefab and then disables this
 * component, so the class does no per-frame work of its own. Each public J_ method takes one
 * JuiceSlaveLogic via Spawn, fills in fixed defaults or derived values, and hands everything to
 * one of that instance's Set methods. The class keeps no state besides the prefab reference, so
 * separate calls share nothing here.
 */
using System;
using UnityEngine;

/// <summary>
/// Unity refuses a second JuiceEngine on the same GameObject, so each object has at most one
/// engine.
/// </summary>
[DisallowMultipleComponent]
public class JuiceEngine : MonoBehaviour
{

    /// <summary>
    /// Every J_ method spawns from this one prefab, and each call gets its own instance, so effects
    /// running at the same time do not share a worker object through this class.
    /// </summary>
    public JuiceSlaveLogic juice_slave_prefab;

    public JuiceEngine() { }

    private void Awake()
    {
        // The pool is created here so that it exists before any J_ method calls Spawn on the same
        // prefab.
        juice_slave_prefab.CreatePool();
        // Disabling the component stops Unity from sending it per-frame messages. The public J_
        // methods are ordinary calls and still work while it is disabled.
        enabled = false;
    }

    public void J_TimeFree_ColorLerp(SpriteRenderer sprite, bool using_palette_material, Color from_color, Color to_color,
        float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This is the same call J_ColorLerp makes, except that the final argument is false where
        // the non-TimeFree color methods pass true.
        juice_slave.SetColorAlphaLerpTween(sprite, using_palette_material,
            from_color, to_color,
            duration, initial_delay, tween_type, complete_callback, false);
    }


    public void J_AlphaFade(SpriteRenderer sprite, bool using_palette_material, float to_alpha_value, float from_alpha_value,
        float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // RGB is fixed to white in both colors, so the fade also sets the sprite's tint to white.
        // Note the parameter order: J_AlphaFade(s, false, 0f, 1f) fades from alpha 1 to alpha 0.
        Color from_color = new Color(Color.white.r, Color.white.g, Color.white.b, from_alpha_value);
        Color to_color = new Color(Color.white.r, Color.white.g, Color.white.b, to_alpha_value);

        juice_slave.SetColorAlphaLerpTween(sprite, using_palette_material,
            from_color, to_color,
            duration, initial_delay, tween_type, complete_callback, true);

    }


    public void J_ColorLerp(SpriteRenderer sprite, bool using_palette_material, Color from_color, Color to_color, 
        float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null,
        bool go_back_and_forth = false, float back_n_forth_iterations = 1)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // Only this method forwards go_back_and_forth and back_n_forth_iterations; the other color
        // methods leave those arguments out.
        juice_slave.SetColorAlphaLerpTween(sprite, using_palette_material,
            from_color, to_color,
            duration, initial_delay, tween_type, complete_callback, true, go_back_and_forth, back_n_forth_iterations);
    }


    public void J_ScaleShift(Transform target_transform, Vector3 new_scale_value, 
        float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This differs from J_TimeFree_ScaleShift only in passing true instead of false as the
        // last argument.
        juice_slave.SetScaleShiftTween(target_transform, new_scale_value, duration, initial_delay, tween_type, complete_callback, true);

    }

    public void J_TimeFree_ScaleShift(Transform target_transform, Vector3 new_scale_value,
        float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        juice_slave.SetScaleShiftTween(target_transform, new_scale_value, duration, initial_delay, tween_type, complete_callback, false);

    }


    public void J_ScaleSineWobble(Transform graphic_transform, float duration = 0.25f, float stretch_add = 0.15f,
        int num_iterations = 2, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null, float add_initial_delay = 0f)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();

        // The sine range runs from 0 to 2 * num_iterations, for example 0 to 4 for the default 2.
        // The axis selector is 0, convergence is on and the base scale is Vector3.one, so the
        // wobble is measured around unit scale.
        juice_slave.SetScaleSineTween(graphic_transform, duration, 0, 0, 2 * num_iterations, stretch_add, true, Vector3.one, tween_type, complete_callback, true, add_initial_delay);

    }

    public void J_TimeFree_ScaleSineWobble(Transform graphic_transform, Vector3 base_scale, float duration = 0.25f,
        float stretch_add = 0.15f, int num_iterations = 2, int xy_x_y = 0, bool converge_to_zero = true, LeanTweenType tween_type = LeanTweenType.linear,
        Action complete_callback = null, float tween_offset = 0f, float add_initial_delay = 0f)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();

        // tween_offset shifts both ends of the range without changing its span. With an offset of
        // 0.5 and 3 iterations the range is 0.5 to 6.5, a span of 6.
        juice_slave.SetScaleSineTween(graphic_transform, duration, xy_x_y, tween_offset, tween_offset + (2 * num_iterations), stretch_add, converge_to_zero, base_scale, tween_type, complete_callback,
            false, add_initial_delay);
    }

    public void J_ScaleSineWobbleAdvanced(Transform graphic_transform, Vector3 base_scale, float time = 0.25f,
        float amplitude = 0.15f, int num_iterations = 2, int xy_x_y = 0, bool and_reset = true, LeanTweenType tween_type = LeanTweenType.linear,
        Action complete_callback = null, float tween_offset = 0f, float add_initial_delay = 0f)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();

        // This uses the same argument layout as J_TimeFree_ScaleSineWobble and differs only in
        // passing true instead of false after the callback.
        juice_slave.SetScaleSineTween(graphic_transform, time, xy_x_y, tween_offset, tween_offset + (2 * num_iterations), amplitude, and_reset, base_scale, tween_type, complete_callback,
            true, add_initial_delay);

    }


    public void J_ShakeZero(Transform target_transform, float duration = 0.25f, float shake_intensity = 0.0625f, 
        LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();

        // All shake options are fixed here: axis 0, anchor Vector3.zero, slow shake off, linear
        // easing, no delay and the flag set to true. Only the duration, intensity and callback
        // come from the caller.
        juice_slave.SetShakeTween(target_transform, duration, shake_intensity, 0, Vector3.zero, false, LeanTweenType.linear, 0, true, complete_callback);

    }

    public void J_ShakeAdvanced(Transform target_transform, Vector3 anchor_point, 
        float time = 0.25f, float speed = 0.0625f, int xy_x_y = 0,
        bool slow_shake = false, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null,
        float add_initial_delay = 0f, bool time_dependent = true)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // speed fills the slot that J_ShakeZero fills with shake_intensity. time_dependent reaches
        // the flag that J_ShakeZero always sets to true.
        juice_slave.SetShakeTween(target_transform, time, speed, 
            xy_x_y, anchor_point, slow_shake, LeanTweenType.linear, add_initial_delay, time_dependent, complete_callback);

    }


    public void J_ColorFlash(SpriteRenderer sprite, bool using_palette_material, 
        float duration = 0.5f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This flashes red against white, with 4 in the slot that J_BCFlashAdvanced names
        // interval_frames.
        juice_slave.SetColorFlashTween(sprite, using_palette_material, 
            duration, Color.red, Color.white, 4, tween_type, complete_callback);

    }

    public void J_BlinkFlash(SpriteRenderer sprite, bool using_palette_material = false, 
        float duration = 0.8f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // The flash color is Color.clear, which is fully transparent, restored to white, with 6 in
        // the interval slot and a longer default duration than J_ColorFlash.
        juice_slave.SetColorFlashTween(sprite, using_palette_material, 
            duration, Color.clear, Color.white, 6, tween_type, complete_callback);
    }

    public void J_BCFlashAdvanced(SpriteRenderer sprite, bool using_palette_material, 
        Color flash_color, Color restore_color, float duration = 0.5f, int interval_frames = 4,
        LeanTweenType tween_type = LeanTweenType.linear,
        Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This is the general form of the two flash methods above: the caller chooses both colors
        // and the interval.
        juice_slave.SetColorFlashTween(sprite, using_palette_material,
            duration, flash_color, restore_color, interval_frames, tween_type, complete_callback);

    }


    public void J_BurstLight(Color32 light_color, Vector3 light_position,
        float intensity_shrink_per_sec = 16f, float initial_light_range = 5f,
        float initial_light_intensity = 4f, float z_val = -2f, float target_light_range = 35f, 
        LeanTweenType tween_type = LeanTweenType.easeOutQuad,
        Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // The argument order differs from the parameter list: position comes before color, and
        // range and intensity come before intensity_shrink_per_sec.
        juice_slave.SetBurstLightTween(light_position, light_color, initial_light_range, initial_light_intensity, intensity_shrink_per_sec, target_light_range, 
            z_val, tween_type, complete_callback);
    }

    public void J_SparkLight(Color32 light_color, Vector3 light_position,
        float duration = 0.4f, int num_iterations = 4,  float light_range = 5f,
        float light_intensity = 3.0f, float z_val = -2f,  
        LeanTweenType tween_type = LeanTweenType.linear,
        Action complete_callback = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // Color32 is converted to Color. The range starts at 1.5 and spans 2 * num_iterations, so
        // the default 4 gives 1.5 to 9.5.
        juice_slave.SetSparkLightTween(light_position, (Color)light_color, duration, 1.5f, 1.5f + 2 * num_iterations, 
            light_range, light_intensity, z_val, 
            tween_type, complete_callback);
    }



    public void J_RotateSineWobble(Transform target_transform, float duration = 1f, float rotate_amt = 20f,
        int num_iterations = 2, bool rotate_clockwise = false, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null,
        float add_initial_delay = 0f)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // The range is 0 to 2 * num_iterations. The anchor rotation is fixed at Vector3.zero and
        // convergence is always on, unlike the variants below that take both from the caller.
        juice_slave.SetRotateBackForthTween(target_transform, duration, 0, 2 * num_iterations, rotate_amt, rotate_clockwise, true, 
            Vector3.zero, tween_type, complete_callback, true, add_initial_delay);
    }

    public void J_TimeFree_RotateSineWobble(Transform target_transform, Vector3 anchor_rotation, float duration = 1f, float rotate_amt = 20f,
        int num_iterations = 2, bool rotate_clockwise = false, bool converge_to_zero = true, LeanTweenType tween_type = LeanTweenType.linear, 
        Action complete_callback = null, float add_initial_delay = 0f)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This passes false after the callback. J_RotateSineWobbleAdvanced makes the identical
        // call with true.
        juice_slave.SetRotateBackForthTween(target_transform, duration, 0, 2 * num_iterations, rotate_amt, rotate_clockwise, converge_to_zero,
            anchor_rotation, tween_type, complete_callback, false, add_initial_delay);
    }

    public void J_RotateSineWobbleAdvanced(Transform target_transform, Vector3 anchor_rotation, float duration = 1f, float rotate_amt = 20f,
        int num_iterations = 2, bool rotate_clockwise = false, bool converge_to_zero = true, LeanTweenType tween_type = LeanTweenType.linear, 
        Action complete_callback = null, float add_initial_delay = 0f)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This has the same arguments as J_TimeFree_RotateSineWobble except that true is passed
        // after the callback.
        juice_slave.SetRotateBackForthTween(target_transform, duration, 0, 2 * num_iterations, rotate_amt, rotate_clockwise, converge_to_zero, 
            anchor_rotation, tween_type, complete_callback, true, add_initial_delay);

    }


    public void J_RotateTween(Transform graphic_transform, float degrees_to_rotate, Vector3 anchor_rotation, float duration = 1f,
        LeanTweenType tween_type = LeanTweenType.easeOutCirc, Action complete_callback = null)
    {

        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // A fixed range of 0 to 1 is passed, so the rotation runs once over the duration.
        juice_slave.SetRotateTween(graphic_transform, degrees_to_rotate, anchor_rotation, 
            duration, 0, 1, tween_type, complete_callback);
    }


    public void J_BurnEffect(Transform burn_target, float burn_duration, Vector2 burn_area,
        float burn_particles_per_second = 20f, string color = null)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // Only null selects the built-in default string. Any other value, including an empty one,
        // is forwarded unchanged.
        if (color == null)
            color = "ed1c24";

        juice_slave.SetBurnEffect(burn_target, burn_duration, burn_area, burn_particles_per_second, color);
    }


    public void J_AnimatedTilePlayInOrder(string gis_int_list_string, int anim_id_to_play, float time_for_animation)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // The three tile methods make the same call and differ in the final mode argument: 0 here,
        // 1 for resume and 2 for stop.
        juice_slave.Set_GIS_AnimateTileInOrderOperation(gis_int_list_string, anim_id_to_play, time_for_animation, 0);

    }

    public void J_AnimatedTileResume(string gis_int_list_string, float time_for_animation)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // Resume and stop have no animation id to pass, so they send 0 in that slot.
        juice_slave.Set_GIS_AnimateTileInOrderOperation(gis_int_list_string, 0, time_for_animation, 1);
    }

    public void J_AnimatedTileStop(string gis_int_list_string, float time_for_animation)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // This is mode 2 of the same operation, with 0 passed as the animation id.
        juice_slave.Set_GIS_AnimateTileInOrderOperation(gis_int_list_string, 0, time_for_animation, 2);
    }



    public void J_QueueUp_GIS_Commands(float time_until_execute, string GIS_instruction)
    {
        JuiceSlaveLogic juice_slave = juice_slave_prefab.Spawn();
        // The instruction string is forwarded without being checked here, and a pooled instance is
        // still spawned for each queued command.
        juice_slave.SetDelayed_GIS_Instruction(time_until_execute, GIS_instruction);
    }



}
