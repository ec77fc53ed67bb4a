using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// spingy-doo!
public class SpinScript : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// One degree per frame, so speed follows frame rate: 60 fps turns 60°/s.
		transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z + 1);
	}
}
