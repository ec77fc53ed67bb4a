/*
 * Emits ambient particles such as pollen or snow at a steady rate over an area, optionally
 * following a named transform. Awake leaves the component disabled, so nothing emits until
 * Initialize or a "start" command enables it. Update adds up frame time and emits one particle per
 * flow interval. Clear stops emission and reports the highest particle count seen.
 */
using UnityEngine;

public class ParticleEmitterLogic : MonoBehaviour
{
    public enum EMISSION_TYPE 
    {
        NONE,

        FOREST_POLLEN,
        LIGHT_SNOW,
    }

    // VARIABLES

    public string emitter_name;

    EMISSION_TYPE _emission_type;
    Transform _transform;

    string _target_name;
    Transform _target;

    float _emit_range_width;
    float _emit_range_height;
    float _wait_time;
    float _particle_flow_rate;
    ParticleGenerator.C_PART _custom_particle;
    int _intensity;
    Vector2 _deviation;
    DIRECTION _direction;
    string _color;
    /// <summary>
    /// Shared by every emitter; tracks the peak value of CustomParticleLogic.PARTICLE_COUNTER until
    /// Clear reports and zeroes it.
    /// </summary>
    static int DEBUG_COUNT_PARTICLES = 0;

 
    // FUNCTIONS

    void Awake() {
        _transform = this.transform;
        this.enabled = false;
    }

    public void Initialize(EMISSION_TYPE emission_type, string particle_emitter_name, string target_name, float x_coord, float y_coord, float width, float height,
    float particles_per_sec, float particles_per_tile_per_sec, int start_num_of_particles, bool start_paused) {
        _emission_type = emission_type;
        emitter_name = particle_emitter_name;
        _target_name = target_name;

        if (_target_name != null) {
            // The target is looked up 0.1 s later, so the map can be filled before the lookup
            // runs.
            LeanTween.delayedCall(0.1f, _ResolveTargetName);
        }

        // At this point _target is usually still null, unless it is left over from earlier use, so
        // the given coordinates are used.
        _transform.position = _target == null ? new Vector3(x_coord, y_coord, 0) : _target.position;
        _emit_range_width = width;
        _emit_range_height = height;

        // A per-tile rate overrides the flat rate; for example, a 4 by 3 area at 0.5 per tile
        // gives 6 per second.
        if (particles_per_tile_per_sec != 0) {
            float tile_count = width * height;
            particles_per_sec = tile_count * particles_per_tile_per_sec;
        }

        // Seconds between particles; 6 per second gives about 0.167. A rate of zero gives an
        // infinite interval, so nothing is emitted.
        _particle_flow_rate = 1 / particles_per_sec;

        switch (emission_type) {
            case EMISSION_TYPE.FOREST_POLLEN:
            case EMISSION_TYPE.LIGHT_SNOW:
            _custom_particle = ParticleGenerator.C_PART.LINGERING_PARTICLE;
            // Half the area on each axis, centred on the emitter.
            _deviation = new Vector2(_emit_range_width / 2, _emit_range_height / 2);
            _direction = DIRECTION.NONE;
            _custom_particle = ParticleGenerator.C_PART.LINGERING_PARTICLE;
            _deviation = new Vector2(_emit_range_width / 2, _emit_range_height / 2);
            _direction = DIRECTION.NONE;

            if (emission_type == EMISSION_TYPE.FOREST_POLLEN) {
                _intensity = 4;
                _color = "fff799";
            }
            else {
                _intensity = 5;
                _color = "ffffff";
            }

            break;
        }

        for (int n = 0; n < start_num_of_particles; n++) {
            PT2.p_g.GenerateCustomParticles(_custom_particle, _transform.position, _intensity, _deviation, _direction, _color, true);
        }

        // Preloads the timer with 100 intervals. The loop cap in Update then emits six particles
        // on the first enabled frame.
        _wait_time = _particle_flow_rate * 100;

        if (start_paused == false) {
            this.enabled = true;
        }
    }


    public void ProcessCommand(string command) {
        if (command == "start") {
            this.enabled = true;
        }

        else if (command == "stop") {
            this.enabled = false;
        }
    }


    void _ResolveTargetName() {
        if (_target_name == null) {
            return;
        }

        // Indexing the map throws if the name is missing.
        _target = PT2.director.name_transform_map[_target_name];
    }


    void Update() {
        _wait_time += Time.deltaTime;
        if (_wait_time >= _particle_flow_rate) {
            if (_target != null) {
                _transform.position = _target.position;
            }

            int count = 0;

            while (_wait_time >= _particle_flow_rate) {
                _wait_time -= _particle_flow_rate;
                PT2.p_g.GenerateCustomParticles(_custom_particle, _transform.position, _intensity, _deviation, _direction, _color, true);
                count++;
                // After the sixth particle in one frame, the backlog is dropped so a long frame
                // cannot cause a large burst.
                if (count > 5) {
                    _wait_time = 0;
                }
            }


            if (CustomParticleLogic.PARTICLE_COUNTER > DEBUG_COUNT_PARTICLES) {
                DEBUG_COUNT_PARTICLES = CustomParticleLogic.PARTICLE_COUNTER;
            }
        }
    }


    public void Clear() {
        this.enabled = false;
        _target = null;
        _target_name = null;

        // Reports the peak only if one was recorded, then resets it for the next use.
        if (DEBUG_COUNT_PARTICLES != 0) {
            DebugTexter.Inform("Particle Emitters Reached: " + DEBUG_COUNT_PARTICLES, GL.pink_color, false, false, -1f, 0);
            DEBUG_COUNT_PARTICLES = 0;
        }
    }
}
