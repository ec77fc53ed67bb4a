// A defeated enemy's tumbling remains, spawned by ItemGenerator.CreateCarcass.
using UnityEngine;

public class CarcassLogic : MonoBehaviour
{
    public SpriteRenderer _sprite;
}
