// The game camera on "MainCam" (PT2.camera_control): follows Gale, shakes, kicks, rotates, pans and zooms.
using System;
using UnityEngine;

public class CameraLogic : MonoBehaviour
{
    public enum CAMERA_BEHAVIOR { FOLLOW_GALE, FOCUS_POINT, FOLLOW_NPC }

    public Transform _transform;
    public int _curr_camera_config;

    public void ActionShake(float duration, float intensity, int shake_interval = 2, int xy_x_y = 0) { throw new NotImplementedException("step 7"); }

    public void ActionKick(Vector2 kick, float duration) { throw new NotImplementedException("step 7"); }

    public void ActionRotate(float angle, float duration, float oscillations = 1f, bool rotate_clockwise = false) { throw new NotImplementedException("step 7"); }

    public void ActionStealFocus(Transform target, float duration) { throw new NotImplementedException("step 7"); }

    public void ActionPanCameraAway(Vector3 pan_amount, float duration, LeanTweenType ease) { throw new NotImplementedException("step 7"); }

    public void ActionPanCameraToGale(Vector3 start_position, float duration, LeanTweenType ease) { throw new NotImplementedException("step 7"); }

    public void ChangeCameraBehavior(CAMERA_BEHAVIOR new_behavior, Transform target) { throw new NotImplementedException("step 7"); }

    public void SwitchCameraConfig(int uid, int transition_type, bool force = false, int extra = -1) { throw new NotImplementedException("step 7"); }

    public void ForceZoom(int level, float time_to_zoom, float custom) { throw new NotImplementedException("step 7"); }

    public void ZoomSimple() { throw new NotImplementedException("step 7"); }

    public void MapZoom(float duration) { throw new NotImplementedException("step 7"); }

    public void RefindGale() { throw new NotImplementedException("step 7"); }
}
