// The start: helpers with which the scene builders make objects as the Unity editor held them in the scenes and
// prefabs (names, components, the fields the editor set, buttons wired with UIButtonMessage), with blank art.
using System;
using UnityEngine;

/// <summary>
/// Every helper returns what it made, so the scene builders can set more fields on the result right
/// away.
/// </summary>
public static class Build
{
    // 在 parent 下建立对象 (parent 为 null 时是根), 位置为 (x, y, z)
    public static GameObject Go(string strName, GameObject parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(strName);
        // With no parent the object sits at the scene root, where its local position is also its
        // world position.
        if (parent != null) go.transform.parent = parent.transform;
        // The position is set after parenting, so x, y and z are always relative to the parent.
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        // The constraint on T makes this cast hold for any component type asked for.
        return (T)go.AddComponent(typeof(T));
    }

    // 预制体: 不在场景中, 只供实例化
    public static GameObject Prefab(string strName)
    {
        GameObject go = new GameObject(strName);
        Host.MakePrefab(go);
        return go;
    }

    public static UILabel Label(string strName, GameObject parent, string strText = "", float x = 0, float y = 0)
    {
        UILabel ul = Add<UILabel>(Go(strName, parent, x, y));
        ul.text = strText;
        return ul;
    }

    public static T Sprite<T>(string strName, GameObject parent, string strSprite, float w = 100, float h = 100, float x = 0, float y = 0) where T : UISprite
    {
        GameObject go = Go(strName, parent, x, y);
        // A sprite's width and height are carried by localScale, so a 100 by 100 sprite has scale
        // (100, 100, 1).
        go.transform.localScale = new Vector3(w, h, 1);
        T us = Add<T>(go);
        us.spriteName = strSprite;
        return us;
    }

    public static UISprite Sprite(string strName, GameObject parent, string strSprite, float w = 100, float h = 100, float x = 0, float y = 0)
    {
        return Sprite<UISprite>(strName, parent, strSprite, w, h, x, y);
    }

    public static UITexture Texture(string strName, GameObject parent, float w = 100, float h = 100, float x = 0, float y = 0)
    {
        GameObject go = Go(strName, parent, x, y);
        go.transform.localScale = new Vector3(w, h, 1);
        return Add<UITexture>(go);
    }

    // 按钮: 碰撞体 + 背景图 + UIButtonMessage 把点击发给 target 的 strFunction
    public static GameObject Button(string strName, GameObject parent, GameObject target, string strFunction, float x = 0, float y = 0)
    {
        GameObject go = Go(strName, parent, x, y);
        Add<BoxCollider>(go);
        // The background is the button's first child object, and Art, the Menu start button and
        // the Store type buttons all read it as GetChild(0). Add other children only after it.
        Sprite<UISlicedSprite>("Background", go, strName);
        UIButtonMessage ubm = Add<UIButtonMessage>(go);
        ubm.target = target;
        ubm.functionName = strFunction;
        return go;
    }

    // 正交摄像机: 带 UICamera 和 AudioListener (其 AudioSource 放界面音效), 子对象 BKSound 放背景音乐
    public static Camera Camera()
    {
        // At z -700 the camera faces the UI at z 0, so anything between z -700 and 0 draws in
        // front of the UI.
        GameObject go = Go("Camera", null, 0, 0, -700);
        Camera cam = Add<Camera>(go);
        Add<UICamera>(go);
        Add<AudioListener>(go);
        Add<AudioSource>(go);
        Add<AudioSource>(Go("BKSound", go));
        return cam;
    }

    public static AudioClip Clip(string strName)
    {
        return Host.BlankClip(strName);
    }
}
