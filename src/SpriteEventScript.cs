using UnityEngine;

//NOTE: This script is relatively useless, I would bet that we could take an event line straight from the animation and just queue that to the PT2's event queue automatically.

public class SpriteEventScript : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before any animation event fires; SpiderLogic sets itself in Awake.
    /// </summary>
    public IMessageInterface client;
    public const int ANIM_START_ATTACK = 0, ANIM_ACTIVE_ATTACK = 1, ANIM_END_ATTACK = 2;

    public void SendAnimEvent(int event_id)
    {
        client.InformEvent(event_id);
    }
}
