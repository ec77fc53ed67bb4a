/*
 * Gives a pooled object a hurtbox and makes it either a breakable bone prop or an inert spike.
 * Awake finds the child Hurtbox, so the spawner's later call to SetAONC or SetSpike has it to
 * configure. SetAONC spawns an animated tile as a child and sets the collider, material and hp for
 * the chosen type. ReceiveAttackResult then dispatches on _type: spikes ignore hits, while corpse
 * and skull lose hp, shake and emit particles. When hp runs out they drop loot, write their object
 * code to the save file and recycle themselves.
 */
using UnityEngine;

public class AONCLogic : MonoBehaviour, IOwnHurtbox
{
    [SerializeField]
    private AONC_TYPE _type = AONC_TYPE.NONE;
    private Transform _transform = null;
    /// <summary>
    /// Filled in Awake; SetAONC and SetSpike both dereference it, so neither may run before Awake.
    /// </summary>
    private Hurtbox _hurtbox = null;
    private AnimatedTileLogic _animated_tile_logic =null;

    /// <summary>
    /// Set only by SetAONC or SetSpike; a NONE object without a custom value keeps 0.
    /// </summary>
    private int hp = 0;
    private string _object_code = null;
    /// <summary>
    /// When null, a death drops the default bone loot; in both cases it is handed to the save file
    /// together with _object_code.
    /// </summary>
    private string _gis_cmd = null;

    private void Awake()
    {
        _transform = transform;
        _hurtbox = GetComponentInChildren<Hurtbox>();
    }

    //shall be called by script that spawns these prefabs
    public void SetAONC(AONC_TYPE aonc_type,
                        bool face_right,
                        float angle,
                        string object_code, 
                        string gis, 
                        string sort_format,
                        int custom_hp_value)
    {

        
        _type = aonc_type;
        _object_code = object_code;
        _gis_cmd = gis;

        // The tile is spawned at this object's current position and reparented below, so any y
        // offset applied later moves both.
        _animated_tile_logic = PT2.level_builder.animated_tile_prefab.Spawn(_transform.position);
        // Added in world space after rotation. For example, a skull moves down 3/16 = 0.1875 units
        // whatever the angle.
        float shitty_y_offset = 0f;
        switch (aonc_type)
        {
            case AONC_TYPE.P1_ANURI_CORPSE:
                _animated_tile_logic.Set(
                -1,
                2,
                -1,
                "fg_tiles",
                -1,
                Color.white,
                1f,
                0f,
                1f,
                1f,
                false,
                1f);
                // The collider is 1 by 1.625 units (26/16), offset 0.25 right and 0.09375 down.
                _hurtbox.SetColliderSize(new Vector2(1f, 26f / 16f), new Vector2(0.25f, -1f * (1.5f / 16f)));
                _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                hp = 14;
                shitty_y_offset = -0.0937f;
                break;
            case AONC_TYPE.P1_ANURI_SKULL:
                _animated_tile_logic.Set(
                -1,
                3,
                -1,
                "fg_tiles",
                -1,
                Color.white,
                1f,
                0f,
                1f,
                1f,
                false,
                1f);
                _hurtbox.SetColliderSize(new Vector2(0.95f, 0.65f), Vector2.zero);
                _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.BONE;
                shitty_y_offset = (-3f / 16f);
                hp = 1; // it will die from any hit.
                break;                                             
        }

        // -1 keeps the type's default. Any other value overrides it, including 0, which lets the
        // first hit kill.
        if(custom_hp_value != -1)
        {
            hp = custom_hp_value;
        }
        
        if(sort_format != null)
        {
            GL.ResolveSpriteRenderOrder(_animated_tile_logic.sprite, sort_format);
        }

        // Parenting before the scale and rotation are set lets the tile inherit this object's flip
        // and angle.
        _animated_tile_logic._transform.parent = _transform;
        _animated_tile_logic._transform.localScale = Vector3.one;
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        _transform.eulerAngles = new Vector3(0f, 0f, angle);
        if (shitty_y_offset != 0f)
        {
            _transform.position += new Vector3(0f, shitty_y_offset, 0f);
        }


    }


    public void SetSpike(float spike_width, float spike_height, Hurtbox.HURTBOX_MATERIAL hurt_material)
    {
        _type = AONC_TYPE.SPIKE_BEHAVIOR;
        // Spikes own no tile, so hit handling must never reach the corpse path, which uses the
        // tile's sprite.
        _animated_tile_logic = null;

        _hurtbox.SetColliderSize(new Vector2(spike_width, spike_height), Vector2.zero);
        _hurtbox.hurtbox_material = hurt_material;
        _hurtbox.ipeas_only = true;
        // Unused by hit handling, since the spike case returns before hp is touched.
        hp = int.MaxValue;
    }

    /// <summary>
    /// Returns false for spikes and for hits that leave the object alive. Returns true once it is
    /// destroyed, and also for unhandled types such as NONE.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        switch (_type)
        {
            case AONC_TYPE.SPIKE_BEHAVIOR:
                return false;
            case AONC_TYPE.P1_ANURI_CORPSE:
            case AONC_TYPE.P1_ANURI_SKULL:
                return _P1_AnuriCorpse(attack_result);
            default:
                return true;
        }
    }

    private bool _P1_AnuriCorpse(Hurtbox.AttackResult attack_result)
    {
        // For example, a corpse at 14 hit for 5 drops to 9 and survives, while a skull at 1 dies
        // from any hit of at least 1.
        hp -= attack_result.final_damage_transferred;

        //shake for hit feedback
        PT2.juicer.J_ShakeZero(_animated_tile_logic.sprite.transform, 1f / 5f, 1f / 32f, LeanTweenType.linear);

        if (hp <= 0)
        {
            //smog and remove actual tile.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
            // Only the corpse throws bone and skull debris, pushed along the attack's knock_back.
            if (_type == AONC_TYPE.P1_ANURI_CORPSE)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_ANURI_BONE, _transform.position, 2, attack_result.knock_back, DIRECTION.RIGHT);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_ANURI_SKULL, _transform.position, 1, attack_result.knock_back, DIRECTION.RIGHT);
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "8a8550");

            if (_gis_cmd == null)
            {
                PT2.item_gen.DropLoot(_transform.position, "P1_AONC_ANURI_BONE", true);
            }
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _gis_cmd, _transform.position);

            // Returns the object to its pool; nothing after this should touch its state.
            gameObject.Recycle();
            return true;
        }
        //smog and sparkle in chunk of particles but no debris.
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "8a8550");

        return false;
    }


    public enum AONC_TYPE
    {
        NONE,
        SPIKE_BEHAVIOR,
        P1_ANURI_CORPSE,
        P1_ANURI_SKULL,
    }
}
