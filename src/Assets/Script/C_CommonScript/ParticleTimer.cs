/*
 * Gives an effect a fixed lifetime from the moment it wakes: with bEmitter set, emission stops
 * after fEmitTimeOut seconds, and the object is destroyed after fDeleteTimeOut seconds.
 */
using UnityEngine;

/// <summary>
/// 发射器计时器
/// </summary>
public class ParticleTimer : MonoBehaviour {

#region "Logic"
    void Awake()
    {
        if(bEmitter)
        {
            Invoke("EmitTimeOut", fEmitTimeOut);
        }
        Invoke("DeleteTimeOut", fDeleteTimeOut);
    }

	void Start()
    {
        
    }

	void Update()
    {
        
    }

    /// <summary>
    /// 停止生成粒子
    /// </summary>
    void EmitTimeOut()
    {
        this.particleEmitter.emit = false;
    }

    /// <summary>
    /// 删除自己
    /// </summary>
    void DeleteTimeOut()
    {
        if(bDetachChildren)
        {
            // Detached children move to the scene root and outlive the destroyed parent.
            this.transform.DetachChildren();
        }
        
        GameObject.Destroy(this.gameObject);
    }

    public bool bEmitter = false;
    public bool bDetachChildren = false;
	public float fEmitTimeOut=0.5f;
	public float fDeleteTimeOut=1.0f;
#endregion

}
