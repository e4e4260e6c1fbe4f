/*
 * Init fills the child UIGrid with one item per entry in the achievement pool, passing each item
 * its zero-based index. It then asks the grid to lay the items out. Start and Update do nothing.
 */
using UnityEngine;

public class AchievementDraggablePanel : MonoBehaviour {
    public GameObject m_PrefabItem;
	
	void Start () {
	
	}
    public void Init()
    {
        UIGrid grid = GetComponentInChildren<UIGrid>();
        
        for (int i = 0, iCount = Conf.Instance.m_AchievementPool.GetCount(); i < iCount; i++)
        {
            GameObject gochild = Instantiate(m_PrefabItem) as GameObject;
            
            gochild.name = "item" + i;

            gochild.transform.parent = grid.transform;
            // Position and scale are reset after reparenting so that every item enters the grid at
            // the origin with unit scale.
            gochild.transform.localPosition = new Vector3( 0, 0, 0);
            gochild.transform.localScale = new Vector3(1, 1, 1);
            
            AchievementDraggableItem script = gochild.GetComponent<AchievementDraggableItem>();
            
            script.Init(i);



        }
        // This runs even when the pool is empty, in which case the grid has no items to place.
        grid.repositionNow = true;

        
    }
	void Update () {
	
	}

}
