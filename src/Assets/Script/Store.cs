/*
 * Controls the store scene: it initialises the store config on start and, on Back or Escape, loads
 * the title or menu scene.
 */
using UnityEngine;

// store logic 
public class Store : MonoBehaviour
{
	// start init conf  
	void Start() 
	{
		Conf.Instance.InitStore ();
		
		// Only at exactly 960×540 is the main camera shifted down by 11 units.
		if ((Screen.width == 960) && (Screen.height == 540))
		{
			Camera.main.transform.localPosition = new Vector3( 0, -11, Camera.main.transform.localPosition.z );
		}
	}
	
	//	check button and back event 
	void Update() 
	{
		// Escape is ignored while the game is paused or while any tip or message is open, such as
		// a Buy dialog.
		if ( Conf.Instance.Pause || ( Conf.Instance.TipCount != 0 ) || ( Conf.Instance.MsgCount != 0 ))
		{
			return;
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick ();
			
			return;
		}
	}
	
	public void OnBackClick()
	{
		
		if ( Conf.Instance.m_bNeedBackToTitle )
		{
			Load.LoadScence ( Scence.Title );
		}
		else
		{
			Load.LoadScence ( Scence.Menu );
		}
	}
}
