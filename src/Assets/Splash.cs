/*
 * Destroys its whole game object once OnSplashFinished is called.
 */
using UnityEngine;

public class Splash : MonoBehaviour
{
		public void OnSplashFinished()
		{
				Destroy(gameObject);
		}
}
