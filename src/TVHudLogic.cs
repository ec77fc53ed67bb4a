/*
 * Drives a full-screen HUD overlay. Awake finds the PauseScreen and ScreenFader children by name,
 * sizes both to the screen in pixels, and starts with the pause screen hidden and the fader
 * transparent. Screen fades tween the fader image's alpha through __ScreenFadeTween, while the
 * master fade methods tween the whole canvas group's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class TVHudLogic : MonoBehaviour {

    CanvasGroup _master_canvas_group;

	GameObject _pause_screen;

    GameObject _screen_fader;
    Image _screen_fader_img;

    //////////////////////////////////////////////////////////////
    ////// SECTION 1.5 - MONOBEHAVIOUR VIRTUAL METHODS ///////////
    //////////////////////////////////////////////////////////////

    private void Awake() {

        // I. Cache object children references
        foreach (Transform child in transform) {
            if (child.name == "PauseScreen") {
                child.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
                _pause_screen = child.gameObject;
            } else if (child.name == "ScreenFader") {
                child.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
                _screen_fader_img = child.GetComponent<Image>();
                _screen_fader = child.gameObject;
            }
        }

        _master_canvas_group = GetComponent<CanvasGroup>();

        // II. Set default parameters
        _pause_screen.SetActive(false);
        _screen_fader_img.canvasRenderer.SetAlpha(0f);
    }

    //////////////////////////////////////////////////////////////
    ////// SECTION 2 - PUBLIC METHODS ////////////////////////////
    //////////////////////////////////////////////////////////////

    public void AppearPauseScreen(bool make_visible) {
        _pause_screen.SetActive(make_visible);
    }

    public void FadeToBlack(System.Action complete_callback, float transition_time, bool zoom_in = false)  {

        // Always starts from alpha 0, whatever the fader shows now, and calls complete_callback
        // once it is fully black.
        LeanTween.value(this.gameObject, __ScreenFadeTween, 0f, 1f, transition_time).setOnComplete(complete_callback);

        if (zoom_in) {
            // The camera zoom runs for the same duration as the fade.
            PT2.camera_control.MapZoom(transition_time);
        }
    }

    public void FadeToClear(float transition_time) {
        Debug.Log("Fade to clear called!??");
        // Starts from the fader's current alpha after a 0.1 second delay; the check below is timed
        // for halfway through this fade.
        LeanTween.value(this.gameObject, __ScreenFadeTween, _screen_fader_img.canvasRenderer.GetAlpha(), 0f, transition_time).setDelay(0.1f);

        LeanTween.delayedCall(0.1f + transition_time / 2f, EnsureScreenFadesIn);
    }

    // Only call this once per transition (and like 1/4s after the official fade-in...)
    private void EnsureScreenFadesIn() {
        
        // isTweening counts every tween on this object, not only the fade. When none is running,
        // the fader is forced clear over 0.5 seconds and checked again 0.25 seconds later. The
        // chain ends at the first check that finds a tween running.
        if (!LeanTween.isTweening(this.gameObject)) {
            float mandatory_time = 0.5f;
            LeanTween.value(this.gameObject, __ScreenFadeTween, _screen_fader_img.canvasRenderer.GetAlpha(), 0f, mandatory_time);

            // There's a potential for an infinite loop here, as this keeps firing independent of time
            LeanTween.delayedCall(mandatory_time / 2f, EnsureScreenFadesIn);
            Debug.Log("<color=red>Needed safety!!</color>");
        } else {
            Debug.Log("<color=red>Did not need safety!!</color>");
        }
    }

    private void __ScreenFadeTween(float val_in_tween) {
        _screen_fader_img.canvasRenderer.SetAlpha(val_in_tween);
    }

    public void TvHudMaster_FadeOut(float duration = 0.125f) {
        // Master fades start from the group's current alpha and run on estimated real time, unlike
        // the screen fades above.
        LeanTween.value(this.gameObject, _TvHudMaster_Tween, _master_canvas_group.alpha, 0f, duration).setUseEstimatedTime(true);
    }

    public void TvHudMaster_FadeIn(float duration = 0.125f) {
        LeanTween.value(this.gameObject, _TvHudMaster_Tween, _master_canvas_group.alpha, 1f, duration).setUseEstimatedTime(true);
    }
    
    private void _TvHudMaster_Tween(float time_in_tween) {
        _master_canvas_group.alpha = time_in_tween;
    }
}
