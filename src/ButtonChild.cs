using System;
using UnityEngine;

/* The mode button's sub-sprite: shown in one-player mode, hidden otherwise
 */
[Serializable]
public class ButtonChild : MonoBehaviour
{
    protected tk2dSprite sprite;
    protected bool on = false;

    public void Awake()
    {
        sprite = GetComponent<tk2dSprite>();
        Look();
    }

    public void Toggle()
    {
        on = !on;
        Look();
    }

    protected void Look()
    {
        Color color = sprite.color;
        color.a = on ? 1f : 0f;
        sprite.color = color;
    }
}
