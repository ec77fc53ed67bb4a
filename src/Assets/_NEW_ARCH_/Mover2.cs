// Ray-cast platformer mover of Gale, enemies and NPCs (same template as LiftableMover).
using System;
using UnityEngine;

public class Mover2 : MonoBehaviour {

    public enum MOVER_COLLISION_RULE {
        TEAM_FRIENDLY,
        TEAM_NPC,
        TEAM_ENEMY,
        TEAM_ENEMY_GHOST,
        TEAM_ENEMY_GROUND_ONLY,
        TEAM_ENEMY_GROUND_OWP_ONLY,
        TEAM_ENEMY_NO_LIFTABLE,
    }

    public CollisionInfo collision_info;
    public RaycastOrigins raycast_origins;

    public void SetCollisionRule(MOVER_COLLISION_RULE rule) { throw new NotImplementedException("step 6"); }

    public void ModifyCollisionRule(int mask, bool include) { throw new NotImplementedException("step 6"); }

    public Vector3 Move(Vector3 velocity) { throw new NotImplementedException("step 6"); }

    public Vector3 OutsideForceMove(Vector3 velocity) { throw new NotImplementedException("step 6"); }

    public float DistanceToGround(float distance_to_scan = 2) { throw new NotImplementedException("step 6"); }

    public Vector2 GaleScanSlopeAngles() { throw new NotImplementedException("step 6"); }

    public bool PerformLedgeDrop(float scan_distance, bool check_only = false) { throw new NotImplementedException("step 6"); }

    public struct CollisionInfo {
        public bool above, below;
        public float slope_angle;
        public Vector3 velocity_old;
        public bool standing_on_liftable;
    }

    public struct RaycastOrigins {
        public Vector2 top_left, top_right;
        public Vector2 bottom_left, bottom_right;
    }
}
