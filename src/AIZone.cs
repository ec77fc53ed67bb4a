using UnityEngine;

/// <summary>
/// Zone that hands an AI_COMMAND to enemies overlapping it. Only one of its box or polygon collider
/// is enabled, chosen by whichever Set method ran last.
/// </summary>
public class AIZone : MonoBehaviour
{
    #region Private Refs
    private BoxCollider2D _bc;
    private PolygonCollider2D _pc;

    #endregion

    //Standard AI property list
    public enum AI_COMMAND
    {
        /// <summary>
        /// IGNORE is what an unconfigured or non-matching zone returns, so callers can treat it as
        /// no instruction.
        /// </summary>
        IGNORE,

        GO_LEFT,
        GO_RIGHT,
        JUMP_RIGHT,
        JUMP_LEFT,
        GRAZE
    }

    private string _AIZ_client_name;
    private AI_COMMAND _AIZ_command;

    //Other properties
    public int priority;

    //Studio Methods
    #region Internal Methods
    //Awake Methods -------------------------------------------------
    void Awake()
    {
        _bc = GetComponent<BoxCollider2D>();
        _pc = GetComponent<PolygonCollider2D>();
    }

    //External Methods ----------------------------------------------
    public AI_COMMAND GetAIZCommand(string enemy_client_name = null)
    {
        // A zone with no client applies to every enemy, and a caller that passes no name is also
        // served. Otherwise the names must match exactly.
        if (_AIZ_client_name == null)
        {
            return _AIZ_command;
        }
        else if (enemy_client_name == null)
        {
            return _AIZ_command;
        }
        else if (enemy_client_name == _AIZ_client_name)
        {
            return _AIZ_command;
        }

        //Otherwise, the collider is ignored
        return AI_COMMAND.IGNORE;
    }

    //Assignment methods ---------------------------------------------
    public void SetAttributesForPolyZone(string attributes, Vector2[] poly_points)
    {
        //Select the right collider
        _bc.enabled = false;
        _pc.enabled = true;

        //Flip the editor values 'upside down' since Unity object definitions
        // and Unity colliders have Y axis places...
        _pc.transform.localScale = new Vector3(1, -1, 1);

        //Set the points of the poly collider
        _pc.SetPath(0, poly_points);

        //Set the attributes independent of the specialized type
        _SetCommonAttributes(attributes);
    }

    public void SetAttributesForRectZone(string attributes, float width, float height)
    {
        //Select the right collider
        _pc.enabled = false;
        _bc.enabled = true;

        //Now size the rect
        _bc.size = new Vector2(width, height);

        //Set the attributes independent of the specialized type
        _SetCommonAttributes(attributes);
    }

    /// <summary>
    /// Parses "key=value;key=value", e.g. "client=x;command=JUMP_LEFT;priority=2". Only priority
    /// resets to 0 first. Client and command change only when their key is present, or when
    /// attributes is null.
    /// </summary>
    private void _SetCommonAttributes(string attributes)
    {
        //Set up default property values
        priority = 0;

        //If attributes aren't set at all, we know this is going to be an AIZ that ignores enemies
        if (attributes == null)
        {
            _AIZ_client_name = null;
            _AIZ_command = AI_COMMAND.IGNORE;
        }
        else
        {
            // A trailing ';' yields an empty key, which reaches default and throws. A segment
            // without '=' throws on p_and_v[1].
            string[] props = attributes.Split(';');
            for (int i = 0; i < props.Length; i++)
            {
                string[] p_and_v = props[i].Split('=');

                switch (p_and_v[0])
                {
                    case "client":
                        _AIZ_client_name = p_and_v[1];
                        break;
                    case "command":
                        // Enum.Parse is case-sensitive here and throws on a name not in
                        // AI_COMMAND.
                        _AIZ_command = (AI_COMMAND)System.Enum.Parse(typeof(AI_COMMAND), p_and_v[1]);
                        break;

                    //Other properties
                    case "priority":
                        priority = int.Parse(p_and_v[1]);
                        break;

                    default:
                        throw new System.Exception("'AIZ' object encountered an unrecognized property: " + p_and_v[0]);
                }
            }
        }
    }
    #endregion
}
