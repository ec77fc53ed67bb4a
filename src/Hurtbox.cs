/*
 * Damageable region that turns an incoming AttackStat into two AttackResults: one delivered to the
 * IOwnHurtbox on logic_holder and one returned to the hitbox. Whether it can be hit depends on its
 * layer, which Activate switches between the hurtbox and ignore layers, optionally on LeanTween
 * timers. DoDamageToHurtbox filters repeat contacts by activation id and time, applies defense and
 * a minimum damage, picks an impact point and scales knockback by poise before playing effects.
 * Effects come from a static table that Load_IPEAS_RxnsFromCSV must fill before IPEAS runs,
 * because IPEAS indexes it directly and a missing key throws.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

// Hurtbox holds anything that can be damaged by a hit! (B/C its...a HURT BOX!)

public class Hurtbox : MonoBehaviour
{
    private Transform _transform;
    /// <summary>
    /// Looked up in Awake, so logic_holder must already be assigned when the object wakes.
    /// </summary>
    private IOwnHurtbox _hurtable;
    public enum HURTBOX_MATERIAL
    {
        NONE,
        HIDE,
        TOUGH_HIDE,
        WEAK_HIDE,
        ROCK,
        WEAK_ROCK, 
        DIRT,
        METALLIC,
        CLOUD,
        CRYSTAL,
        GLASS,
        BONE,
        LIFT_WOOD_S, LIFT_WOOD_L,
        LIFT_METAL_S, LIFT_METAL_L, LIFT_METAL_H,
        LIFT_CERAMIC_S, LIFT_CERAMIC_L,
    }

    public Hitbox.TEAM_ORIENTATION team_orientation;
    public HURTBOX_MATERIAL hurtbox_material;
    public int limb_number;

    public int defense;
    public float poise; // directly downgrade kb
    public float allowance_time_between_atks = 0.1f;
    /// <summary>
    /// Cleared by SetColliderSize and Activate; while it is set, Hitbox stops after damage is
    /// applied and skips its budget update and owner report.
    /// </summary>
    public bool ipeas_only;

    private BoxCollider2D _bc;
    private CircleCollider2D _cc;


    public Transform logic_holder;
    /// <summary>
    /// Starts at int.MinValue so the first hit is never treated as a repeat.
    /// </summary>
    private int _last_attack_act_id = int.MinValue;
    private float _last_attack_time;

    public string immune_tag;
    /// <summary>
    /// Null until IMMUNE_TAG_add; once created, immune_tag is no longer consulted, even if the set
    /// is cleared.
    /// </summary>
    private HashSet<string> immune_tags_set; // this uses more memory, but concat strings would be slow :/ 

    private void Awake()
    {
        _hurtable = logic_holder.GetComponent(typeof(IOwnHurtbox)) as IOwnHurtbox;

        _transform = transform;

        _bc = GetComponent<BoxCollider2D>();
        // A circle is looked up only when there is no box; SetColliderSize assumes one of the two
        // exists.
        if (_bc == null) { _cc = GetComponent<CircleCollider2D>(); }
    }

    // We basically only use layer management to check for hurtbox actv
    public void SetColliderSize(Vector2 size, Vector2 offset)
    {
        ipeas_only = false;

        if (_bc != null)
        {
            _bc.size = size; _bc.offset = offset;
        }
        else
        {
            _cc.radius = size.x; _cc.offset = offset;
        }
    }

    /// <summary>
    /// The layer is set at once; the timers then force the hurtbox layer and the ignore layer
    /// whatever allow_hurting was. Activate(false, 0.2f, 1f) is unhittable for 0.2 s, hittable
    /// until 1 s, and then ignored.
    /// </summary>
    public void Activate(bool allow_hurting = true, float activate_in_N_secs = 0, float deactivate_in_N_secs = 0)
    {
        ipeas_only = false;

        if (allow_hurting)
        {
            gameObject.layer = GL.num_layer_HURTBOX;
        }
        else
        {
            gameObject.layer = GL.num_layer_IGNORE;
        }

        if (activate_in_N_secs != 0)
        {
            LeanTween.delayedCall(activate_in_N_secs, _ActivateHurtbox);
        }

        if (deactivate_in_N_secs != 0)
        {
            LeanTween.delayedCall(deactivate_in_N_secs, _DeActivateHurtbox);
        }
    }

    private void _ActivateHurtbox()
    {
        gameObject.layer = GL.num_layer_HURTBOX;
    }

    private void _DeActivateHurtbox()
    {
        gameObject.layer = GL.num_layer_IGNORE;
    }

    /*! \brief Reacts to a hitbox hitting the HURTBOX ! 
    */
    public AttackResult DoDamageToHurtbox(Hitbox.AttackStat attack_stats, Vector3 hitbox_position)
    {
        // The same activation within allowance_time_between_atks returns NONE and updates nothing.
        // With the default 0.1 s, a repeat 0.05 s later is ignored and one 0.15 s later applies.
        if (attack_stats.activation_ID == _last_attack_act_id && Time.time - _last_attack_time < allowance_time_between_atks)
        {
            var r = new AttackResult(); r.atk_status = Hitbox.ATK_STATUS.NONE;
            return r;
        }

        _last_attack_time = Time.time;
        _last_attack_act_id = attack_stats.activation_ID;

        int final_dmg;

        // apply attack defs first
        if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.IGNORE_DEF))
        {
            final_dmg = attack_stats.damage_amount;
        }
        else
        {
            final_dmg = attack_stats.damage_amount - defense;
        }

        // Damage never drops below 1, so 3 against defense 5 gives 1, unless both effect slots are
        // WIND_PUSH, which gives 0.
        if (final_dmg < 1)
        {
            if (attack_stats.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH))
            {
                final_dmg = 0;
            }
            else
            {
                final_dmg = 1;
            }
        }

        Vector3 impact_pos;

        // DEFAULT uses the point where the line from the hitbox to this hurtbox's centre meets
        // this hurtbox's own collider, falling back to the centre if the cast misses it.
        if (attack_stats.collide_calc_mode == Hitbox.COLLIDE_PT_CALC_MODE.DEFAULT)
        {
            impact_pos = _transform.position;
            var hits = Physics2D.LinecastAll(hitbox_position, _transform.position, GL.mask_HURTBOX);
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.GetComponent<Hurtbox>() == this)
                {
                    impact_pos = hits[i].point;
                    break;
                }
            }
        }
        // basically 'broadcast' the hitbox pos
        else if (attack_stats.collide_calc_mode == Hitbox.COLLIDE_PT_CALC_MODE.HITBOX || attack_stats.collide_calc_mode == Hitbox.COLLIDE_PT_CALC_MODE.HITBOX_OFFSET_B)
        {
            impact_pos = hitbox_position;
        }
        else
        {
            impact_pos = _transform.position;
        }

        float kb_calc = attack_stats.knock_back_force / poise;
        if (kb_calc <= 0) { kb_calc = 0; }

        var dmg_to_hurtbox = new AttackResult();

        dmg_to_hurtbox.final_damage_transferred = final_dmg;
        dmg_to_hurtbox.atk_status = Hitbox.ATK_STATUS.HURT_RECEIVED;
        dmg_to_hurtbox.atk_effect1 = attack_stats.atk_effect1;
        dmg_to_hurtbox.atk_effect2 = attack_stats.atk_effect2;
        // Knockback direction is measured to logic_holder rather than to this hurtbox; poise 2
        // halves it.
        dmg_to_hurtbox.knock_back = attack_stats.GetKnockback(hitbox_position, logic_holder.position) / poise;
        dmg_to_hurtbox.dmg_to_limb = limb_number;
        dmg_to_hurtbox.collided_layer_mask = GL.mask_HITBOX;
        dmg_to_hurtbox.atk_class = attack_stats.atk_class;
        dmg_to_hurtbox.damaged_party = this;
        dmg_to_hurtbox.atk_immune_tag = attack_stats.atk_immune_tag;

        // The owner's return value decides whether the effects play as a defeat.
        bool target_defeated = _hurtable.ReceiveAttackResult(dmg_to_hurtbox); 

        var dmg_to_receiver = new AttackResult();

        // This is the result returned to the hitbox: projectiles continue, while other attacks
        // report a landed hit.
        if (attack_stats.atk_class == Hitbox.ATK_CLASS.PROJECTILE) 
        { 
            dmg_to_receiver.atk_status = Hitbox.ATK_STATUS.PROJ_CONTINUE; 
        }
        else 
        { 
            dmg_to_receiver.atk_status = Hitbox.ATK_STATUS.ATK_SUCCESS; 
        }

        dmg_to_receiver.damaged_party = this;
        dmg_to_receiver.collided_layer_mask = GL.mask_HURTBOX;
        // The hitbox subtracts this from its damage budget.
        dmg_to_receiver.final_damage_transferred = final_dmg;

        IPEAS(impact_pos, target_defeated, hurtbox_material, attack_stats.hitbox_material, attack_stats.color);

        return dmg_to_receiver;
    }

    public void IMMUNE_TAG_add(string immune_tag_to_add)
    {
        if (immune_tags_set == null) { immune_tags_set = new HashSet<string>(); }
        immune_tags_set.Add(immune_tag_to_add);
    }

    public void IMMUNE_TAG_remove(string immune_tag_to_remove)
    {
        if (immune_tags_set == null) { return; }
        immune_tags_set.Remove(immune_tag_to_remove);
    }

    public void IMMUNE_TAG_clear()
    {
        if (immune_tags_set == null) { return; }
        immune_tags_set.Clear();
    }

    public bool IMMUNE_TAG_contains(string immune_tag_to_check)
    {
        if (immune_tags_set != null)
        {
            return immune_tags_set.Contains(immune_tag_to_check);
        }
        else
        {
            // Without a tag set, only the single immune_tag field is compared.
            return (immune_tag_to_check == immune_tag);
        }

    }

    /// <summary>
    /// Fields that a code path leaves unset keep their defaults: atk_status NONE, zero damage and a
    /// null damaged_party.
    /// </summary>
    public struct AttackResult
    {
        public Hitbox.ATK_STATUS atk_status;

        // used to determine SFX from CSV
        public Hitbox.ATK_CLASS atk_class;
        public Hitbox.ATK_EFFECT atk_effect1;
        public Hitbox.ATK_EFFECT atk_effect2;

        // used to ID who got hit!
        public int collided_layer_mask;

        // used to calc damage exchanged, show damage!
        public int final_damage_transferred;
        public int dmg_to_limb;

        // Procurs knockbak sequence in LogicHolder
        public Vector2 knock_back;
        public string atk_immune_tag;

        // used for higher abstraction levels...
        public Hurtbox damaged_party;

        public bool HasAttackEffect(Hitbox.ATK_EFFECT atk_effect_to_check)
        {
            return atk_effect1 == atk_effect_to_check || atk_effect2 == atk_effect_to_check;
        }
        public bool IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT atk_effect_to_check)
        {
            return atk_effect1 == atk_effect_to_check && atk_effect2 == atk_effect_to_check;
        }
    }

    /*! \brief Called to create vfx cmds based on atk results

        Every atk result is deciphered into:
        - target defeated or alive
        - SFX simulating the hitbox & hurtbox mat
        - VFX simulating the hitbox & hurtbox mat
    */
    private static Dictionary<string, string> _ipeas_map = new Dictionary<string, string>();
    private static Dictionary<string, int> ff;
    public static void Load_IPEAS_RxnsFromCSV()
    {
        // Each row's NAME must be a HITBOX_MATERIAL name; blank names are skipped and unknown ones
        // throw. Keys join the two enum names, so BOMB_BLAST with ROCK becomes BOMB_BLASTROCK, and
        // a later row with the same NAME overwrites the earlier one.
        var list = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - IPEAS");

        for (int i = 0; i < list.Count; i++)
        {
            var raw_hb_mat_key = list[i]["NAME"];
            if (raw_hb_mat_key == string.Empty) { continue; }
            if (!Enum.IsDefined(typeof(Hitbox.HITBOX_MATERIAL), raw_hb_mat_key))
            {
                throw new Exception("Hitbox material defined in CSV is not a valid Hitbox Material!");
            }

            foreach (Hurtbox.HURTBOX_MATERIAL v in Enum.GetValues(typeof(Hurtbox.HURTBOX_MATERIAL)))
            {
                // NONE has no column, matching IPEAS returning early for NONE.
                if (v == HURTBOX_MATERIAL.NONE) { continue; }
                string v_as_str = v.ToString();
                _ipeas_map[raw_hb_mat_key + v_as_str] = list[i][v_as_str];
            }
        }

        list.Clear();
    }

    public static void IPEAS(Vector3 collision_point, bool target_defeated, HURTBOX_MATERIAL hurtbox_material, Hitbox.HITBOX_MATERIAL hitbox_material, string color = null)
    {
        DebugTexter.Inform("ipeas: " + hitbox_material.ToString() + " vs " + hurtbox_material.ToString()
            + (target_defeated ? ": target defeated" : ": target alive"), "ffffff", false, false, -1f, 0);

        // NONE on either side plays nothing beyond the debug message.
        if (hurtbox_material == HURTBOX_MATERIAL.NONE || hitbox_material == Hitbox.HITBOX_MATERIAL.NONE) { return; }

        var hb_hbmat = hitbox_material.ToString() + hurtbox_material.ToString();
        var rxn = _ipeas_map[hb_hbmat];

        // An entry with no '#' always runs the same commands. Exactly two '#' means
        // general#alive#defeated: the general part always runs, and the alive or defeated part is
        // appended with '|'. With "A#B#C" a defeat gives "A|C", an alive target gives "A|B", and
        // "#B#" alive gives "B". Any other count throws.
        string[] hb_rxn_defined_cmds = rxn.Split(new char[] { '#' });

        if (hb_rxn_defined_cmds.Length == 1) // General Purpose Rxn On Hurt!
        {
            rxn = hb_rxn_defined_cmds[0];
        }
        else if (hb_rxn_defined_cmds.Length == 3)  // Death and General RXN!
        {
            // What if 0 has no commands!
            bool has_gen_rxn_cmds = false;
            if (!string.IsNullOrEmpty(hb_rxn_defined_cmds[0])) {has_gen_rxn_cmds = true; rxn = hb_rxn_defined_cmds[0]; } else { rxn = string.Empty;}

            int high_or_low = target_defeated ? 2 : 1;
            if (!string.IsNullOrEmpty(hb_rxn_defined_cmds[high_or_low])) { if (has_gen_rxn_cmds) { rxn += "|" + hb_rxn_defined_cmds[high_or_low]; } else { rxn = hb_rxn_defined_cmds[high_or_low]; } };
        }
        else
        {
            throw new Exception("Malformed IPEAS CSV cmd data. Rxns must be separated into 3 discrete pieces via '#' or not separated at all!");
        }

        // Commands are separated by '|' and arguments by ','; the first field picks the handler.
        // An unknown command, including an empty one, logs and returns, so any later commands in
        // the entry are skipped.
        string[] cmds = rxn.Split(new char[] { '|' });

        foreach (string cmd in cmds)
        {
            string[] cmd_arr = cmd.Split(new char[] { ',' });
            switch (cmd_arr[0])
            {
                case "cpart":// custom part call
                    PT2._GIS_HandleCustomParticles(cmd_arr, collision_point, color);
                    break;
                case "common_sfx":
                    PT2._GIS_HandleSfx(cmd_arr, true, collision_point);
                    break;
                case "uncommon_sfx":
                    PT2._GIS_HandleSfx(cmd_arr, false, collision_point);
                    break;
                case "action_shake":
                    DebugTexter.Inform("IPEAS ACTION SHAKE: " + cmd, "ffffff", false, false, -1f, 0);
                    PT2._GIS_HandleActionShake(cmd_arr);
                    break;
                case "action_pause":
                    // The pause length is read from the command's second field.
                    PT2.director.ActionPause(PT2.GIS_ParseFloat(cmd_arr[1]));
                    break;
                default:
                    DebugTexter.Inform(hitbox_material + " VS " + hurtbox_material + "|| Unimplemented IPEAS csv cmd? = " + cmd, "ffffff", false, false, -1f, 0);
                    return;
            }
        }
    }
}
