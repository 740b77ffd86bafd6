using UnityEngine;

public class CamMove : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Moves the root so the whole rig follows the camera's facing, 0.5 units per frame at full
        // axis.
        transform.root.position += Input.GetAxis("Vertical") * transform.forward * 0.5f;
        transform.root.position += Input.GetAxis("Horizontal") * transform.right * 0.5f;
        // Keeps the rig within ±49.8 on x and z and 0.2 to 99.8 on y.
        transform.root.position = new Vector3(Mathf.Clamp(transform.root.position.x,-49.8f,49.8f), Mathf.Clamp(transform.root.position.y,0.2f,99.8f),Mathf.Clamp(transform.root.position.z,-49.8f,49.8f));


    }
}
