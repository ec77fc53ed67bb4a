/*
 * Spawns and configures the game's visual effects from pooled prefab instances, and keeps a small
 * fixed set of area emitters. Awake builds the pools, loads two 2D physics materials, creates one
 * ParticleEmitterLogic object per slot of particle_emitters and then switches the behaviour's
 * per-frame callbacks off, so all later work happens only when callers invoke the public methods.
 * GenerateShurikenParticles, GenerateCustomParticles and GenerateClineParticles map an enum value
 * to one or more private helpers. Each helper spawns instances through ObjectPoolExtensions.Spawn
 * and sets their rendering, graphic and motion through CustomParticleLogic's setters.
 * GenerateCustomParticles refuses work while CustomParticleLogic.PARTICLE_COUNTER or
 * LeanTween.maxSearch is above a cap, and CleanAllParticles zeroes that counter when it calls
 * RecycleAll on every pool. Emitters are filled in rotation by CreateNewParticleEmitter, addressed
 * by name through SendParticleEmitterNewCmd and wiped by ClearAllEmitters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[DisallowMultipleComponent]
public class ParticleGenerator : MonoBehaviour {

    /// <summary>
    /// Prefab behind the main pool; every custom, line and debris helper below spawns from it, so
    /// its CustomParticleLogic setters bound what those effects can do.
    /// </summary>
    public CustomParticleLogic custom_particle_prefab;

    private PhysicsMaterial2D pm2d_frictionless;
    /// <summary>
    /// Loaded in Awake and passed as the physics material by every SetMotion_Box2DPhysics call here
    /// that supplies one; the sparklet helpers pass null instead.
    /// </summary>
    private PhysicsMaterial2D pm2d_wood_splinter;

    /// <summary>
    /// _SmokeParticles reads index 0 on every spawn and index 1 only for smoke preset 7.
    /// </summary>
    public Material[] shuriken_materials;   // there should be 2 of them, one should be additive material, one should be smoke material with masking etc
    public ParticleSystem shuriken_sphere_prefab;
    public ParticleSystem shuriken_box_prefab;

    /// <summary>
    /// Awake replaces each slot with a freshly created emitter, so the array's serialized length
    /// decides how many emitters exist and how many CreateNewParticleEmitter can hold before it
    /// starts reusing slots.
    /// </summary>
    public ParticleEmitterLogic[] particle_emitters = new ParticleEmitterLogic[5];
    /// <summary>
    /// Slot that the next CreateNewParticleEmitter call initializes; it wraps to 0 after the last
    /// slot, and ClearAllEmitters resets it to 0.
    /// </summary>
    private int _particle_emitter_index = 0;

    /// <summary>
    /// Sets up everything the generator methods read: the pools they spawn from, the physics
    /// materials and the emitter objects.
    /// </summary>
    private void Awake()
    {
        // ACTUAL PARTICLES CREATION
        // __INSTANCES__ OF THE PREFABS NEED TO BE CREATED, *(because I have custom methods for interacting and creating particles from different instances of each prefab)
        // AND THEN LEAVE THE INSTANCES SIT THERE, ACCESSIBLE (for generating particles from)
        ObjectPoolExtensions.CreatePool(custom_particle_prefab, 512);

        // Five instances each for the shuriken sphere and box prefabs; the custom pool gets 512,
        // the same figure GenerateCustomParticles uses as its normal-priority cap on
        // PARTICLE_COUNTER.
        ObjectPoolExtensions.CreatePool(shuriken_sphere_prefab, 5);
        ObjectPoolExtensions.CreatePool(shuriken_box_prefab, 5);


        // Paths are relative to a Resources folder; Resources.Load returns null when no asset of
        // that type is found there, and the field then reaches the physics setters as null.
        pm2d_wood_splinter = Resources.Load<PhysicsMaterial2D>("Materials/Particle_WoodSplinter");
        pm2d_frictionless = Resources.Load<PhysicsMaterial2D>("Materials/Particle_Frictionless");

        // Disabling the behaviour stops Unity from calling Update and the other per-frame
        // callbacks; the public methods still run because callers invoke them directly.
        enabled = false; // after initialization, there is no need to run the script from the update function
        
        // One new scene GameObject per slot, each carrying a ParticleEmitterLogic, so every slot
        // holds an emitter before CreateNewParticleEmitter, ClearAllEmitters or
        // SendParticleEmitterNewCmd index into the array.
        for (int i = 0; i < particle_emitters.Length; i++) {
            GameObject emitter = new GameObject("ParticleEmitterObj");
            particle_emitters[i] = emitter.AddComponent<ParticleEmitterLogic>();
        }
    }

    /// <summary>
    /// Emitters are cleared first, then the counter is zeroed and every pool is recycled.
    /// </summary>
    public void CleanAllParticles() {

        ClearAllEmitters();

        // The caps in GenerateCustomParticles read this counter; zeroing it together with
        // RecycleAll lets new effects spawn at once instead of staying blocked above 400 or 512.
        CustomParticleLogic.PARTICLE_COUNTER = 0;
        ObjectPoolExtensions.RecycleAll( custom_particle_prefab );

        ObjectPoolExtensions.RecycleAll(shuriken_sphere_prefab);
        ObjectPoolExtensions.RecycleAll(shuriken_box_prefab);

    }





    // -----------------------------------------------------------------------------
    // -------------------------------------------------------------------- SHURIKEN
    public enum S_PART {
         /// <summary>
         /// GenerateShurikenParticles turns each value into one or more numeric smoke presets; the
         /// enum order does not follow the preset numbers.
         /// </summary>
         SMOKE_SMALL,
        SMOKE_BIG,
        SMOKE_MINE,
        GROW_SMOKE,
        DISAPPEAR_SMOKE_S,
        SMOKE_LASER

    };

    public enum S_PART_BOX {
        SMOKE_DEBRIS
    };

    /// <summary>
    /// Each _SmokeParticles call spawns its own pooled sphere system at the given position, so a
    /// kind that calls it several times layers several systems at one point.
    /// </summary>
    public void GenerateShurikenParticles(S_PART particle_type, Vector3 position)
    {
        switch (particle_type)
        {
            case S_PART.DISAPPEAR_SMOKE_S:
                _SmokeParticles(5, position);
                break;
            case S_PART.SMOKE_SMALL:
                _SmokeParticles(0, position); 
                break;
            case S_PART.SMOKE_BIG:
                _SmokeParticles(1, position);
                break;
            case S_PART.SMOKE_LASER:
                _SmokeParticles(6, position);
                break;
            // SMOKE_MINE plays presets 4, 3 and 2 together, which takes three of the five pooled
            // sphere instances at once.
            case S_PART.SMOKE_MINE:
                _SmokeParticles(4, position);
                _SmokeParticles(3, position);
                _SmokeParticles(2, position);
                break;
            case S_PART.GROW_SMOKE:
                _SmokeParticles(8, position);
                break;
        }

    }

    /// <summary>
    /// Spawns one pooled sphere system at location and overwrites its emission rate, lifetime,
    /// speed, colour, size and gravity from the numbered preset; a number with no branch keeps
    /// whatever settings the pooled instance already had.
    /// </summary>
    private void _SmokeParticles(int smoke_type, Vector3 location) {
        ParticleSystem SMOKE_INSTANCE = ObjectPoolExtensions.Spawn(shuriken_sphere_prefab , location);

        Renderer smoke_renderer = SMOKE_INSTANCE.GetComponent<Renderer>();
        // A pooled instance can come back carrying shuriken_materials[1] from a preset-7 spawn, so
        // the material is put back to index 0 before the preset is applied.
        if (smoke_renderer.material != shuriken_materials[0]) {
            smoke_renderer.material = shuriken_materials[0];
        }

        // Preset 0 emits 70 particles a second that live 1.5 s at speed 1 with no gravity.
        if (smoke_type == 0)
        {
            SMOKE_INSTANCE.emissionRate = 70.0f;
            SMOKE_INSTANCE.startLifetime = 1.5f;
            SMOKE_INSTANCE.startSpeed = 1f;
            SMOKE_INSTANCE.startColor = GL.color_smoke;
            SMOKE_INSTANCE.startSize = 1.0f;
            SMOKE_INSTANCE.gravityModifier = 0f;
        }
        else if (smoke_type == 1)
        {
            // Preset 1 matches preset 0 except for a much denser 200 particles a second and a 2 s
            // lifetime.
            SMOKE_INSTANCE.emissionRate = 200.0f;
            SMOKE_INSTANCE.startLifetime = 2f;
            SMOKE_INSTANCE.startSpeed = 1f;
            SMOKE_INSTANCE.startColor = GL.color_smoke;
            SMOKE_INSTANCE.startSize = 1.0f;
            SMOKE_INSTANCE.gravityModifier = 0f;
        }
        else if (smoke_type == 2)
        {
            // Presets 2 and 3 use negative gravity modifiers, which make Unity particles
            // accelerate upward, combined with higher start speeds (5 and 4) and short lives (0.3
            // s and 0.45 s).
            SMOKE_INSTANCE.emissionRate = 200.0f;
            SMOKE_INSTANCE.startLifetime = 0.3f;
            SMOKE_INSTANCE.startSpeed = 5f;
            SMOKE_INSTANCE.startColor = Color.red;
            SMOKE_INSTANCE.startSize = 0.5f;
            SMOKE_INSTANCE.gravityModifier = -0.1f;
        }
        else if (smoke_type == 3)
        {
            SMOKE_INSTANCE.emissionRate = 180.0f;
            SMOKE_INSTANCE.startLifetime = 0.45f;
            SMOKE_INSTANCE.startSpeed = 4;
            SMOKE_INSTANCE.startColor = GL.C_HexToColor("e98c1d");
            SMOKE_INSTANCE.startSize = 1.0f;
            SMOKE_INSTANCE.gravityModifier = -0.25f;
        }
        else if (smoke_type == 4)
        {
            // Preset 4 is the slow base layer of SMOKE_MINE: 100 particles a second, size 0.65, no
            // gravity.
            SMOKE_INSTANCE.emissionRate = 100.0f;
            SMOKE_INSTANCE.startLifetime = 1.5f;
            SMOKE_INSTANCE.startSpeed = 1;
            SMOKE_INSTANCE.startColor = GL.color_smoke;
            SMOKE_INSTANCE.startSize = 0.65f;
            SMOKE_INSTANCE.gravityModifier = 0f;

        }
        else if (smoke_type == 5)
        {
            // Presets 5, 6 and 7 also set playbackSpeed to 1; preset 5 has zero start speed, so
            // its particles stay where they are emitted for their 0.4 s life.
            SMOKE_INSTANCE.playbackSpeed = 1f;
            SMOKE_INSTANCE.emissionRate = 70.0f;
            SMOKE_INSTANCE.startLifetime = 0.4f;
            SMOKE_INSTANCE.startSpeed = 0;
            SMOKE_INSTANCE.startColor = Color.white;
            SMOKE_INSTANCE.startSize = 0.5f;
            SMOKE_INSTANCE.gravityModifier = 0f;
        }
        else if (smoke_type == 6)
        {
            SMOKE_INSTANCE.playbackSpeed = 1f;
            SMOKE_INSTANCE.emissionRate = 70.0f;
            SMOKE_INSTANCE.startSpeed = 0.6f;
            SMOKE_INSTANCE.startLifetime = 0.7f;
            SMOKE_INSTANCE.startColor = GL.C_HexToColor("add8e9");
            SMOKE_INSTANCE.startSize = 0.7f;
            SMOKE_INSTANCE.gravityModifier = 0f;
        }
        else if (smoke_type == 7)
        {
            // The only preset that switches the renderer to the second material; the check at the
            // top of the method switches it back on the instance's next use.
            smoke_renderer.material = shuriken_materials[1];
            SMOKE_INSTANCE.playbackSpeed = 1f;
            SMOKE_INSTANCE.emissionRate = 70.0f;
            SMOKE_INSTANCE.startSpeed = 0.6f;
            SMOKE_INSTANCE.startLifetime = 0.7f;
            SMOKE_INSTANCE.startColor = GL.C_HexToColor(GL.green_color);
            SMOKE_INSTANCE.startSize = 0.7f;
            SMOKE_INSTANCE.gravityModifier = 0f;
        }
        else if (smoke_type == 8)
        {
            // Preset 8 takes preset 4's emission rate but adds a slight negative gravity (-0.2)
            // and a 1 s lifetime, so its smoke rises slowly.
            SMOKE_INSTANCE.emissionRate = 100.0f;
            SMOKE_INSTANCE.startLifetime = 1f;
            SMOKE_INSTANCE.startSpeed = 1;
            SMOKE_INSTANCE.startColor = GL.color_smoke;
            SMOKE_INSTANCE.startSize = 0.8f;
            SMOKE_INSTANCE.gravityModifier = -0.2f;
        }
    }





    // -----------------------------------------------------------------------------
    // -------------------------------------------------------------------- CUSTOM
    public enum C_PART {
        /// <summary>
        /// The meaning of GenerateCustomParticles' intensity and deviation arguments depends on
        /// which of these values is passed.
        /// </summary>
        LIQUID_SMALL,
        LIQUID_BIG,
        DANDY_PUFF,     // medium sized feathers / fluff flying off

        POW_BURST,
        SPLAT_BURST,
        SHARP_BURST,
        POW_RAYS,
        POW_BLASTS,
        ROBO_SCRAP,

        COLOR_BITS,
        COLOR_BITS_XSMALL,

        DUST_CLOUD,

        DEATH_DUST,

        SPARK_RAYS,
        SINGLE_SPARK_RAY,
        SPARK_DROPS,

        ANIM_DUST_KICKUP,
        ANIM_WATER_SPLASH,

        // a special type that can contain a whole variety of particles (specified by type)
        LINGERING_PARTICLE,

        // another special type that is an after image of a sprite
        AFTER_IMAGE,

        // a combination of dust effects
        BOMB_BLAST,

        ON_FIRE,
        CLOUD,

        /// <summary>
        /// CLOUD and P1_CLOUD run the same helper and differ only in its graphics flag: CLOUD uses
        /// static rotating sprites, P1_CLOUD an animated sprite.
        /// </summary>
        P1_CLOUD,

        /// <summary>
        /// All P1_DEBRIS values share _GenerateP1Debris, which picks a sprite number and a size
        /// profile for each value.
        /// </summary>
        P1_DEBRIS_SNAKE_STATUE,
        P1_DEBRIS_RUBBLE_BIG,
        P1_DEBRIS_RUBBLE_SMALL,
        P1_DEBRIS_WOOD_PLANKS,
        P1_DEBRIS_WOOD_CHIPS,
        P1_DEBRIS_ANURI_SKULL,
        P1_DEBRIS_ANURI_BONE,
        P1_DEBRIS_CERAM_CHIPS_B,
        P1_DEBRIS_CERAM_CHIPS_R,
    }

    /// <summary>
    /// Entry point for pooled custom effects. intensity is reused per kind: a particle count for
    /// liquids, DANDY_PUFF, COLOR_BITS and debris; a size tier for the pow effects and spark rays;
    /// a preset selector for CLOUD, P1_CLOUD, LINGERING_PARTICLE and AFTER_IMAGE; and an added
    /// sprite offset for ANIM_WATER_SPLASH. deviation likewise becomes a spawn spread, a direction,
    /// a knockback vector, a scale or a movement depending on the kind, and color is a hex string
    /// that most helpers replace with white when null.
    /// </summary>
    public void GenerateCustomParticles(C_PART particle_type, Vector3 position, int intensity, Vector2 deviation, DIRECTION dir = DIRECTION.RIGHT, string color = null, bool low_priority = false)
    {
        // -------- PARTICLE CAPS (to ensure our game is still somewhat functional during heavy loads of destruction)
        if (low_priority)
        {
            if (CustomParticleLogic.PARTICLE_COUNTER > 400)
            {
                // after this amount of particles, we will not be making any new particles... (hopefully that reducs some load)
                return;
            }


            // LeanTween.maxSearch is compared with 150 here and 200 for normal priority; going
            // over either returns before anything is spawned, and the caller gets no signal.
            if (LeanTween.maxSearch > 150)
            {
                return;

            }
        }
        else {
            if (CustomParticleLogic.PARTICLE_COUNTER > 512)
            {
                // after this amount of particles, we will not be making any new particles... (hopefully that reducs some load)
                return;
            }


            if (LeanTween.maxSearch > 200)
            {
                return;

            }
        }


        switch ( particle_type ) {

            case C_PART.LIQUID_SMALL:
                // Liquid droplets use sprites 2 and 3 and spawn one particle per unit of
                // intensity, so intensity 0 spawns nothing.
                _LiquidParticlesHelper(2, intensity, position , deviation, color);
                break;
            case C_PART.LIQUID_BIG:
                _LiquidParticlesHelper(3, intensity, position , deviation, color);
                break;
            case C_PART.DANDY_PUFF:
                // DANDY_PUFF ignores the caller's deviation and passes a fixed (1, 1) spread for
                // its intensity-count of fluff particles.
                _FluffyParticles(5, intensity, position, new Vector2(1f, 1f));
                break;
            case C_PART.POW_RAYS:
                _CreatePowRays(position, intensity , color, deviation);
                break;
            case C_PART.POW_BLASTS:
                _CreatePowBlasts(position, color, intensity);
                break;




            // The three burst kinds share one helper and differ only in the burst_type argument,
            // 0, 1 or 2.
            case C_PART.POW_BURST:
                _CreatePowBursts(position, color, intensity, 0);
                break;

            case C_PART.SPLAT_BURST:
                _CreatePowBursts(position, color, intensity, 1);
                break;
            case C_PART.SHARP_BURST:
                _CreatePowBursts(position , color , intensity , 2 );
                break;


            case C_PART.ROBO_SCRAP:
                // Any positive intensity gives five chips, 3 of graphic 8 and 2 of graphic 7. Zero
                // or negative gives three, and graphic 8's chip then gets the narrower velocity
                // range of ±8 in x and -6 to 14 in y instead of ±12 and -6 to 22.
                if (intensity > 0)
                {
                    _GeneralPurposeParticles(8, 3, 3, position, new Vector2(0.5f, 0.5f), 12, 28 );
                    _GeneralPurposeParticles(7, 4, 2, position, new Vector2(0.5f, 0.5f), 12, 28 );                    
                }
                else
                {
                    _GeneralPurposeParticles(8, 3, 2, position, new Vector2(0.5f, 0.5f), 8, 20);
                    _GeneralPurposeParticles(7, 4, 1, position, new Vector2(0.5f, 0.5f), 12, 28);
                }
                break;
            case C_PART.COLOR_BITS:
                // Both colour-bit kinds use sprite 9 with intensity as the count; the flag only
                // shrinks the particles.
                _ColorBits(9, intensity, position, deviation , color , false );
                break;

            case C_PART.COLOR_BITS_XSMALL:
                _ColorBits(9, intensity, position, deviation, color , true);
                break;

                // -------------------MISC PARTICLE EFFECTS
            case C_PART.ANIM_DUST_KICKUP:
                _AnimatedDustKickup(position, intensity , dir);
                break;

            case C_PART.ANIM_WATER_SPLASH:
                _AnimatedWaterSplash(position, intensity, dir , color);
                break;
            case C_PART.DUST_CLOUD:
                // Intensity 0 gives 5 or 6 puffs with max_travel_distance 1.75; any other
                // intensity gives 10 or 11 puffs with 2.5, each count picked with equal odds.
                if (intensity == 0)
                {
                    _DustCloudHelper(position, (Random.value > 0.5f) ? 5 : 6, GL.sort_layer_fg_effects, 1.75f, 1.2f, 1.85f, 150, 300, Vector2.up  ,"cfcaab" , 0.025f , 0 , 1);
                }
                else {
                    _DustCloudHelper(position, (Random.value > 0.5f) ? 10 : 11, GL.sort_layer_fg_effects, 2.5f, 1.2f, 1.85f, 150, 300, Vector2.up , "cfcaab" , 0.025f , 0 , 1);
                }
                break;


            case C_PART.SPARK_RAYS:
                _SparkRayParticles(intensity, position, deviation , color );
                break;
            case C_PART.SINGLE_SPARK_RAY:
                _SingleSparkRay(intensity, position, deviation, color);
                break;

            case C_PART.SPARK_DROPS:
                // Intensity 0 drops one sparklet; any other value drops four.
                _FallingSparklets(intensity == 0 ? 1 : 4, position ,color);
                break;

            case C_PART.DEATH_DUST:
                // Both tiers add a cloud with a rotation range of 700 to 900 degrees; the higher
                // tier doubles the sparklets to six, uses move_pattern 1 for an even ring and
                // drops the upward displacement.
                if (intensity == 0) {
                    _RisingSparklets(3, position, "00ffff");
                    _DustCloudHelper(position, (Random.value > 0.5f) ? 5 : 6, GL.sort_layer_fg_effects, 1.5f, 1.5f, 1.5f, 700, 200, Vector2.up  ,"9e578d" , 0.07f , 0 , 1);
                } else
                {
                    _RisingSparklets(6, position, "00ffff");
                    _DustCloudHelper(position, (Random.value > 0.5f) ? 10 : 11, GL.sort_layer_fg_effects, 2f, 1.5f, 2f, 700, 200, Vector2.zero , "9e578d" , 0.07f , 1 , 1);
                }
                break;



            case C_PART.BOMB_BLAST:
                // BOMB_BLAST stacks its parts by sort order inside the fg-effects layer: the first
                // cloud uses orders 2 to 7, the 7-puff ring 11 to 17, the pow rays 19 and the
                // final 5-puff ring 21 to 25, so each later part sits on higher orders than the
                // earlier ones.
                _DustCloudHelper(position, 6, GL.sort_layer_fg_effects, 2f, 1f, 1.6f, 150, 300, Vector2.up , "252525", 0.025f, 0, 1);
                _DustCloudHelper(position, 7, GL.sort_layer_fg_effects, 1.75f, 0.45f, 0.6f, 150, 300, Vector2.up , "ed1c24", 0.15f, 1, 10);
                _CreatePowRays(position, 2, "ffffff" , deviation , 19);
                _DustCloudHelper(position, 5, GL.sort_layer_fg_effects, 1.5f, 0.6f, 0.85f, 150, 300, Vector2.up , "e98c1d", 0.15f, 1, 20);
                break;


            case C_PART.ON_FIRE:
                // One cloud particle at a deviated position lands on the fg-effects or bg-tiles
                // layer with equal odds. With a single particle and move_pattern 2 it travels
                // along one random angle, and lerp_end_color makes its colour lerp toward the
                // given end colour.
                _DustCloudHelper(GL.M_GetLocationWithDevi(position, deviation), 1, ((UnityEngine.Random.value > 0.5f) ? GL.sort_layer_fg_effects : GL.sort_layer_bg_tiles), 1.75f, 0.45f, 0.6f, 150, 300, Vector2.up, color, 0.15f, 2 , 10, "000000");
                break;




            case C_PART.P1_CLOUD:
                // intensity selects one of _Pho1_DustCloudHelper's presets, and deviation becomes
                // the particle scale rather than a spawn spread.
                _Pho1_DustCloudHelper(false, position, intensity, deviation, color, dir);
                break;
            case C_PART.CLOUD:
                _Pho1_DustCloudHelper(true, position, intensity, deviation, color, dir);
                break;
            case C_PART.LINGERING_PARTICLE:
                // LINGERING_PARTICLE and AFTER_IMAGE also read intensity as a preset number; an
                // unknown preset throws.
                _CreateLingeringParticles(position, intensity, deviation , dir , color);
                break;

            case C_PART.AFTER_IMAGE:
                _CreateAfterImage(position, intensity, dir , color);
                break;

            case C_PART.P1_DEBRIS_SNAKE_STATUE:
            case C_PART.P1_DEBRIS_RUBBLE_BIG:
            case C_PART.P1_DEBRIS_RUBBLE_SMALL:
            case C_PART.P1_DEBRIS_WOOD_PLANKS:
            case C_PART.P1_DEBRIS_WOOD_CHIPS:
            case C_PART.P1_DEBRIS_ANURI_SKULL:
            case C_PART.P1_DEBRIS_ANURI_BONE:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_B:
            case C_PART.P1_DEBRIS_CERAM_CHIPS_R:
                // deviation arrives here as the knockback direction, and intensity as the number
                // of debris pieces.
                _GenerateP1Debris(particle_type, position, intensity, deviation, color);
                break;

        } // END SWITCH STATEMENT

    }

    /// <summary>
    /// Picks a sprite and size profile from the debris kind, then spawns num_particles physics
    /// pieces whose launch velocity cycles every three pieces: along the knockback vector, against
    /// it, then a random spread. Example with 5 pieces and knockback (2, 4): pieces 0 and 3 fly
    /// with x in 1 to 3 and y in 2 to 6, pieces 1 and 4 with x in -3 to -1 and y in -6 to -2, and
    /// piece 2 with x in -8 to 8 and y in -6 to 14.
    /// </summary>
    private void _GenerateP1Debris(C_PART particle_type, Vector3 spawn_position, int num_particles, Vector2 knockback_direction , string color) {
        int sprite_number = 0;
        int size_profile = 0;
        // A null colour becomes GL.white_color once, before the loop passes it to GL.C_HexToColor
        // for every piece.
        if (color == null) {
            color = GL.white_color;
        }

        // The spawn spread is fixed at (1, 1) because the method's vector parameter carries the
        // knockback direction.
        Vector2 deviation = Vector2.one;

        switch (particle_type) {
            case C_PART.P1_DEBRIS_RUBBLE_BIG:
                sprite_number = 23;
                size_profile = 6;
                break;

            case C_PART.P1_DEBRIS_RUBBLE_SMALL:
                sprite_number = 24;
                size_profile = 1;
                break;

            case C_PART.P1_DEBRIS_SNAKE_STATUE:
                sprite_number = 20;
                size_profile = 1;
                break;

            case C_PART.P1_DEBRIS_WOOD_PLANKS:
                sprite_number = 1;
                size_profile = 2;
                break;

            case C_PART.P1_DEBRIS_WOOD_CHIPS:
                sprite_number = 0;
                size_profile = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_B:
                sprite_number = 25;
                size_profile = 1;
                break;

            case C_PART.P1_DEBRIS_CERAM_CHIPS_R:
                sprite_number = 26;
                size_profile = 1;
                break;

            case C_PART.P1_DEBRIS_ANURI_SKULL:
                sprite_number = 21;
                size_profile = 5;
                break;

            case C_PART.P1_DEBRIS_ANURI_BONE:
                sprite_number = 22;
                size_profile = 2;
                break;
        }


        for (int i = 0; i < num_particles; i++)
        {

            CustomParticleLogic p1_debris = ObjectPoolExtensions.Spawn(custom_particle_prefab, GL.M_GetLocationWithDevi(spawn_position, deviation));
            p1_debris.SetRenderProperties(GL.sort_layer_game_objects, 51 , true);

            // Size is 0.9 to 1.1; half the pieces take GL.flipped_x instead of Vector3.one as the
            // scale base, and each gets a random 0 to 360 rotation.
            float par_size = (0.9f + 0.2f * Random.value);
            p1_debris.SetGraphic_Static(sprite_number, GL.C_HexToColor(color), Random.value > 0.5f ? par_size * Vector3.one : par_size * GL.flipped_x, 360 * Random.value);

            Vector2 vel_dir;
            if (i % 3 == 0)
            {
                vel_dir = new Vector2(knockback_direction.x * (0.5f + Random.value), knockback_direction.y * (0.5f + Random.value));
            }
            else if (i % 3 == 1)
            {
                vel_dir = new Vector2(-knockback_direction.x * (0.5f + Random.value), -knockback_direction.y * (0.5f + Random.value));
            }
            else
            {
                vel_dir = new Vector2(-8f + 16f * Random.value, -6f + 20f * Random.value);
            }

            // Every piece uses the wood splinter material whatever the debris kind, with 3 to 6 in
            // the lifetime slot and a last argument drawn from -45 to 45.
            p1_debris.SetMotion_Box2DPhysics(size_profile, pm2d_wood_splinter, vel_dir, 3 + 3 * Random.value, 1, 3, -45 + 90 * Random.value);
        }

    }

    /// <summary>
    /// Spawns num_particles static chips of one graphic in white, each launched with x velocity in
    /// [-vx, vx] and y velocity in [-6, vy - 6]. With the defaults that is x in -8 to 8 and y in -6
    /// to 14.
    /// </summary>
    private void _GeneralPurposeParticles(int graphic_index, int size_profile, int num_particles, Vector3 location, Vector2 deviation , float vx = 8f , float vy = 20f) {
        for (int i = 0; i < num_particles; i++)
        {

            CustomParticleLogic debris_chip = ObjectPoolExtensions.Spawn(custom_particle_prefab, GL.M_GetLocationWithDevi(location , deviation));
            debris_chip.SetRenderProperties(GL.sort_layer_game_objects, 51 , true);

            float par_size = (0.8f + 0.4f * Random.value);
            debris_chip.SetGraphic_Static(graphic_index, Color.white, par_size * Vector3.one, 360 * Random.value);
            debris_chip.SetMotion_Box2DPhysics(size_profile, pm2d_wood_splinter, new Vector2(-vx + 2 * vx * Random.value, -6f + vy * Random.value), 3 + 3 * Random.value, 1, 3, -45 + 90 * Random.value);
        }

    }

    /// <summary>
    /// Stretches one animated sprite between two points: it sits at the midpoint, rotated to the
    /// angle GL.M_Vector2ToAngle gives for pos2 - pos1, with x scale distance / 5. Example: (0, 0)
    /// to (10, 0) gives a midpoint of (5, 0) and x scale 2.
    /// </summary>
    private void _DrawLightningLine(Vector3 pos1, Vector3 pos2)
    {
        Vector3 mid_pos = 0.5f * (pos1 + pos2);
        float rot = GL.M_Vector2ToAngle(pos2 - pos1);

        // Vector2.Distance takes the Vector3 points through implicit conversion, so any z
        // difference is ignored.
        float distance = Vector2.Distance(pos1, pos2);

        Vector3 lightning_scale = new Vector3(distance / 5f, 1f, 1f);

        CustomParticleLogic lightning_heart = ObjectPoolExtensions.Spawn(custom_particle_prefab, mid_pos);
        lightning_heart.SetGraphic_Animated(0, Color.white, lightning_scale , 1f, rot);
        lightning_heart.SetMotion_None(0.2f, 0.1f);

    }
    /// <summary>
    /// Same geometry as the lightning line, but with static sprite 17, a fixed tint and a longer
    /// second SetMotion_None value (0.4 instead of 0.1).
    /// </summary>
    private void _DrawWarpLine(Vector3 pos1, Vector3 pos2) {
        Vector3 mid_pos = 0.5f * (pos1 + pos2);
        float rot = GL.M_Vector2ToAngle(pos2 - pos1);

        float distance = Vector2.Distance(pos1, pos2);

        Vector3 lightning_scale = new Vector3(distance / 5f, 1f, 1f);

        CustomParticleLogic lightning_heart = ObjectPoolExtensions.Spawn(custom_particle_prefab, mid_pos);
        lightning_heart.SetGraphic_Static(17, GL.C_HexToColor("a863db"), lightning_scale, rot);
        lightning_heart.SetMotion_None(0.2f, 0.4f);
    }



    /// <summary>
    /// Spawns two rays that share one scale, each at its own deviated position and random rotation,
    /// then attaches a sine scale wobble to each sprite transform. Scale by intensity: 0 gives
    /// 0.125 to 0.15, 1 gives 0.1875 to 0.2125, anything else 0.3375 to 0.3825. sort_layer is the
    /// sort order inside the fg-effects layer; BOMB_BLAST passes 19.
    /// </summary>
    private void _CreatePowRays(Vector3 location, int intensity, string color_string, Vector2 deviation , int sort_layer = 1)
    {
        Vector3 scale;
        if (intensity == 0)
        {
            scale = (0.5f + 0.1f * UnityEngine.Random.value) * 0.25f * Vector3.one;

        }
        else if (intensity == 1)
        {
            scale = (0.75f + 0.1f * UnityEngine.Random.value) * 0.25f * Vector3.one;
        }
        else {
            scale = (0.75f + 0.1f * UnityEngine.Random.value) * 0.45f * Vector3.one;
        }

        // A null colour means white; otherwise the hex string goes through GL.C_HexToColor, the
        // same rule the other helpers use.
        Color k = (color_string == null) ? Color.white : GL.C_HexToColor(color_string);
        for (int i = 0; i < 2; i++)
        {
            CustomParticleLogic ray = ObjectPoolExtensions.Spawn(custom_particle_prefab, GL.M_GetLocationWithDevi(location , deviation));
            ray.SetRenderProperties(GL.sort_layer_fg_effects, sort_layer, false);
            ray.SetGraphic_Static(6, k, scale, 360f * UnityEngine.Random.value);
            ray.SetMotion_None(0.2f, 0.3f);

            // juice : wobble it
            PT2.juicer.J_ScaleSineWobbleAdvanced(ray.sprite_transform, Vector3.one, 0.25f, 0.5f, 1, 2, true, LeanTweenType.linear);
        }
    }

    /// <summary>
    /// One expanding blast sprite. Intensity 0 sizes each axis independently at 0.112 to 0.168,
    /// intensity 1 uses a fixed 0.23 with a shorter 0.2 s timing, and anything else gives 0.2 to
    /// 0.3 per axis; J_ScaleShift then tweens the transform toward twice that scale over 0.3 s with
    /// ease-out.
    /// </summary>
    private void _CreatePowBlasts(Vector3 location, string color , int intensity) {
        CustomParticleLogic blast = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);
        blast.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);

        float time = 0.3f;
        float sx , sy;
        if (intensity == 0)
        {
            sx = 0.14f * (0.8f + 0.4f * Random.value);
            sy = 0.14f * (0.8f + 0.4f * Random.value);

        } else if (intensity == 1) {
            time = 0.2f;
            sx = 0.23f;
            sy = 0.23f;
        
        } else {
            sx = 0.25f * (0.8f + 0.4f * Random.value);
            sy = 0.25f * (0.8f + 0.4f * Random.value);
        }

        Color use_color = (color == null) ? Color.white : GL.C_HexToColor(color);

        Vector3 scale = new Vector3(sx, sy, 1);

        // This second SetRenderProperties call sets the sort order to 0, replacing the 1 set right
        // after spawning.
        blast.SetRenderProperties(GL.sort_layer_fg_effects, 0, false);
        blast.SetGraphic_Static(15, use_color, scale, 360f * UnityEngine.Random.value);
        blast.SetMotion_None(time, time);

        PT2.juicer.J_ScaleShift(blast._transform, 2 * scale, 0.3f, 0, LeanTweenType.easeOutQuad);

    }

    /// <summary>
    /// Spawns a single burst sprite sized from intensity and animated according to burst_type.
    /// Intensity 0 and 1 give 0.112 to 0.168 and 0.2 to 0.3 per axis; any other value, negatives
    /// included, scales directly by intensity times 0.9 to 1.1, so intensity 3 gives 2.7 to 3.3 per
    /// axis, and that value is also reported through DebugTexter.Inform.
    /// </summary>
    private void _CreatePowBursts(Vector3 location, string color, int intensity  , int burst_type ) {
        CustomParticleLogic burst = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);
        burst.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);

        float burst_sx, burst_sy;
        if (intensity == 0)
        {
            burst_sx = 0.14f * (0.8f + 0.4f * Random.value);
            burst_sy = 0.14f * (0.8f + 0.4f * Random.value);

        }
        else if (intensity == 1)
        {
            burst_sx = 0.25f * (0.8f + 0.4f * Random.value);
            burst_sy = 0.25f * (0.8f + 0.4f * Random.value);

        }
        else
        {
            DebugTexter.Inform("POW BURSTS INTENSITY = " + intensity, "ffffff", false, false, -1f, 0);
            burst_sx = intensity * (0.9f + 0.2f * Random.value);
            burst_sy = intensity * (0.9f + 0.2f * Random.value);
        }

        Color use_color = (color == null) ? Color.white : GL.C_HexToColor(color);

        

        // offer 3 different burst types
        if (burst_type == 0)
        {
            // come in and fade

            // ray burst that lasts 0.3 s
            burst.SetGraphic_Static(14, use_color , new Vector3(burst_sx, burst_sy, 1), 360f * UnityEngine.Random.value);
            // Type 0 keeps the sprite-14 ray and adds a sine scale wobble with a random 0.5 to 1.0
            // value on the child sprite transform.
            burst.SetMotion_None(0.2f, 0.3f);

            // juice : wobble it
            PT2.juicer.J_ScaleSineWobbleAdvanced(burst.sprite.transform, Vector3.one, 0.15f, 0.5f + 0.5f * Random.value, 1, 0, true, LeanTweenType.linear);

        } else if (burst_type == 1) {
            // sharp burst with no wobble
            burst.SetGraphic_Static(14, use_color , new Vector3(burst_sx, burst_sy, 1), 360f * UnityEngine.Random.value);
            // Type 1 keeps sprite 14 but calls SetMotion_TweenDirect(0) after SetMotion_None
            // instead of adding a wobble; type 2 does the same with sprite 16 and mode 1.
            burst.SetMotion_None(0.2f, 0.3f);
            burst.SetMotion_TweenDirect(0);

        } else if (burst_type == 2) {

            // another version : small to big flat bursts from the middle
            burst.SetGraphic_Static(16, use_color , new Vector3(burst_sx , burst_sy , 1) , 360f * UnityEngine.Random.value);
            burst.SetMotion_None(0.2f, 0.3f);
            burst.SetMotion_TweenDirect(1);
        }
    }
    /// <summary>
    /// Spawns num_particles fluff particles sized 0.8 to 1.0, tilted -60 to 60 degrees, launched
    /// with velocity in -2 to 2 on both axes and 1.3 to 1.8 in the lifetime slot.
    /// </summary>
    private void _FluffyParticles(int graphic_index, int num_particles, Vector3 location, Vector2 deviation)
    {
        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic debris_chip = ObjectPoolExtensions.Spawn(custom_particle_prefab, GL.M_GetLocationWithDevi(location, deviation));

            float particle_size = (0.8f + 0.2f * Random.value);

            debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
            debris_chip.SetGraphic_Static(graphic_index, Color.white, particle_size * Vector3.one, -60 + 120 * Random.value);
            debris_chip.SetMotion_Box2DPhysics(0, pm2d_wood_splinter, new Vector2(-2f + 4f * Random.value, -2f + 4f * Random.value), 1.3f + 0.5f * Random.value, 1, -0.2f, 0);
        }
    }

    /// <summary>
    /// Spawns a single spark along direction's angle at speed 3 to 5, 0.75 to 1.25 wide and
    /// stretched along x to 0.75 to 3.25 for intensity 0 or 2.75 to 3.75 for intensity 1; any other
    /// intensity throws before anything is spawned.
    /// </summary>
    private void _SingleSparkRay(int intensity, Vector3 location, Vector2 direction, string color = null)
    {

        // intensity 0 = weaker spark ray
        // intnesity 1 = heavy spark ray
        float vel_min;
        float vel_dev;
        float wid_min = 0.75f;
        float wid_dev = 0.5f;
        if (intensity == 0)
        {
            vel_min = 0.75f;
            vel_dev = 2.5f;
        }
        else if (intensity == 1)
        {
            vel_min = 2.75f;
            vel_dev = 1f;
        }
        else {
            throw new Exception("Unsupported 'type' for SingleSparkRay");
        }

        Color k = (color == null) ? Color.white : GL.C_HexToColor(color);
        CustomParticleLogic spark = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);
        float angle = GL.M_Vector2ToAngle(direction);
        spark.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
        // Random.value > 0.7 makes about 30% of sparks white instead of the requested colour.
        spark.SetGraphic_Animated(6, ((Random.value > 0.7f) ? Color.white : k), Vector3.one, 1f, angle);

        float spark_life = 0.175f + 0.075f * Random.value;
        Vector3 scale = new Vector3(vel_min + vel_dev * Random.value, wid_min + wid_dev * Random.value, 1f);
        // Start and end scale are the same vector, so the spark keeps its stretch for its 0.175 to
        // 0.25 s life; -Vector3.up goes in the slot where _DustCloudHelper passes its gravity
        // displacement.
        spark.SetMotion_CustomTweens((3f + 2f * Random.value) * GL.M_AngleToVector2(angle), spark_life, 0.1f, 0, scale, scale, 0f, -Vector3.up);

    }

    /// <summary>
    /// Spawns 2, 5 or 8 sparks for intensity 0, 1 or 2 and throws for anything else; intensity 2
    /// also changes the length range from 0.75 to 3.25 into 2.75 to 3.75.
    /// </summary>
    private void _SparkRayParticles(int intensity, Vector3 location, Vector2 direction, string color = null)
    {
        int num_particles = 0;

        // intensity 0 = weaker spark ray
        // intnesity 1 = heavy spark ray
        float vel_min = 0.75f;
        float vel_dev = 2.5f;
        float wid_min = 0.75f;
        float wid_dev = 0.5f;
        if (intensity == 0)
        {
            num_particles = 2;
        }
        else if (intensity == 1)
        {
            num_particles = 5;
        }
        else if (intensity == 2)
        {
            vel_min = 2.75f;
            vel_dev = 1f;
            num_particles = 8;
        }
        else
        {
            throw new Exception("Unsupported intensity level for SparkRayParticles");
        }

        Color k = (color == null) ? Color.white : GL.C_HexToColor(color);
        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic spark = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);

            float angle;
            // A zero direction scatters each spark at its own random angle; otherwise the sparks
            // alternate perpendicular to the direction, even indices at +90 degrees and odd at
            // -90, so 5 sparks put three on one side and two on the other.
            if (direction == Vector2.zero)
            {
                angle = 360 * Random.value;
            }
            else {
                angle = GL.M_Vector2ToAngle(direction);
                if (i % 2 == 0) {
                    angle += 90;
                } else {
                    angle -= 90;
                }
            }
            
            spark.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
            spark.SetGraphic_Animated(6, ((Random.value > 0.7f) ? Color.white : k), Vector3.one, 1f, angle);

            float spark_life = 0.175f + 0.075f * Random.value;
            Vector3 scale = new Vector3( vel_min + vel_dev * Random.value , wid_min + wid_dev * Random.value , 1f);
            spark.SetMotion_CustomTweens( (3f + 2f * Random.value) * GL.M_AngleToVector2(angle), spark_life, 0.1f, 0, scale, scale, 0f , -Vector3.up );
        }
    }

    /// <summary>
    /// Spawns num_particles sparklets from one point, each flung with x in -8 to 8 and y in -6 to
    /// 14 and living 0.2 to 0.4 s. J_BCFlashAdvanced then runs between the colour and white over
    /// the same lifetime that goes to the motion.
    /// </summary>
    private void _FallingSparklets(int num_particles, Vector3 location, string color = null) {
        Color k = (color == null) ? Color.white : GL.C_HexToColor(color);
        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic sparklet = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);

            float angle = 360 * Random.value;
            
            sparklet.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
            sparklet.SetGraphic_Static(13, Color.white, Vector3.one, angle);

            // velocity and direction
            float life_time = 0.2f + 0.2f * Random.value;
            Vector3 scale = 1.5f * Vector3.one;

            Vector2 dir = new Vector2(-8f + 16f * Random.value, -6f + 20f * Random.value);
            // No physics material is passed here, unlike the debris helpers, and the sixth motion
            // argument is 3 to 4.
            sparklet.SetMotion_Box2DPhysics(0 , null, dir , life_time, 0.1f, 3f + Random.value, 0f);
            PT2.juicer.J_BCFlashAdvanced(sparklet.sprite, false, k, Color.white, life_time , 2 , LeanTweenType.linear);

        }

    }

    /// <summary>
    /// Like the falling version, but sparklets start with only a horizontal speed of -1.5 to 1.5
    /// and live 1 to 1.4 s. Half the lifetime goes as the fifth motion argument, -0.5 to -1 as the
    /// sixth and true as a trailing flag, where the falling version passes 3 to 4 and no flag.
    /// </summary>
    private void _RisingSparklets(int num_particles, Vector3 location, string color = null)
    {
        Color k = (color == null) ? Color.white : GL.C_HexToColor(color);
        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic sparklet = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);

            float angle = 360 * Random.value;

            sparklet.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
            sparklet.SetGraphic_Static(13, Color.white, Vector3.one, angle);

            // velocity and direction
            float life_time = 1f + 0.4f * Random.value;
            Vector3 scale = 1.5f * Vector3.one;

            Vector2 dir = new Vector2(-1.5f + 3f * Random.value, 0);
            sparklet.SetMotion_Box2DPhysics(0 , null, dir , life_time, life_time / 2 , -0.5f - 0.5f * Random.value, 0, true);
            PT2.juicer.J_BCFlashAdvanced(sparklet.sprite, false, k, Color.white, life_time, 2, LeanTweenType.linear);
        }

    }

    /// <summary>
    /// Spawns num_particles droplets tinted by the colour (white when null), sized 0.8 to 1.2,
    /// flung with x in -8 to 8 and y in -6 to 14, with 0.6 to 1.1 in the lifetime slot.
    /// </summary>
    private void _LiquidParticlesHelper(int sprite_index, int num_particles, Vector3 location, Vector2 deviation, string color_string)
    {
        Color liquid_color = (color_string == null) ? Color.white : GL.C_HexToColor(color_string);

        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic splatter = ObjectPoolExtensions.Spawn(custom_particle_prefab, GL.M_GetLocationWithDevi(location, deviation));

            float particle_size = (0.8f + 0.4f * Random.value);
            splatter.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
            splatter.SetGraphic_Static(sprite_index, liquid_color, particle_size * Vector3.one , 360 * Random.value);
            splatter.SetMotion_Box2DPhysics(0, pm2d_wood_splinter, new Vector2( -8f + 16f * Random.value , -6f + 20f * Random.value ), 0.6f + 0.5f * Random.value, 1, 3, -45 + 90 * Random.value);
        }
    }

    /// <summary>
    /// One animated dust sprite. Intensity above 0 switches from sprite 1 with a 0.5 s life to
    /// sprite 2 with 0.75 s, and the second SetMotion_None value is 1.5 times the first either way.
    /// </summary>
    private void _AnimatedDustKickup(Vector3 location, int intensity , DIRECTION dir) {
        CustomParticleLogic dust = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);

        // x scale is 0.9 to 1.1, negated for LEFT so the image is mirrored; every other direction
        // keeps it positive.
        float x = 0.9f + 0.2f * UnityEngine.Random.value;
        x = (dir == DIRECTION.LEFT) ? -x : x;// if moving left , then flip image in the x
        Vector3 dust_scale = new Vector3(x, 1f, 1f);

        int sprite_num = 1;

        float particle_life_time = 0.5f;
        if (intensity > 0) {
            sprite_num = 2;
            particle_life_time = 0.75f;
        }

        dust.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
        dust.SetGraphic_Animated(sprite_num, Color.white, dust_scale , 1f , 0f);

        // velocity
        dust.SetMotion_None(particle_life_time, 1.5f * particle_life_time);
    }

    /// <summary>
    /// One animated splash whose sprite number is 10 plus intensity, so intensity 2 uses sprite 12.
    /// Intensity below 3 mirrors the sprite at random, while 3 and above mirror it only when dir is
    /// RIGHT.
    /// </summary>
    private void _AnimatedWaterSplash(Vector3 location, int intensity, DIRECTION dir, string splash_color_string) {

        CustomParticleLogic dust = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);

        float x = 0.9f + 0.2f * UnityEngine.Random.value;
        if (intensity < 3)
        {
            x = (UnityEngine.Random.value > 0.5f) ? -x : x;// randomly flip image in the x

        }
        else {
            x = (dir == DIRECTION.RIGHT) ? -x : x;// if moving right , then flip image in the x
        }

        Vector3 dust_scale = new Vector3(x, 1f, 1f);
        int sprite_num = 10;

        sprite_num += intensity;

        if (splash_color_string == null)
        {
            splash_color_string = WaterLogic.default_water_splash_color;
        }

        // Colour default, sort layer and sort order all come from WaterLogic; the order is two
        // above WaterLogic.effects_water_sort_num.
        dust.SetRenderProperties(GL.ConvertSortLayerNameToID(WaterLogic.effects_water_sort_layer), WaterLogic.effects_water_sort_num + 2, false);
        dust.SetGraphic_Animated(sprite_num, GL.C_HexToColor(splash_color_string), dust_scale, 1f, 0f);

        // velocity
        dust.SetMotion_None( 0.75f, 0 );

        // juice : wobble it
        PT2.juicer.J_ScaleSineWobbleAdvanced(dust.sprite_transform, Vector3.one, 0.5f, 0.15f, 2, 0, true, LeanTweenType.linear);
    }

    /// <summary>
    /// Spawns two animated sprites that share one random scale (0.85 to 1.15) and one random angle;
    /// the second gets angle + 180 and a shorter second SetMotion_None value (0.05 instead of 0.2).
    /// </summary>
    private void _DeathDustHelper(Vector3 location, int intensity)
    {

        CustomParticleLogic dust = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);
        Vector3 dust_scale = (0.85f + 0.3f * Random.value) * Vector3.one;
        float angle = 360f * Random.value;

        float particle_life_time = 0.769f;
        dust.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
        dust.SetGraphic_Animated(7, Color.white, dust_scale, angle, 1f);

        // velocity
        dust.SetMotion_None( particle_life_time, 0.2f );

        // SECOND DUST CLOUD PARTICLE
        dust = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);
        dust.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);
        dust.SetGraphic_Animated(7, Color.white, dust_scale, 1f , angle + 180);

        // velocity
        dust.SetMotion_None( particle_life_time, 0.05f );

    }

    /// <summary>
    /// Spawns num_particles static cloud puffs (sprites 10 to 12), each growing while it travels,
    /// rotates and takes a tint near string_color within color_variance. move_pattern 0 gives each
    /// puff its own vector from GL.M_GetRandomVec2(max_travel_distance, false); any other value
    /// spreads the puffs over directions evenly spaced from one random angle, scaled by
    /// max_travel_distance. Example: 7 puffs with move_pattern 1 are 360 / 7 ≈ 51.4 degrees apart.
    /// </summary>
    private void _DustCloudHelper(Vector3 location, int num_particles, int main_sort_layer, float max_travel_distance, float min_duration, float max_duration, float min_rotation, float add_on_rotation, Vector3 gravity_displacement, string string_color, float color_variance = 0.025f, int move_pattern = 0 , int start_sort_layer_num = 1 , string lerp_end_color = null)
    {

        // we just mod these number_of_particles for now, in case we want higher sort_layer offsets for the cloud
        int inc_sort_layer_num = start_sort_layer_num;
        // Durations fall between min_duration and max_duration; 1.2 and 1.85 give 1.2 to 1.85 s.
        float dur_dev = max_duration - min_duration;

        Color string_col = GL.C_HexToColor(string_color);
        float move_angle = 360f * UnityEngine.Random.value;
        for (int i = 0; i < num_particles; i++)
        {
            // The sort order starts one above start_sort_layer_num and rises by one per puff, so
            // later puffs get higher orders, and separate calls can be kept apart by choosing
            // distant starting orders, as BOMB_BLAST does.
            inc_sort_layer_num = inc_sort_layer_num + 1;
            CustomParticleLogic cloud = ObjectPoolExtensions.Spawn(custom_particle_prefab , location);

            // timing
            float duration = min_duration + dur_dev * UnityEngine.Random.value;

            // angle change
            float delta_angle = min_rotation + add_on_rotation * UnityEngine.Random.value;
            // The rotation magnitude runs from min_rotation to min_rotation + add_on_rotation,
            // e.g. 150 to 450 degrees, in either direction.
            if (UnityEngine.Random.value > 0.5)
            {
                delta_angle = -delta_angle;
            }

            // distance traveled
            Vector2 travel_dist;
            if (move_pattern == 0)
            {
                travel_dist = GL.M_GetRandomVec2(max_travel_distance, false);
            }
            else {
                // The division by num_particles only happens inside the loop, so a count of 0
                // spawns nothing and never divides.
                travel_dist = max_travel_distance * GL.M_AngleToVector2( move_angle + ( 360f / num_particles) * i );
            }

            // scale
            Vector3 start_scale = 0.5f * (0.3f + 0.3f * Random.value) * Vector3.one;
            // Start scale is 0.5 × (0.3 to 0.6) = 0.15 to 0.3, and end scale is 0.6 × (0.85 to
            // 1.25) = 0.51 to 0.75, so every puff at least grows.
            Vector3 end_scale = 0.6f * (0.85f + 0.4f * Random.value) * Vector3.one;

            // color
            Color use_col = GL.C_GetNearbyColor( string_col , color_variance , 1f);

            cloud.SetGraphic_Static(10 + UnityEngine.Random.Range(0, 3), use_col, start_scale , 360f * UnityEngine.Random.value);

            cloud.SetRenderProperties( main_sort_layer , inc_sort_layer_num , true);

            // Half the duration goes in the slot that _Pho1_DustCloudHelper labels fade time.
            cloud.SetMotion_CustomTweens(travel_dist, duration, duration / 2, (UnityEngine.Random.value > 0.5f) ? delta_angle : -delta_angle, start_scale, end_scale, 0.1f * UnityEngine.Random.value, gravity_displacement , 1);

            // Only ON_FIRE passes lerp_end_color; the lerp starts from the puff's already varied
            // colour at point 0.25.
            if (lerp_end_color != null) {
                cloud.SetColorLerp(use_col, GL.C_HexToColor(lerp_end_color), 0.25f);
            }
        }

    }

    /// <summary>
    /// Spawns one after-image of sprite 18 or 19, for type 0 or 1, at 1.1 scale: unmirrored when
    /// facing LEFT and built from GL.flipped_x otherwise. It is held in place for 0.2 s while
    /// J_BCFlashAdvanced runs between the given colour (white when null) and white. Any other type
    /// throws.
    /// </summary>
    private void _CreateAfterImage(Vector3 position , int after_img_type , DIRECTION after_img_facing , string color_string) {
        CustomParticleLogic after_img = ObjectPoolExtensions.Spawn(custom_particle_prefab, position);

        Color end_color;
        float life_time = 0.2f;

        // handling the after image scale
        Vector3 scale;
        if (after_img_facing == DIRECTION.LEFT)
        {
            scale = 1.1f * Vector3.one;

        }
        else {
            scale = 1.1f * GL.flipped_x;
        }

        if (color_string == null)
        {
            color_string = "ffffff";
        }


        switch (after_img_type) {

            case 0:
            case 1:
                end_color = GL.C_HexToColor( color_string );
                life_time = 0.2f;

                after_img.SetGraphic_Static(18 + after_img_type , Color.white , scale , 0f );
                after_img.SetRenderProperties(GL.sort_layer_fg_effects, 10, false);
                after_img.SetMotion_CustomTweens(Vector3.zero, life_time, 0.2f, 0f, scale, scale, 0f, Vector3.zero);

                // we want the color to lerp between the dif. colors, I think that is the best option
                PT2.juicer.J_BCFlashAdvanced(after_img.sprite, false, end_color, Color.white, life_time, 3 , LeanTweenType.linear);
                break;

            default:
                throw new Exception("Unimplemented 'AFTER_IMAGE' type requested! Culprit : " + after_img_type);
        }

    }

    /// <summary>
    /// Spawns one flat particle of sprite 9 and gives it a behaviour by type. Type 0 moves by
    /// Vector3.up and flashes, 1 slides 3 units sideways without flashing, 2 and 3 start exactly at
    /// position and move by deviation, with only 2 flashing, 4 starts clear and moves by a random
    /// vector, and 5 moves by 4 × Vector3.down while fading in from clear. Any other type throws.
    /// </summary>
    private void _CreateLingeringParticles(
        Vector3 position, 
        int linger_particle_type ,
        Vector2 deviation , 
        DIRECTION dir,
        string color_string
        )
    {
        // Each axis lands within ±deviation of position with z forced to 0; position (10, 5) with
        // deviation (1, 2) spawns within x 9 to 11 and y 3 to 7.
        Vector3 spawn_pos = new Vector3(position.x - deviation.x + 2 * deviation.x * UnityEngine.Random.value, position.y - deviation.y + 2 * deviation.y * UnityEngine.Random.value, 0);
        CustomParticleLogic debris_chip = ObjectPoolExtensions.Spawn(custom_particle_prefab, spawn_pos);

        switch (linger_particle_type) {

            case 0: // stationary, flat lingering particle
                if (color_string == null) {
                    color_string = "ffffff";
                }

                

                // a normal flat bit
                Color end_color;

                end_color = GL.C_HexToColor(color_string);
                float life_time = 0.5f;
                Vector3 scale = 0.75f * Vector3.one;
                debris_chip.SetGraphic_Static(9, end_color, scale, 0f);
                debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 10, false);
                // Type 0 keeps the same scale at start and end and flashes four times as often as
                // the after-image (4 instead of 3 in the same slot).
                debris_chip.SetMotion_CustomTweens(Vector3.up, life_time, 0.2f, 0f, scale, scale, 0f, Vector3.zero);
                PT2.juicer.J_BCFlashAdvanced(debris_chip.sprite, false, end_color, Color.white, life_time, 4, LeanTweenType.linear);

                break;
            
            case 1: // moves backwards
                if (color_string == null)
                {
                    color_string = "ffffff";
                }

                

                // a normal flat bit
                Color end_color1;

                end_color1 = GL.C_HexToColor(color_string);
                float life_time1 = 0.25f;
                Vector3 scale1 = (0.75f + 0.25f * UnityEngine.Random.value) * Vector3.one;
                debris_chip.SetGraphic_Static(9, end_color1, scale1, 0f);
                debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 10, false);
                // RIGHT moves +3 on x; every other direction, UP and DOWN included, moves -3.
                debris_chip.SetMotion_CustomTweens(dir == DIRECTION.RIGHT ? new Vector3(3f, 0, 0) : new Vector3(-3f, 0, 0)    , life_time1, 0.2f, 0f, scale1, scale1, 0f, Vector3.zero);

                // not flashing in this case ..

                break;

            case 2:
            case 3:
                // Types 2 and 3 drop the random spread and start exactly at position, because
                // deviation is reused below as the movement vector.
                debris_chip._transform.position = position;
                if (color_string == null)
                {
                    color_string = "ffffff";
                }



                // a normal flat bit
                Color end_color2;

                end_color2 = GL.C_HexToColor(color_string);
                float life_time2 = 0.5f;
                Vector3 scale2 = 0.75f * Vector3.one;
                debris_chip.SetGraphic_Static(9, end_color2, scale2, 0f);
                debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 10, false);
                debris_chip.SetMotion_CustomTweens( deviation , life_time2, 0.2f, 0f, scale2, scale2, 0f, Vector3.zero);

                if (linger_particle_type == 2) {
                    PT2.juicer.J_BCFlashAdvanced(debris_chip.sprite, false, end_color2, Color.white, life_time2, 4, LeanTweenType.linear);
                }

                break;
            
            // converging particles
            case 4:

                if (color_string == null)
                {
                    color_string = "ffffff";
                }



                // a normal flat bit

                Color end_color3;

                // Type 4 lives 2.5 to 3 s at scale 0.75 to 1.25, and its movement and last
                // argument are two separately drawn random vectors of length-parameter 0.5 to
                // 0.75.
                end_color3 = GL.C_HexToColor(color_string);
                float life_time3 = 2.5f + 0.5f * Random.value;
                Vector3 scale3 = (0.75f + 0.5f * Random.value) * Vector3.one;
                debris_chip.SetGraphic_Static(9, end_color3, scale3, 0f);
                debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 10, false);
                debris_chip.SetMotion_CustomTweens( GL.M_GetRandomVec3(0.5f + 0.25f * Random.value , false) , life_time3, 0.5f, 0f, scale3, scale3, 0f, GL.M_GetRandomVec3(0.5f + 0.25f * Random.value , false));
                // The particle starts from Color.clear and lerps toward its colour from point 0,
                // so it fades in rather than flashing.
                debris_chip.SetColorLerp(Color.clear, end_color3, 0f);

                break;

            // falling particles
            case 5:
                if (color_string == null) {
                    color_string = "ffffff";
                }

                Color end_color4;

                end_color4 = GL.C_HexToColor(color_string);
                float life_time4 = 2.5f + 0.5f * Random.value;
                Vector3 scale4 = (0.75f + 0.5f * Random.value) * Vector3.one;
                debris_chip.SetGraphic_Static(9, end_color4, scale4, 0f);
                debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 10, false);
                // Type 5 shares type 4's lifetime, scale and fade-in but moves by a fixed 4 ×
                // Vector3.down.
                debris_chip.SetMotion_CustomTweens(4f * Vector3.down, life_time4, 0.5f, 0f, scale4, scale4, 0f, GL.M_GetRandomVec3(0.5f + 0.25f * Random.value, false));
                debris_chip.SetColorLerp(Color.clear, end_color4, 0f);
                break;

            default:
                throw new Exception("Unrecognized 'LINGERING_PARTILE' type: " + linger_particle_type);

        }
    }

    /// <summary>
    /// Spawns a preset cloud. type picks the count, lifetime, fade time, travel limit and direction
    /// mode, and the loop spawns the particles on consecutive sort orders. use_pho2_graphics
    /// selects static rotating smoke sprites 10 to 12; otherwise animated sprite 8 is used at 0,
    /// 90, 180 or 270 degrees. deviation is read as the x and y scale, and each particle finally
    /// lerps from string_color to end_color, which stays white except for type 7.
    /// </summary>
    private void _Pho1_DustCloudHelper(
        bool use_pho2_graphics , 
        Vector3 location, 
        int type, 
        Vector2 deviation, 
        string string_color = null, 
        DIRECTION dir = DIRECTION.UP)
    {
        if (string_color == null)
        {
            // A null colour gets a fixed default hex string before any branch reads it.
            string_color = "d4af86";
        }


        // lasting dust effect (from direction)
        // lasting dust effect (all directions)


        // for diff types, alter :
        // 1. # of particles
        // 2. life time (+ dev)
        // 3. distance traveled (+ dev)
        // 4. color
        // 5. variance (for string color)
        // 6. colorevent (lerps to another point)

        Vector3 scale = new Vector3(deviation.x, deviation.y, 1f); // for animated, sprite uses animated scale, for static, uses particle scale

        int num_particles; // # of particles
        float life_time; // life time (+ dev)
        float fade_time; // passed on to the motion tweens
        float travel_distance; // distance traveled
        bool is_movement_random; // true = random move, false = move direction
        // Random base angle that the directional types keep unless they overwrite it; type 0 uses
        // it as the start of an even spread, placing its 3 particles 120 degrees apart.
        float movement_angle = Random.value * 360; // movement direction
        // Incremented before each spawn, so particles start at order 2, or at 31 for type 4, which
        // raises the base to 30.
        int sort_layer_offset = 1;
        float animation_speed = 1f;

        Color end_color = Color.white;
        // With these defaults the final lerp runs from string_color to white at point 0.5; only
        // types 4 and 7 change them.
        float standard_lerp_pt = 0.5f;

        Vector2 movement;
        int end_tween = 0;
        switch (type) {
            case -2:
                num_particles = 1;
                life_time = 0.75f;
                if (use_pho2_graphics)
                {
                    fade_time = 0.2f;
                }
                else {
                    fade_time = 0.5f;
                }

                travel_distance = 1;
                is_movement_random = false;
                // Types -2 and -1 map dir to a fixed angle (UP 90, LEFT 180, RIGHT 0, DOWN 270,
                // LEFT_N_RIGHT random); any other dir sets travel_distance to 0, and the clamp
                // below then leaves the single particle in place.
                if (dir == DIRECTION.UP) {
                    movement_angle = 90;
                } else if (dir == DIRECTION.LEFT) {
                    movement_angle = 180;
                } else if (dir == DIRECTION.RIGHT) {
                    movement_angle = 0;
                } else if (dir == DIRECTION.DOWN) {
                    movement_angle = 270;
                } else if (dir == DIRECTION.LEFT_N_RIGHT) {
                    movement_angle = 360 * Random.value;
                } else {
                    travel_distance = 0f;
                }
                break;
            // Type -1 repeats type -2 with longer fade times, 1.2 or 1.5 instead of 0.2 or 0.5.
            case -1:
                num_particles = 1;
                life_time = 0.75f;
                if (use_pho2_graphics)
                {
                    fade_time = 1.2f;
                }
                else
                {
                    fade_time = 1.5f;
                }

                travel_distance = 1;
                is_movement_random = false;
                if (dir == DIRECTION.UP)
                {
                    movement_angle = 90f;
                }
                else if (dir == DIRECTION.LEFT)
                {
                    movement_angle = 180;
                }
                else if (dir == DIRECTION.RIGHT)
                {
                    movement_angle = 0;
                }
                else if (dir == DIRECTION.DOWN)
                {
                    movement_angle = 270f;
                }
                else if (dir == DIRECTION.LEFT_N_RIGHT)
                {
                    movement_angle = 360 * Random.value;
                }
                else
                {
                    travel_distance = 0f;
                }
                break;
            case 0:
                num_particles = 3;
                life_time = 1f + 0.5f * Random.value;
                fade_time = 0.75f;
                travel_distance = 1;
                is_movement_random = false;
                break;
            // Types 1 and 2 send each of their 3 to 6 particles in a random direction, where type
            // 0 spreads its three evenly.
            case 1:
                num_particles = Random.value > 0.5f ? 3 : 4;
                life_time = 1f + 0.5f * Random.value;
                fade_time = 0.75f;
                travel_distance = 2f;
                is_movement_random = true;
                break;
            case 2:
                num_particles = Random.value > 0.5f ? 6 : 5;
                life_time = 1f + 0.5f * Random.value;
                fade_time = 0.75f;
                travel_distance = 2.5f;

                is_movement_random = true;
                break;
            // Type 4 is a quick burst: 8 particles at orders 31 to 38, animation at 2.5 times
            // speed, 0.35 s life with a 0.05 fade, and a lerp point of 1.
            case 4:

                sort_layer_offset = 30;
                animation_speed = 2.5f;
                num_particles = 8;
                life_time = 0.35f;
                fade_time = 0.05f;
                travel_distance = 1.125f;
                is_movement_random = true;

                standard_lerp_pt = 1f;

                break;

            case 5:
                num_particles = (Random.value > 0.5f) ? 7 : 8;
                life_time = 1.5f + 0.5f * Random.value;
                fade_time = 0.5f;
                travel_distance = 2.0f;
                is_movement_random = true;
                // Types 5 and 6 are the only ones that pass end_tween 1 as the last
                // SetMotion_CustomTweens argument.
                end_tween = 1;
                break;
            case 6:
                num_particles = 4;
                life_time = 1f + 0.5f * Random.value;
                fade_time = 0.5f;
                travel_distance = 0.75f;
                is_movement_random = true;
                end_tween = 1;
                break;
            // Type 7 moves one particle up to 3 units at 75 to 105 degrees with half-speed
            // animation and lerps toward a fixed end colour from point 0.
            case 7:
                num_particles = 1;
                life_time = 1.5f;
                if (use_pho2_graphics)
                {
                    fade_time = 1.2f;
                }
                else
                {
                    fade_time = 1.5f;
                }
                animation_speed = 0.5f;
                travel_distance = 3f;
                is_movement_random = false;
                movement_angle = 75 + (30 * Random.value);
                end_color = GL.C_HexToColor("1b1464");
                standard_lerp_pt = 0;

                


                // cloud that moves upwards
                break;
            case 8:
                animation_speed = 3f;
                num_particles = 1;
                life_time = 1f;
                if (use_pho2_graphics)
                {
                    fade_time = 1.2f;
                }
                else
                {
                    fade_time = 1.5f;
                }

                travel_distance = 0.5f;
                is_movement_random = false;
                movement_angle = 75 + (30 * Random.value);
                break;
            // Type 9 uses a 10.75 s lifetime and a travel limit of 10 units.
            case 9:
                animation_speed = 3f;
                num_particles = 1;
                life_time = 10.75f;
                if (use_pho2_graphics)
                {
                    fade_time = 1.2f;
                }
                else
                {
                    fade_time = 1.5f;
                }

                is_movement_random = false;
                movement_angle = 75 + (30 * Random.value);
                travel_distance = 10f;
                break;

            // Type 3 has no case, so it throws here along with any value outside -2 to 9.
            default:
                throw new Exception("Unknown P1_CLOUD particle effect requested! Type #" + type);

        }

        for (int i = 0; i < num_particles; i++)
        {
            sort_layer_offset = sort_layer_offset + 1;
            CustomParticleLogic cloud = ObjectPoolExtensions.Spawn(custom_particle_prefab, location);

            // Both branches scale a direction by 5 and clamp it with Vector2.ClampMagnitude, so
            // the movement never exceeds travel_distance; the directional branch spreads particles
            // 360 / num_particles degrees apart from movement_angle.
            if (is_movement_random)
            {
                movement = Vector2.ClampMagnitude(5 * GL.M_GetRandomVec2(1, false), travel_distance);
            }
            else {
                movement = Vector2.ClampMagnitude(5 * GL.M_AngleToVector2((i) * (360f / num_particles) + movement_angle), travel_distance);
            }

            if (use_pho2_graphics)
            {
                // The static smoke uses 0.35 times the scale, grows from a tenth of that, and
                // turns 180 degrees, or -180 when dir is LEFT; its lifetime varies from 0.85 to
                // 1.15 times life_time.
                Vector3 smoke_scale = 0.35f * scale;
                cloud.SetGraphic_Static(10 + UnityEngine.Random.Range(0, 3), Color.white, smoke_scale , 360 * Random.value );
                cloud.SetRenderProperties(GL.sort_layer_fg_effects, sort_layer_offset , true);

                float delta_angle_dir = (dir == DIRECTION.LEFT) ? -180 : 180;

                cloud.SetMotion_CustomTweens(movement, life_time * (0.85f + 0.3f * Random.value), fade_time, delta_angle_dir, 0.1f * smoke_scale, smoke_scale, 0f, (0.5f + 0.5f * Random.value) * Vector3.up , end_tween);
            }
            else { 
                // The animated cloud keeps the full scale and runs at animation_speed;
                // Random.Range(0, 4) yields 0 to 3, giving a start rotation of 0, 90, 180 or 270
                // degrees.
                cloud.SetGraphic_Animated(8, Color.white, scale, animation_speed, UnityEngine.Random.Range(0, 4) * 90f );
                cloud.SetRenderProperties(GL.sort_layer_fg_effects, sort_layer_offset, true);
                cloud.SetMotion_CustomTweens(movement, life_time * (0.85f + 0.3f * Random.value), fade_time, 0f, scale, scale, 0.1f * Random.value, (0.5f + 0.5f * Random.value) * Vector3.up , end_tween);
            }


            // color
            //change colors if needed
            cloud.SetColorLerp(GL.C_HexToColor(string_color), end_color, standard_lerp_pt);
        }
    }

    /// <summary>
    /// Spawns num_particles bits of one sprite and colour, launched upward with x in -8 to 8 and y
    /// in 3 to 18, with 2 to 2.5 in the lifetime slot.
    /// </summary>
    private void _ColorBits( int sprite_index , int num_particles, Vector3 location, Vector2 deviation, string color_string , bool x_small )
    {
        Color color = GL.C_HexToColor(color_string);

        for (int i = 0; i < num_particles; i++)
        {
            CustomParticleLogic debris_chip = ObjectPoolExtensions.Spawn(custom_particle_prefab, GL.M_GetLocationWithDevi(location, deviation));
            debris_chip.SetRenderProperties(GL.sort_layer_fg_effects, 1, false);

            float par_size;
            int size_profile;
            // x_small keeps bits at 0.5 to 0.75 with size profile 0; otherwise size is 0.5 to 1.5,
            // and bits larger than 1 switch to size profile 1, e.g. 1.2 gives profile 1 and 0.9
            // gives profile 0.
            if (x_small)
            {
                par_size = 0.5f + 0.25f * Random.value;
                size_profile = 0;
            }
            else {
                par_size = 0.5f + Random.value;
                size_profile = par_size > 1 ? 1 : 0;
            }
            debris_chip.SetGraphic_Static(sprite_index, color, par_size * Vector3.one, 360 * Random.value) ;
            debris_chip.SetMotion_Box2DPhysics(size_profile, pm2d_wood_splinter, new Vector2( -8f + 16f * Random.value , 3f + 15f * Random.value), 2f + 0.5f * Random.value, 1, 4, -45 + 90 * Random.value , false);
        }
    }



    /// <summary>
    /// Line effects that GenerateClineParticles draws between two points.
    /// </summary>
    public enum CLINE_PART {


        LIGHTNING ,
        
        P1_WARP_EFFECT,

        WEB,
        
        // mario bros style web connections
    };
    public void GenerateClineParticles(CLINE_PART particle_type, Vector3 position1, Vector3 position2) {
        switch (particle_type) {

            case CLINE_PART.LIGHTNING:
                _DrawLightningLine(position1, position2);
                break;
            case CLINE_PART.P1_WARP_EFFECT:
                _DrawWarpLine(position1, position2);
                break;
        }
    }

    /// <summary>
    /// Initializes the emitter in the current slot and advances the index with wrap-around, so
    /// emitters are reused in rotation: with 5 slots the sixth call reinitializes slot 0 whatever
    /// it was doing. Names are not checked for duplicates.
    /// </summary>
    public void CreateNewParticleEmitter(ParticleEmitterLogic.EMISSION_TYPE emission_type, string particle_emitter_name, string target , float x_position, float y_position, float width, float height, float particles_per_sec , float particles_per_tile_per_sec , int start_num_of_particles , bool start_paused) {
        particle_emitters[_particle_emitter_index].Initialize(emission_type, particle_emitter_name, target, x_position, y_position, width, height, particles_per_sec, particles_per_tile_per_sec , start_num_of_particles , start_paused);
        
        _particle_emitter_index = _particle_emitter_index + 1;
        if ( _particle_emitter_index >= particle_emitters.Length) {
            _particle_emitter_index = 0;
        }
    }

    /// <summary>
    /// Clears every slot and restarts the rotation, so the next CreateNewParticleEmitter call fills
    /// slot 0.
    /// </summary>
    public void ClearAllEmitters() {
        for (int i = 0; i < particle_emitters.Length; i++) {
            particle_emitters[i].Clear();
        }

        _particle_emitter_index = 0;
    }

    /// <summary>
    /// Sends cmd to every emitter whose emitter_name equals the given name, so duplicates all
    /// receive it and an unmatched name does nothing.
    /// </summary>
    public void SendParticleEmitterNewCmd(string particle_emitter_name , string cmd) {
        for (int i = 0; i < particle_emitters.Length; i++) {
            if (particle_emitters[i].emitter_name == particle_emitter_name) {
                particle_emitters[i].ProcessCommand(cmd);
            }
        }
    }
}
