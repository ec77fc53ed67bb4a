/*
 * Turns one object into one of several temporary one-way platforms. These are a branch that cracks
 * and falls when the player stands on it, a dug rock that crumbles after a while or when attacked,
 * or a javelin stuck in a wall that falls away if the wall moves. Each setup method picks a
 * sprite, lays the edge collider through _SetOwpSize and usually installs a state function in
 * StateFn, which FixedUpdate calls once per physics step until it is cleared. _misc_count is a
 * per-type step counter. _vectorA and _vectorB hold per-type points: scan endpoints, fall start
 * and end, or the wall's recorded position.
 */
using UnityEngine;
using System;

[AddComponentMenu("bc!/common/puzzle_elements/owp_maker")]
public class MakeShiftOWPLogic : MonoBehaviour, IOwnHurtbox
{
    enum PLATFORM_TYPE { P1_FALLING_BRANCH, P1_DUG_ROCK, P1_CLIFF, P1_JAVELIN }

    // Components
    PLATFORM_TYPE _platform_type;
    SpriteRenderer _sprite;
    Transform _transform;
    EdgeCollider2D _edge_collider;
    Hurtbox _hurtbox;
    /// <summary>
    /// Per-step behaviour for the current type. Null means idle.
    /// </summary>
    Action StateFn;

    //Settings
    int _misc_count;
    bool _super_charged;
    Transform _attached_obj_transform;
    Vector3 _vectorA;
    Vector3 _vectorB;
    string _object_code;

    void Awake()
    {
        this._transform = transform;
        this._sprite = this._transform.GetComponentInChildren<SpriteRenderer>();
        this._edge_collider = GetComponent<EdgeCollider2D>();
        this._hurtbox = GetComponentInChildren<Hurtbox>();
    }//awake

    // ==================================
    // =========== ALL SHARED ============
    void _SetOwpSize(float width, Vector2 edge_offset)
    {
        // Puts the object on the one-way-platform layer and lays a flat edge of the given width
        // around the offset. For example, width 2.5 gives points -1.25 and 1.25.
        gameObject.layer = GL.num_layer_ONEWAYPLATFORM;
        this._edge_collider.enabled = true; 
        Vector2[] points = new Vector2[2] { new Vector2(-width / 2.0f, 0.0f), new Vector2(width / 2.0f, 0.0f) };
        this._edge_collider.points = points;
        this._edge_collider.offset = edge_offset;
        // Cancels any tween still running on this object, such as the fall tween that ends in
        // Recycle, so it stops moving the object.
        LeanTween.cancel(gameObject);
    }//set owp sie
    // ==================================

    // ==================================
    // =========== CASE FP  =============
    public void SetFallingPlatform(int profile, DIRECTION dir, string object_code)
    {
        this._object_code = object_code;
        this._sprite.transform.eulerAngles = Vector3.zero;
        this._sprite.color = Color.white;
        // Branches take no hits.
        this._hurtbox.Activate(false);
        float leftright_shift = 0.0f;
        float vert_shift = 0.0f;
        switch (profile)
        {
            case 0:
                this._platform_type = PLATFORM_TYPE.P1_FALLING_BRANCH;
                this._sprite.sprite = PT2.sprite_lib.puzzle_sprites[8];
                // The edge is offset by half its width so it extends to one side of the anchor.
                // leftright_shift moves the object back by that half. Any other profile keeps the
                // previous sprite and collider and gets no shift.
                this._SetOwpSize(2.5f, new Vector2(2.5f * 0.5f, 0.0f));
                leftright_shift = -2.5f * 0.5f;
                vert_shift = 0.5f;
                break;
            case 1:
                this._platform_type = PLATFORM_TYPE.P1_FALLING_BRANCH;
                this._sprite.sprite = PT2.sprite_lib.puzzle_sprites[9];
                this._SetOwpSize(2.0f, new Vector2(1.0f, 0.0f));
                leftright_shift = -1.0f;
                vert_shift = 0.5f;
                break;
            
        }//fp profile switch
        // A random start of 0 to 9 staggers when each branch runs its 10-step scan.
        this._misc_count = UnityEngine.Random.Range(0, 10);
        GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,49");
        if (dir == DIRECTION.LEFT)
        {
            this._transform.localScale = GL.flipped_x;
            // Facing left mirrors the scale, so the shift flips sign too.
            leftright_shift = -leftright_shift;
        }
        else
        {
            this._transform.localScale = Vector3.one;
        }
        this._transform.position += new Vector3(leftright_shift, vert_shift, 0.0f);
        // Worked for profile 0 facing right from (x0, y0): the object moves to (x0 - 1.25, y0 +
        // 0.5), giving A = (x0 - 1.25, y0 + 1.0) and B = (x0 + 1.25, y0 + 1.0). That line spans
        // the edge, half a unit above it. Facing left gives the same A and B.
        this._vectorA = new Vector3(this._transform.position.x + this._edge_collider.points[0].x - leftright_shift, this._transform.position.y + this._edge_collider.points[0].y + vert_shift, 0.0f);
        this._vectorB = new Vector3(this._transform.position.x + this._edge_collider.points[1].x - leftright_shift, this._transform.position.y + this._edge_collider.points[1].y + vert_shift, 0.0f);
        this.StateFn = this._STATE_FallingPlatformScanning;
    }//set falling platform

    void _STATE_FallingPlatformScanning()
    {
        this._misc_count++;
        // Scans only on every 10th step.
        if (this._misc_count < 10)
        {
            return;
        }
        this._misc_count = 0;
        
        // Six upward rays of 0.2 look for the player. A hit alone is not enough: the player must
        // also be above the object and standing on a one-way platform.
        RaycastHit2D ray_hit = GL.C_CastMultiRays(this._vectorA, this._vectorB, new Vector2(0.0f, 0.2f), GL.mask_PLAYER, 6);
        if (ray_hit)
        {
            if ((PT2.gale_script.GetTransform().position.y > this._transform.position.y) && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.STANDING_ON_OWP))
            {
                PT2.sound_g.PlayUncommonSfx("p1_branch_crack", this._transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f));
                PT2.save_file.OC_Write(this._object_code);
                // The shake calls _FallingPlatformBreak when done. Clearing StateFn stops scanning
                // so the break starts only once.
                PT2.juicer.J_ShakeAdvanced(this._sprite.transform, Vector3.zero, 1.0f, 0.03125f, 0, false, LeanTweenType.linear, _FallingPlatformBreak, 0.3f, true);
                this.StateFn = null;
            }//gale is standing on platform
        }//detected any terrain
    }//detect player collision

    public void OutsideBreak(float start_break_time)
    {
        // Acts only while still scanning, so a branch already breaking, or a different type,
        // ignores the call. start_break_time fills the slot that holds 0.3 when the branch is
        // stepped on.
        if (this.StateFn == this._STATE_FallingPlatformScanning)
        {
            PT2.sound_g.PlayUncommonSfx("p1_branch_crack", this._transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f));
            PT2.save_file.OC_Write(this._object_code);
            PT2.juicer.J_ShakeAdvanced(this._sprite.transform, Vector3.zero, 1.0f, 0.03125f, 0, false, LeanTweenType.linear, _FallingPlatformBreak, start_break_time, true);
            this.StateFn = null;
        }
    }//outside break

    void _FallingPlatformBreak()
    {
        PT2.sound_g.PlayUncommonSfx("p1_duri_crack", this._transform.position, 1.0f, 0.2f, GL.M_RandomPitch(1.0f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, this._transform.position, 2, Vector2.zero, DIRECTION.UP, "a57033", false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, this._transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
        // With the collider off, nothing can stand on the branch while it falls.
        this._edge_collider.enabled = false;
        this._vectorA = this._transform.position;
        this._vectorB = new Vector3(this._transform.position.x, this._transform.position.y - 4.0f, 0.0f);
        // A 0.75-second eased tween drives the fall, 4 units straight down.
        LeanTween.value(this.gameObject, this._Tween_FallingBranch, 0.0f, 1.0f, 0.75f).setEase(LeanTweenType.easeInQuad);
    }//falling platform break anim

    void _Tween_FallingBranch(float time_in_tween)
    {
        // At t = 0.5 the sprite is turned -32.5 degrees, half transparent and 2 units down.
        this._sprite.transform.eulerAngles = new Vector3(0.0f, 0.0f, time_in_tween * -65.0f);
        this._sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - time_in_tween);
        this._transform.position = Vector3.Lerp(this._vectorA, this._vectorB, time_in_tween);
        // The object is recycled when the tween reaches 1.
        if (time_in_tween == 1.0f)
        {
            gameObject.Recycle();
        }
    }//tween falling branch

    // ==================================
    // =========== CASE P1 DUG ============
    public void SetDugRock(float rotate_value)
    {
        // Looks 2 units down for ground. If ground is found, the rock is set 0.4 above it: a hit
        // at distance 1.0 moves the rock down 0.6.
        RaycastHit2D ray_hit = Physics2D.Raycast(this._transform.position, -Vector2.up, 2.0f, GL.mask_GROUND);
        if (ray_hit)
        {
            float ya = 0.4f - ray_hit.distance;
            this._transform.position = new Vector3(this._transform.position.x, this._transform.position.y + ya);
            this._misc_count = 0;
        }
        else
        {
            // With no ground, the counter starts past 150, so the first state step removes the
            // rock.
            this._misc_count = 200;
        }
      
        this._platform_type = PLATFORM_TYPE.P1_DUG_ROCK;
        this._sprite.sprite = PT2.sprite_lib.projectile_sprites[2];
        this._sprite.transform.eulerAngles = new Vector3(0.0f, 0.0f, rotate_value);
        this._hurtbox.SetColliderSize(Vector2.one, Vector2.zero);
        this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
        // The edge sits 0.4 above the object, which puts it 0.8 above the found ground.
        this._SetOwpSize(1.0f, new Vector2(0.0f, 0.4f));
        GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,52");
        this.StateFn = this._STATE_P1DugRock;
    }//set dug rock

    void _STATE_P1DugRock()
    {
        this._misc_count++;
        // Shaking begins at step 100, and removal with particles comes at step 150.
        if (this._misc_count == 100)
        {
            PT2.juicer.J_ShakeAdvanced(this._sprite.transform, Vector3.zero, 1.0f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f);
        }//start shaking
        if (this._misc_count >= 150)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, this._transform.position, 5, Vector2.zero, DIRECTION.UP, "c2c2c2", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, this._transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
            gameObject.Recycle();
        }//after 1.5 seconds, poof
    }//dug rock state function
    // ==================================

    // ==================================
// =========== CASE P1 JAVELIN ============
    public void InitializeJavelinOWP()
    {
        // Prepares sprite and edge only. StateFn is not set here, so the javelin stays idle until
        // SetJavelinOWP.
        this._platform_type = PLATFORM_TYPE.P1_JAVELIN;
        this._hurtbox.Activate(false);
        this._sprite.sprite = PT2.sprite_lib.projectile_sprites[3];
        this._sprite.transform.eulerAngles = Vector3.zero;
        this._SetOwpSize(2.0f, new Vector2(0.0f, 0.0625f));
        GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,52");
    }//initialize

    public void SetJavelinOWP(Vector3 velocity, RaycastHit2D ray_hit, bool super_charged)
    {
        this._super_charged = super_charged;
        this._sprite.enabled = true;
        this._edge_collider.enabled = true;
        if (this._super_charged)
        {
            this._sprite.color = Color.cyan;
            PT2.sound_g.PlayCommonSfx(105, this._transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
        }
        else
        {
            this._sprite.color = Color.white;
        }//color if supercharged
        //Attach to wall or not
        if (ray_hit && ray_hit.collider.gameObject.layer == GL.num_layer_GROUND)
        {
            float dist = 0.0f - ray_hit.distance;
            this._transform.position = new Vector3(this._transform.position.x + (velocity.x > 0.0f ? -dist : dist), this._transform.position.y, 0.0f);
            this._attached_obj_transform = ray_hit.transform;
            // Remembers the wall's position so the state step can notice the wall moving.
            this._vectorA = this._attached_obj_transform.position;
        }//attach
        else
        {
            // Anything else leaves the javelin hidden and idle.
            this.DisableJavelinOWP(false);
            return;
        }//or not!
        this._transform.localScale = velocity.x > 0.0f ? Vector3.one : GL.flipped_x;
        this._misc_count = 0;
        this.StateFn  = this._STATE_P1Javelin;
    }//set 

    public void DetonateJavelinOwp()
    {
        // A disabled sprite means the javelin is already gone. Only supercharged javelins explode;
        // others ignore the call.
        if (!this._sprite.enabled)
        {
            return;
        }// already broke
        if (this._super_charged)
        {
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION, this._transform.position, false);
            this.DisableJavelinOWP(false);
        }//supercharged
    }//detonate

    public void DisableJavelinOWP(bool disappear_with_effects = false)
    {
        // Clouds appear only if the javelin is still visible: four puffs at x - 1, -0.5, 0 and
        // +0.5.
        if (disappear_with_effects && this._sprite.enabled)
        {
            for (int i = 0; i < 4; i++)
            {
                Vector3 point = new Vector3(this._transform.position.x - 1.0f + 0.5f * i, this._transform.position.y, 0.0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, point, -1, Vector2.one, DIRECTION.UP, GL.white_color, false);
            }
        }//disappear with effects
        this._sprite.enabled = false;
        this._edge_collider.enabled = false;
        this._attached_obj_transform = null;
        this.StateFn = null;
    }//disable owp

    void _STATE_P1Javelin()
    {
        this._misc_count++;
        // Runs its checks only on every 4th step.
        if (this._misc_count % 4 != 0)
        {
            return;
        }
        // If the wall has moved since attaching, the javelin falls away with effects.
        if (this._attached_obj_transform.position != this._vectorA)
        {
            this.DisableJavelinOWP(true);
            return;
        }
        if (this._super_charged)
        {
            // The colour toggles on every check until step 125, then every 8 steps until 250.
            // After that it reverts to white and loses its supercharge, after which
            // DetonateJavelinOwp does nothing.
            if (this._misc_count < 125)
            {
                this._sprite.color = this._sprite.color == Color.white ? Color.cyan : Color.white;
            }//first phase
            else if (this._misc_count < 250)
            {
                if (this._misc_count % 8 == 0)
                {
                    this._sprite.color = this._sprite.color == Color.white ? Color.cyan : Color.white;
                }//rapid cyan
            }//second phase
            else
            {
                this._super_charged = false;
                this._sprite.color = Color.white;
            }//finish supercharge
        }//firework white / cyan blink code
    }//p1 javelin main function
// ==================================

// ==================================
// =========== GALE ATTACK RESULTS ============

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Only dug rocks react. Other types return false and are left as they are.
        if (this._platform_type == PLATFORM_TYPE.P1_DUG_ROCK)
        {
            return this._DugRockReceiveAtkResult(attack_result);
        }
        return false;
    }//receive ATTACK RESULT

    bool _DugRockReceiveAtkResult(Hurtbox.AttackResult attack_result)
    {
        // Any attack result breaks the rock at once, with the same particles as its timed end.
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, this._transform.position, 5, Vector2.zero, DIRECTION.UP, "c2c2c2", false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, this._transform.position, 0, Vector2.one, DIRECTION.UP, null, false);
        gameObject.Recycle();
        return true;
    }//dug rock receive
// ==================================

    void FixedUpdate()
    {
        if (this.StateFn != null)
        {
            this.StateFn();
        }
    }//fixed update
}//class
