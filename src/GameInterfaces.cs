// The game's shared interfaces, with the members called through them (their implementers already have them).
using UnityEngine;

public interface IOwnHurtbox
{
    /// <summary>
    /// Returns a bool to the caller, while the hitbox side's InformAttackResult returns nothing.
    /// </summary>
    bool ReceiveAttackResult(Hurtbox.AttackResult attack_result);
}

public interface IOwnHitbox
{
    /// <summary>
    /// Receives the same Hurtbox.AttackResult type that ReceiveAttackResult takes on the hurtbox
    /// side.
    /// </summary>
    void InformAttackResult(Hurtbox.AttackResult attack_result);
}

public interface IMessageInterface
{
    void InformEvent(int event_id);
    void InformStringEvent(string message);
}

public interface IGaleJumpable
{
    /// <summary>
    /// velocity is passed by ref, so an implementer can rewrite the caller's velocity in place as
    /// well as returning a reaction.
    /// </summary>
    GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity);
}

public interface IPuzzleElement
{
    void Activate(PUZZLE_MSG new_message);
}

public interface IGaleScript
{
    Transform GetTransform();
    GameObject GetGaleObject(GALE_OBJ_REQ gale_obj_request);
    LiftableMover GetLiftableMover();
    /// <summary>
    /// level is optional and is 0f when the caller leaves it out.
    /// </summary>
    void SendGaleCommand(GALE_CMD gale_cmd, float level = 0f);
    bool QueryStatus(GALE_QUERY_STATUS query);
    float QueryFloat(GALE_QUERY_FLOAT query);
    void ApplyGaleUpgrade(GaleInteracter.STAT_UPGRADE upgrade_type);
    void ChangePalette(GALE_PALETTE_PART palette_part, int configuration);
    void TIDAL_PerformAction(int item_tool_id, int data_index, string action, int tool_level, int item_graphic_index, float time_to_perform, string item_properties, string item_effects);
    void DebugCommand(int debug_cmd);
}

public interface IScriptAction
{
    ScriptActionStatus GetStatus();
    void ExecuteLastInstruction();
    GameObject Get_SA_GameObject();
    IScriptActionMoveable Get_SA_Subject();
    void RecycleMe();
}

public interface IScriptActionMoveable
{
    /// <summary>
    /// anim_speed is optional and is 1f when the caller leaves it out.
    /// </summary>
    void SA_Animate(string anim_string, float anim_speed = 1f);
    void SA_SetFacing(FACING_BEHAVIOR facing);
    Transform SA_GetTransform();
    void SA_SubmitToDirectorControl(bool submitting);
    void SA_Move(Vector3 displacement);
    void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy);
    Vector3 SA_GetSpeed();
    bool SA_Query(ScriptActionQuery query);
}
