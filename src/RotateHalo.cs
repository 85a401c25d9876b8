using UnityEngine;

public class RotateHalo : MonoBehaviour
{
    public Vector3 speed;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
      // Speed is in degrees per second, so the spin does not depend on frame rate.
      transform.Rotate(speed*Time.deltaTime);
    }
}
