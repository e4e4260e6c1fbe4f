/*
 * Static helpers for recursive name lookup below a parent, placing prefab copies under a parent,
 * eight-way direction and angle maths, conversion between screen pixels and the orthographic main
 * camera's world, texture and background-music setup, and splitting file paths. The lookups return
 * null rather than throwing when nothing matches. Every generic AddChild overload ends in the
 * Vector3 one, which fixes position, scale and activation after reparenting.
 */
using UnityEngine;

// 常用工具: 查找子对象, 加预制件, 坐标换算, 方向, 贴图, 声音, 文件名
public static class Unitil
{
    // 按名字在整个子树里找 (深度优先, 含未激活的)
    public static Transform FindChildTransform(GameObject parent, string name)
    {
        return FindChild(parent.transform, name);
    }

    /// <summary>
    /// Depth first, parent before children: a child's whole subtree is searched before its next
    /// sibling, so with duplicate names the first in that order wins. The starting transform itself
    /// is never compared.
    /// </summary>
    static Transform FindChild(Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (child.name == name)
                return child;

            Transform found = FindChild(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static GameObject FindChildGameObject(GameObject parent, string name)
    {
        Transform t = FindChildTransform(parent, name);
        return t == null ? null : t.gameObject;
    }

    public static T FindChildTransformComponent<T>(GameObject parent, string name) where T : Component
    {
        Transform t = FindChildTransform(parent, name);
        return t == null ? null : t.GetComponent<T>();
    }

    // 绝对路径找对象再取组件, 没有时返回 null
    public static T FindComponent<T>(string path) where T : Component
    {
        GameObject go = GameObject.Find(path);
        return go == null ? null : go.GetComponent<T>();
    }

    // 实例化预制件, 放到 parent 下的 pos 处 (保持预制件的缩放), 并激活
    public static GameObject AddChild(GameObject parent, GameObject prefab, Vector3 pos)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        // Setting the parent keeps the world transform, so position and scale are written after
        // reparenting; copying the prefab's scale gives the copy the prefab's local scale under
        // any parent.
        go.transform.parent = parent.transform;
        go.transform.localPosition = pos;
        go.transform.localScale = prefab.transform.localScale;
        // Activates the copy together with all of its descendants.
        go.SetActiveRecursively(true);
        return go;
    }

    public static T AddChild<T>(GameObject parent, GameObject prefab, Vector3 pos) where T : Component
    {
        return AddChild(parent, prefab, pos).GetComponent<T>();
    }

    public static T AddChild<T>(GameObject parent, GameObject prefab, float z) where T : Component
    {
        return AddChild<T>(parent, prefab, new Vector3(0, 0, z));
    }

    public static T AddChild<T>(GameObject parent, GameObject prefab, float x, float y, float z) where T : Component
    {
        return AddChild<T>(parent, prefab, new Vector3(x, y, z));
    }

    // 播放动画预制件: iTimeSpan 毫秒内播完 (-1 用自己的速度)
    // 替身的 Transform 没有旋转, 所以 fAngle 不记录
    public static PackedSprite PlayAnim(GameObject parent, GameObject prefab, int iTimeSpan, int iZ, float fAngle)
    {
        PackedSprite ps = AddChild<PackedSprite>(parent, prefab, iZ);
        if (iTimeSpan > 0)
            ps.framerate = ps.frameCount * 1000f / iTimeSpan;
        ps.PlayAnim(0);
        return ps;
    }

    // 方向类型 k (0..7) = 从 +x 逆时针 k*45 度 (0 右, 2 上, 4 左, 6 下; y 向上)
    public static float GetTypeAngle(int iType)
    {
        return iType * 45f;
    }

    public static int GetAngleType(float fAngle)
    {
        // Rounds to the nearest sector: 100° gives floor(2.72) = 2 (up), 350° gives 8 % 8 = 0, and
        // −50° gives −1, which the next line turns into 7.
        int iType = (int)System.Math.Floor(fAngle / 45f + 0.5f) % 8;
        return iType < 0 ? iType + 8 : iType;
    }

    // from 到 to 的角度, [0, 360)
    public static float Angle(Vector2 from, Vector2 to)
    {
        // Atan2 yields (−180, 180], so negative angles are shifted up by 360; equal points give 0.
        float fAngle = (float)(System.Math.Atan2(to.y - from.y, to.x - from.x) * 180 / System.Math.PI);
        return fAngle < 0 ? fAngle + 360 : fAngle;
    }

    // 屏幕像素 (左下原点) -> UI 根坐标 (屏幕中心原点, 加相机位置)
    public static Vector3 NuiScreenToWorldPoint(Vector2 screenPos)
    {
        return NuiScreenToWorldPoint(screenPos, 0);
    }

    public static Vector3 NuiScreenToWorldPoint(Vector2 screenPos, float z)
    {
        // k is world units per pixel, since orthographicSize is half the view height: with size 1
        // on a 960×640 screen k = 1/320, and pixel (480, 320) maps to the camera's own x and y.
        float k = Camera.main.orthographicSize * 2 / Screen.height;
        Vector3 vCam = Camera.main.transform.position;
        return new Vector3((screenPos.x - Screen.width / 2f) * k + vCam.x, (screenPos.y - Screen.height / 2f) * k + vCam.y, z);
    }

    public static Vector3 NuiWorldToScreenPoint(Vector2 worldPos)
    {
        float k = Camera.main.orthographicSize * 2 / Screen.height;
        Vector3 vCam = Camera.main.transform.position;
        // Inverse of NuiScreenToWorldPoint with the same k; the z of the result is always 0.
        return new Vector3((worldPos.x - vCam.x) / k + Screen.width / 2f, (worldPos.y - vCam.y) / k + Screen.height / 2f, 0);
    }

    public static void SetX(GameObject go, float x)
    {
        Vector3 v = go.transform.localPosition;
        go.transform.localPosition = new Vector3(x, v.y, v.z);
    }

    public static void SetY(GameObject go, float y)
    {
        Vector3 v = go.transform.localPosition;
        go.transform.localPosition = new Vector3(v.x, y, v.z);
    }

    public static void SetXY(GameObject go, float x, float y)
    {
        go.transform.localPosition = new Vector3(x, y, go.transform.localPosition.z);
    }

    public static void SetScaleXY(GameObject go, float x, float y)
    {
        go.transform.localScale = new Vector3(x, y, go.transform.localScale.z);
    }

    // 换贴图和颜色, 有贴图且倍数不为 0 时按倍数设像素大小
    public static void ReTexturePer(UITexture ut, Texture2D tex, Color color, float fx, float fy)
    {
        ut.material.mainTexture = tex;
        ut.color = color;
        // A null texture or a zero multiplier leaves the widget at its current size.
        if (tex != null && fx != 0 && fy != 0)
            ut.MakePixelPerfectPer(fx, fy);
    }

    // 在 AudioListener 下的 "BKSound" 上播放背景音乐
    public static void PlaySound(AudioClip clip)
    {
        // Uses whichever listener FindObjectOfType returns. If there is no listener, or no
        // AudioSource on the first "BKSound" found below it, nothing plays and no error is raised.
        AudioListener listener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
        if (listener == null)
            return;

        AudioSource source = FindChildTransformComponent<AudioSource>(listener.gameObject, "BKSound");
        if (source == null)
            return;

        source.clip = clip;
        source.Play();
    }

    // 文件名: 不要目录 (/ 或 \), 不要扩展名
    public static string GetFileName(string path)
    {
        // Cuts after the last / or \; with neither, LastIndexOf gives −1 and the whole string
        // stays. "a/b\c.d.ogg" gives "c.d.ogg" and then "c.d"; the dot is sought only in the name,
        // so "dir.x/file" gives "file".
        string strName = path.Substring(System.Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')) + 1);
        int iDot = strName.LastIndexOf('.');
        return iDot < 0 ? strName : strName.Substring(0, iDot);
    }

    // 扩展名, 不带点
    public static string GetFileExt(string path)
    {
        string strName = path.Substring(System.Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')) + 1);
        int iDot = strName.LastIndexOf('.');
        // "x.tar.gz" gives "gz", and a name without a dot gives an empty string.
        return iDot < 0 ? string.Empty : strName.Substring(iDot + 1);
    }
}
