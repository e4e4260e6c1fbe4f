using UnityEngine;

public class RePlayFinger : MonoBehaviour {
	public RePlayFinger()
	{
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Delete()
	{
		TweenColor tc=TweenColor.Begin(gameObject, 1f, new Color(1f, 1f, 1f, 0.05f), gameObject, "OnColorFinished");
		tc.method=UITweener.Method.EaseIn;
	}
	
	public void OnColorFinished()
	{
		GameObject.Destroy(gameObject);
	}
}
