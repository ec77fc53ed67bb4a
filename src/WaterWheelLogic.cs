/*
 * Turns a wheel while it has water and broadcasts ACTIVATE messages for its puzzle id through
 * LevelBuildLogic.BroadcastPuzzleMsg. FixedUpdate runs the chosen behavior only every fifth call,
 * and each such tick spends 5 units while at least 5 remain. The linear behavior sends one message
 * after water has kept flowing for a while and another after it has stopped for a while. The loop
 * behavior sends one every activation interval while water flows.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class WaterWheelLogic : MonoBehaviour
{
    private System.Action StateFn;

    private bool _spin_chrono;
    private int _water_amt;
    private int _wait_frames;
    private int _puzzle_id;
    /// <summary>
    /// Ticks counted toward the next broadcast; what they count depends on the behavior.
    /// </summary>
    private int _activation_count;
    /// <summary>
    /// act_interval_secs times 10. The default of 4 gives 40 ticks, or 200 FixedUpdate calls.
    /// </summary>
    private int _activation_interval;
    private int _anim_off_number;
    private int _anim_on_number;
    private bool _opened;
    /// <summary>
    /// Consecutive dry ticks in the loop behavior.
    /// </summary>
    private int _off_cycles;

    public void Initialize(int behavior, bool spin_chrono, int puzzle_id, int anim_off_number,
        int anim_on_number, float act_interval_secs = 4f)
    {
        _spin_chrono = spin_chrono;
        _anim_off_number = anim_off_number;
        _anim_on_number = anim_on_number;
        _water_amt = 0;
        _wait_frames = GL.C_GetWaitFrame();

        _puzzle_id = puzzle_id;
        // The cast truncates, so 0.25 seconds gives 2 ticks.
        _activation_interval = (int)(act_interval_secs * 10f);
        _activation_count = 0;
        _opened = false;

        switch (behavior)
        {
            case 0: // loop behavior.
                StateFn = this._LoopBehavior;
                break;
            case 1: // linear behavior.
                StateFn = this._LinearBehavior;
                break;
        }
    }

    private void FixedUpdate()
    {
        _wait_frames++;
        // Behaviors run once per five FixedUpdate calls.
        if (_wait_frames < 5) return;
        _wait_frames = 0;

        StateFn();
    }

    private void _LinearBehavior()
    {
        // Below 5 units the wheel counts as dry.
        if (_water_amt < 5)
        {
            if (!_opened)
            {
                _activation_count = 0;
                return;
            }
            else
            {
                // While dry after opening, the twelfth dry tick sends ACTIVATE and marks the wheel
                // closed.
                if (_activation_count > 10)
                {
                    LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.ACTIVATE);
                    _opened = false;
                }
                else _activation_count++;
            }
            return;
        }
        else
        {
            _UseWaterAndSpin();

            if (_opened)
            {
                _activation_count = 0;
                return;
            }
            else
            {
                // Likewise, the twelfth watered tick from a zero count sends ACTIVATE and marks
                // the wheel open.
                if (_activation_count > 10)
                {
                    LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.ACTIVATE);
                    _activation_count = 0;
                    _opened = true;
                }
                else _activation_count++;
            }
            return;
        }
    }

    private void _LoopBehavior()
    {
        if (_water_amt < 5)
        {
            _off_cycles++;

            // Close the wheel.
            if (_off_cycles > 15 && _opened)
            {
                _opened = false;
            }
            return;
        }

        _off_cycles = 0;

        // Open wheel.
        if (!_opened)
        {
            _opened = true;
        }

        _UseWaterAndSpin();

        _activation_count++;
        // Dry ticks do not clear this count, so progress toward the next broadcast carries over a
        // short stop.
        if (_activation_count >= _activation_interval)
        {
            _activation_count = 0;
            LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.ACTIVATE);
            return;
        }
    }

    private void _UseWaterAndSpin()
    {
        _water_amt -= 5;

        // Negative torque spins clockwise in Unity 2D, so spin_chrono turns the wheel clockwise.
        this.GetComponent<Rigidbody2D>().AddTorque(_spin_chrono == true ? -5f : 5f);
        // Angular velocity is held within ±25 degrees per second.
        this.GetComponent<Rigidbody2D>().angularVelocity = Mathf.Clamp(this.GetComponent<Rigidbody2D>().angularVelocity, -25f, 25f);
    }

    public void AddWaterToWheel(int water_amt)
    {
        _water_amt += water_amt;
        // Capped at 20, which is four ticks of use. A leaf or bamboo pouring 10 every ten
        // FixedUpdate calls matches the wheel using 5 every five.
        if (_water_amt > 20) _water_amt = 20;
    }
}
