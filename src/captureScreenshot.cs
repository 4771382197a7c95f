/*
 * On Shift+P, Update saves a screenshot into a "png" folder, named from the current local date and
 * time. Awake destroys this component's game object as soon as it wakes.
 */
using UnityEngine;

public class captureScreenshot : MonoBehaviour 
{
	private static captureScreenshot _instance;
	
    void Awake()
    {
        Destroy(gameObject);
        return;
    }
	
	void OnDestroy ()
	{
		if (_instance == this)
			_instance = null;
	}

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
            {
                Debug.Log(Application.dataPath);
                string imageName = System.DateTime.Now.ToString("yyyy-MM-dd hhmmss");
                // The folder is created before each capture; CreateDirectory does nothing if it
                // already exists.
                System.IO.Directory.CreateDirectory("png");
                Application.CaptureScreenshot("png/" + imageName + ".png");
            }
        }
    }
}
