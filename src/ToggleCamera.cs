using UnityEngine;

public class ToggleCamera : MonoBehaviour
{
    public GameObject[] Cameras;
    int currentCam;
    // Start is called before the first frame update
    void Start()
    {
      currentCam = 0;
      setCam(currentCam);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C)) // key code is 99
        {
          toggleCam();
        }
    }

    /// <summary>
    /// Exactly one camera stays active; an out-of-range index turns them all off.
    /// </summary>
    public void setCam(int idx){
      for(int i = 0; i < Cameras.Length; i++){
        if(i == idx){
          Cameras[i].SetActive(true);
        }
        else{
          Cameras[i].SetActive(false);
        }
      }
    }

    public void toggleCam(){
      currentCam++;
      // Wraps back to the first camera after the last one.
      if(currentCam > Cameras.Length-1){
        currentCam = 0;
      }
      setCam(currentCam);
    }

}
