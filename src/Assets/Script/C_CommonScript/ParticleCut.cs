/*
 * Ends a particle effect: Stop halts emission and destroys the GameObject after m_fDeleteTimeOut
 * seconds so existing particles can fade, while Delete halts and destroys it at once.
 */
using UnityEngine;

/// <summary>
/// 粒子停止与删除
/// </summary>
public class ParticleCut : MonoBehaviour {

#region "Logic"
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    /// <summary>
    /// 停止发射器
    /// </summary>
    public void Stop()
    {
        ParticleSystem parS = this.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
        parS.Stop();
        
        // Invoke finds DeleteTimeOut by its name string, so renaming that method silently stops
        // the delayed destroy.
        Invoke("DeleteTimeOut", m_fDeleteTimeOut);
    }

    /// <summary>
    /// 删除自己
    /// </summary>
    public void Delete()
    {
        ParticleSystem parS = (this.GetComponent(typeof(ParticleSystem))) as ParticleSystem;
        parS.Stop();

        Destroy(this.gameObject);
    }

    void DeleteTimeOut()
    {
        Destroy(this.gameObject);
    }

    public float m_fDeleteTimeOut = 1.0f;
#endregion

}
