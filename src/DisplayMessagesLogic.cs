/*
 * Shows short coloured text messages in a stack that holds up to MAX_MSG_NODES at once. The nodes
 * form a ring: Awake clones the inspector-assigned first node. DisplayMessage fills the node at
 * _curr_msg_index, slides it in from the right one MSG_NODE_DY below the previous message, and
 * records its start time in _expiration_timers. _DismissMessage removes the oldest entry, slides
 * the whole container up by one step, and moves the oldest node away. Update polls every quarter
 * second, dismisses messages older than MSG_DURATION, and resets and deactivates the container
 * once the queue is empty. DisplayMessage reactivates it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class DisplayMessagesLogic : MonoBehaviour
{
	/// <summary>
	/// Sets the length of all three node arrays and the queue capacity.
	/// </summary>
	private int MAX_MSG_NODES = 3; //how many before they start dismissing depends on your needs.
	private float MSG_DURATION = 2.0f; //how long a message is up minimum.
	
	//Node-offset DY values
    private float MSG_NODE_DY = 1.75f; //distance between each vertical message display.
    private float MSG_NODE_X_OFFSCREEN_POS = 25f; //horizontal offset from narrative center
    private float MSG_NODE_X_ONSCREEN_POS = -18f; //target horizontal offset from narrative center (to propel them from the start)
    private float MSG_NODE_Y_POS_ANCHOR = 8f; //vertical offset from narrative center to start placement.

    private Transform _transform; //cache
    private int _old_msg_index;
    private int _curr_msg_index;
    public Transform first_msg_node; //easier in unity to just set the 1st as a member and then see what the others are. 

    private float _wait_time;
    private Transform[] _msg_transforms;
    private TextMeshPro[] _msg_texts = null;
    private SpriteRenderer[] _msg_bgs;
	private Vector3 OFFSCREEN_POS; //config by start to node default X_ONSCREEN_POS value
    private float _msg_node_y_offset;
    private int _msgs_dismissed;
    private Queue<float> _expiration_timers;

    enum SUB_CMD_STATE
    {
        OFFLINE = 0, //does not have a unit on the field.
        AWAITING_SELECTION
    }
    private SUB_CMD_STATE _curr_state;

    void Awake()
    {
        _transform = transform;
        // Dismissed nodes are tweened to this point, x -18 and y 15.
        OFFSCREEN_POS = new Vector3(MSG_NODE_X_ONSCREEN_POS, 15f, 0f);
        _msg_node_y_offset = 0f;
        _old_msg_index = 0;
        _curr_msg_index = 0;

        // Starting above the 0.25 polling threshold lets the first Update run its check at once.
        _wait_time = 0.50f; //needed to avoid interfering with the stack if kicked on at the same time as the battle camera

        _msg_transforms = new Transform[MAX_MSG_NODES];
        _msg_texts = new TextMeshPro[MAX_MSG_NODES];
        _msg_bgs = new SpriteRenderer[MAX_MSG_NODES];

        _msg_transforms[0] = first_msg_node;
        _msg_texts[0] = first_msg_node.GetComponentInChildren<TextMeshPro>();
        _msg_bgs[0] = first_msg_node.GetComponentInChildren<SpriteRenderer>();

        _msg_transforms[0].localPosition = OFFSCREEN_POS;

        // Index 0 is the scene node. Every other slot is a clone parented to this container, so it
        // moves with the container's scroll tween.
        for (int i = 1; i < MAX_MSG_NODES; i++)
        {
            _msg_transforms[i] = Instantiate(first_msg_node, first_msg_node.position, Quaternion.identity) as Transform;
            _msg_transforms[i].parent = _transform;
            _msg_texts[i] = _msg_transforms[i].GetComponentInChildren<TextMeshPro>();
            _msg_bgs[i] = _msg_transforms[i].GetComponentInChildren<SpriteRenderer>();
        }

        // Holds the Time.time of each visible message, oldest first. Its count is the number of
        // messages on screen.
        _expiration_timers = new Queue<float>(MAX_MSG_NODES + 1);
    }

    public enum MSG_TYPE
    {
        SMALL_ITEM_GET = 0,
        INVENTORY_FULL,
        GALE_MINUS_STATUS,
        GALE_PLUS_STATUS,
        USED_INVENTORY
    }
    public void DisplayMessage(string message, MSG_TYPE msg_type)
    {
        Color msg_color;
        if (msg_type == MSG_TYPE.SMALL_ITEM_GET)
        {
            msg_color = GL.C_HexToColor("70d9f6");
        }
        else if (msg_type == MSG_TYPE.INVENTORY_FULL)
        {
            msg_color = GL.C_HexToColor("f5a623");
        }
        else if (msg_type == MSG_TYPE.USED_INVENTORY)
        {
            msg_color = GL.C_HexToColor("f5a623");
        }
        else if (msg_type == MSG_TYPE.GALE_MINUS_STATUS)
        {
            msg_color = Color.red;
        }
        else //if gale_plus_status
        {
            msg_color = Color.green;
        }

        // Update deactivates the object when no messages remain, so it must be switched back on
        // here.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        // When the ring is full, _old_msg_index equals _curr_msg_index, so this dismissal frees
        // the very node about to be reused.
        if (_expiration_timers.Count >= MAX_MSG_NODES) //dismiss the oldest message
        {
            _DismissMessage();
        }

        _expiration_timers.Enqueue(Time.time);
        _msg_transforms[_curr_msg_index].localPosition = new Vector3(MSG_NODE_X_OFFSCREEN_POS, MSG_NODE_Y_POS_ANCHOR + _msg_node_y_offset, 0.0f);
        _msg_texts[_curr_msg_index].text = message;
        _SetBoxSize();

        msg_color.a = 0.65f;
        _msg_bgs[_curr_msg_index].color = msg_color;

        //start movement of new node
        LeanTween.cancel(_msg_transforms[_curr_msg_index].gameObject);
        Vector3 moveto_goal = new Vector3(MSG_NODE_X_ONSCREEN_POS, MSG_NODE_Y_POS_ANCHOR + _msg_node_y_offset, 0.0f);

        LeanTween.moveLocal(_msg_transforms[_curr_msg_index].gameObject, moveto_goal, 0.25f).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad);

        // Offsets go 0, -1.75, -3.5 and so on. After one dismissal the container sits at y 1.75,
        // so the message at -1.75 moves up into the top slot.
        _msg_node_y_offset -= MSG_NODE_DY;
        _curr_msg_index += 1;
        if (_curr_msg_index >= MAX_MSG_NODES)
        {
            _curr_msg_index = 0;
        }
    }

    void _SetBoxSize()
    {
        // Rebuilds the text mesh so bounds reflect the text just assigned. Callers must set the
        // text before calling and before advancing _curr_msg_index.
        _msg_texts[_curr_msg_index].ForceMeshUpdate();
        float txt_x = 2.0f * _msg_texts[_curr_msg_index].bounds.extents.x + 0.50f;
        float txt_y = 2.0f * _msg_texts[_curr_msg_index].bounds.extents.y + 0.25f;
        _msg_bgs[_curr_msg_index].transform.localScale = new Vector3(txt_x, txt_y, 1.0f);
    }

    void _DismissMessage()
    {
        _msgs_dismissed += 1;
        _expiration_timers.Dequeue();
        LeanTween.cancel(_transform.gameObject);

        // The scroll distance grows with each dismissal. Update sets the count back to zero when
        // the stack empties.
        float y_pos = _msgs_dismissed * MSG_NODE_DY;
        LeanTween.moveLocal(_transform.gameObject, new Vector3(0.0f, y_pos, 10.0f), 0.25f).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
        LeanTween.moveLocal(_msg_transforms[_old_msg_index].gameObject, OFFSCREEN_POS, 0.25f).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);

        _old_msg_index += 1;
        if (_old_msg_index >= MAX_MSG_NODES)
        {
            _old_msg_index = 0;
        }
    }

    void Update()
    {
        // Checks run at most about every 0.25 seconds, not every frame.
        _wait_time += Time.deltaTime;
        if (_wait_time < 0.25f)
        {
            return;
        }

        _wait_time = 0f;

        if (_expiration_timers.Count == 0)
        {
            LeanTween.cancel(_transform.gameObject);
            // Restores the container and offsets so the next message starts again at the anchor.
            _transform.localPosition = new Vector3(0.0f, 0.0f, 10.0f);
            _msg_node_y_offset = 0f;
            _msgs_dismissed = 0;
            gameObject.SetActive(false);
            return;
        }

        // Only the oldest message is checked, because messages expire in the order they were
        // added.
        float dt = Time.time - _expiration_timers.Peek();
        bool needs_dismissal = dt > MSG_DURATION;
        if (needs_dismissal)
        {
            _DismissMessage();
        }
    }
}
