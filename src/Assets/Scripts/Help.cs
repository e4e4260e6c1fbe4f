/*
 * Sets up the help content at start and goes back to Title when Escape is pressed or when the back
 * button calls OnBackClick.
 */
using UnityEngine;

// Help 场景: 返回键和 Escape 回到 Title
public class Help : MonoBehaviour
{
    void Start()
    {
        Conf.Instance.InitHelp();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackClick();
        }
    }

    public void OnBackClick()
    {
        Load.LoadScence(Scence.Title);
    }
}
