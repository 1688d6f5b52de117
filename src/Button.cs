using System;
using System.Collections.Generic;
using UnityEngine;

/* A menu button: lit while pressed (House's fades), runs its action when selected
 */
[Serializable]
public class Button : House
{
    protected Action action;
    protected List<ButtonChild> children = new List<ButtonChild>();

    public void SetAction(Action action)
    {
        this.action = action;
    }

    public void AddChild(ButtonChild child)
    {
        children.Add(child);
    }

    public void Select()
    {
        action();
        foreach (ButtonChild child in children) child.Toggle();
    }
}
