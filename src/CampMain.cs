/*
 * Keeps one language-text object alive across scenes: it reuses an object named textResI that has
 * the component, and otherwise instantiates textRes under that name and marks it
 * DontDestroyOnLoad.
 */
using UnityEngine;

public class CampMain : MonoBehaviour {
	public LanguageString textRes;
	public static LanguageString textResInstance = null;
	
	// Use this for initialization
	void Awake () {
		if (textResInstance ==null)
		{
			GameObject obj = GameObject.Find("textResI");
			if (obj !=null )
			{
				if ((textResInstance = obj.GetComponent<LanguageString>()) != null)
					return;
			}
			
			textResInstance = Instantiate(textRes) as LanguageString;
			textResInstance.gameObject.name = "textResI";
			GameObject.DontDestroyOnLoad(textResInstance.gameObject);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
