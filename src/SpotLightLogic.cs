using UnityEngine;

public class SpotLightLogic : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Turns one degree about local X each frame, so spin speed follows frame rate.
        this.transform.Rotate(new Vector3(1, 0,0));
    }
}
