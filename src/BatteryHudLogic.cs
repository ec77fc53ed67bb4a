/*
 * Draws a HUD row of battery icons with a numeric readout, where every 100 units of supply fill
 * one icon. Awake scans the direct children once, clones the child named BatteryGraphic into a
 * fixed pool of twelve sprites spaced along x, and caches the counter text and the background
 * transform. J_InitializeBatteryHud must run after Awake; it chooses how many slots show and which
 * start full, without tweening. J_SetCurrentBatterySupply then prints the leftover fraction and
 * fades only the slots whose fill changed. J_ApplyBatteryUpgradeToHud reveals the next hidden slot
 * and widens the background when needed.
 */
using UnityEngine;
using TMPro;

public class BatteryHudLogic : MonoBehaviour
{
    /// <summary>
    /// Size of the sprite pool built in Awake; upgrades stop once the shown count reaches it.
    /// </summary>
    const int MAX_BATTERY_POSSIBLE = 12;
    /// <summary>
    /// Horizontal world-space gap between neighbouring clones: clone i sits i * 0.5 right of the
    /// template, so slot 3 is 1.5 units over.
    /// </summary>
    const float BATTERY_OFFSET = 0.5f;

    private Transform _transform;
    private TextMeshPro _battery_counter_text;
    private Transform _battery_bg_transform;
    /// <summary>
    /// Indexed by slot, with slot 0 being the template itself; entries stay null if no child is
    /// named BatteryGraphic.
    /// </summary>
    private SpriteRenderer[] _battery_sprites;

    /// <summary>
    /// Number of slots currently shown, which is also the index of the slot the next upgrade
    /// reveals.
    /// </summary>
    private int _max_battery_count;
    /// <summary>
    /// Count of slots last drawn as full; supply updates diff against it so only changed slots are
    /// tweened.
    /// </summary>
    private int _last_view_batteries_active;

    private Color color_empty, color_full;

    void Awake()
    {
        //=== Initialize ===
        _transform = transform;

        //Create all the batteries!
        _battery_sprites = new SpriteRenderer[MAX_BATTERY_POSSIBLE];

        foreach (Transform child in _transform)
        {
            //Found a battery prefab - instantiate our MAX batery count
            if (child.name == "BatteryGraphic")
            {
                // Template parent, position and scale are captured once so every clone copies the
                // same base.
                Transform first_parent = child.parent;
                Vector3 first_pos = child.position, first_scale = child.localScale;

                _battery_sprites[0] = child.GetComponent<SpriteRenderer>();
                for (int i = 1; i < MAX_BATTERY_POSSIBLE; i++)
                {
                    Transform new_battery_graphic = Instantiate(child.gameObject).transform;
                    new_battery_graphic.parent = first_parent;
                    // Clones are placed in world space along x only; for example, i = 2 gives
                    // first_pos.x + 1.0 at the template's y and z.
                    new_battery_graphic.position = new Vector3(first_pos.x + i * BATTERY_OFFSET, first_pos.y, first_pos.z);
                    new_battery_graphic.localScale = first_scale;

                    _battery_sprites[i] = new_battery_graphic.GetComponent<SpriteRenderer>();
                }
            }
            else if (child.name == "BatteryCounter")
            {
                _battery_counter_text = child.GetComponent<TextMeshPro>();
            }
            else if (child.name == "BatteryBG")
            {
                _battery_bg_transform = child;
            }
        }

        // Both colours are built once here and reused by every tween and by the initial layout.
        color_empty = GL.C_HexToColor("242242", 155);
        color_full = GL.C_HexToColor("6cfafc", 255);
    }

    public void J_SetCurrentBatterySupply(float amount)
    {
        // Negative supply clamps to zero, so the floor below never yields a negative battery
        // count.
        if (amount < 0f)
            amount = 0f;

        //Find the number of full batteries
        int num_batteries = Mathf.FloorToInt(amount / 100);
        // Example: amount 250 gives 2 full batteries and a remainder of 50, shown as "50.0";
        // amount 99.5 gives 0 full and "99.5".
        float rem_battery_fragment = GL.M_PositiveFloatMod(amount, 100f);
        _battery_counter_text.text = rem_battery_fragment.ToString("00.0");

        //If there is no change, do nothing.
        if (_last_view_batteries_active == num_batteries)
            return;

        //If the amount is greater than the current view, turn the extra batteries on
        if (_last_view_batteries_active < num_batteries)
        {
            // Example: last drawn 1, now 3, so slots 1 and 2 fade from empty to full over 0.1.
            for (int i = _last_view_batteries_active; i < num_batteries; i++)
            {
                PT2.juicer.J_ColorLerp(_battery_sprites[i], false, color_empty, color_full, 0.1f, 0f, LeanTweenType.linear);
            }
        }
        //Otherwise the amount is less, so fade the emptied batteries out
        else
        {
            // Example: last drawn 3, now 1, so slots 1 and 2 fade from full back to empty.
            for (int i = num_batteries; i < _last_view_batteries_active; i++)
            {
                PT2.juicer.J_ColorLerp(_battery_sprites[i], false, color_full, color_empty, 0.1f, 0f, LeanTweenType.linear);
            }
        }

        _last_view_batteries_active = num_batteries;
    }

    public void J_ApplyBatteryUpgradeToHud()
    {
        // Once all twelve slots are shown, further upgrades change nothing.
        if (_max_battery_count == MAX_BATTERY_POSSIBLE)
            return;

        //Add a new battery to the hud
        _battery_sprites[_max_battery_count].color = new Color(0, 0, 0, 0);
        _battery_sprites[_max_battery_count].enabled = true; //It could have been off
        // The new slot starts fully transparent and fades into the empty colour over 0.5, whatever
        // the current supply.
        PT2.juicer.J_ColorLerp(_battery_sprites[_max_battery_count], false, new Color(0, 0, 0, 0), color_empty, 0.5f, 0f, LeanTweenType.linear);
        _max_battery_count++;

        // The background width follows the newest slot's local x plus a 0.75 margin; for example,
        // local x 1.5 needs width 2.25. The width only ever grows, never shrinks.
        float new_bg_size_x = _battery_sprites[_max_battery_count - 1].transform.localPosition.x + 0.75f;
        if (new_bg_size_x > _battery_bg_transform.localScale.x)
        {
            PT2.juicer.J_ScaleShift(_battery_bg_transform, new Vector3(new_bg_size_x, 1f, 1f), 0.25f, 0f, LeanTweenType.linear);
            PT2.juicer.J_BCFlashAdvanced(_battery_bg_transform.GetComponent<SpriteRenderer>(), false, GL.C_HexToColor("00ff00", 255), Color.black, 0.5f, 4, LeanTweenType.linear);
        }
    }

    /// <summary>
    /// Example: capacity 3 with supply 150 makes slot 0 full, slots 1 and 2 empty, and slots 3 to
    /// 11 disabled; it also seeds _last_view_batteries_active so later updates diff correctly.
    /// </summary>
    public void J_InitializeBatteryHud(int max_battery_capacity = 2, float current_battery_supply = 0f)
    {
        _max_battery_count = max_battery_capacity;
        _last_view_batteries_active = Mathf.FloorToInt(current_battery_supply / 100f);
        for (int i = 0; i < MAX_BATTERY_POSSIBLE; i++)
        {
            if (i < max_battery_capacity)
            {
                _battery_sprites[i].enabled = true;

                if (i < _last_view_batteries_active)
                    _battery_sprites[i].color = color_full;
                else
                    _battery_sprites[i].color = color_empty;
            }
            else
                _battery_sprites[i].enabled = false;
        }
    }
}
