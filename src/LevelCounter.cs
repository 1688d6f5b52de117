using System;
using System.Collections;
using UnityEngine;

/* One of the six level markers round player 0's store:
 * 0 not reached, 1 reached before, 2 reached, shown by its brightness
 */
[Serializable]
public class LevelCounter : House
{
    public tk2dSpriteCollectionData spriteCollectionData;

    protected int level = -1;

    public new void Start()
    {
        tk2dSprite.AddComponent(gameObject, spriteCollectionData, "level");
        base.Start();
    }

    public void Show()
    {
        renderer.enabled = true;
    }

    public void Hide()
    {
        renderer.enabled = false;
    }

    public bool SetLevel(int level)
    {
        if (level == this.level) return false;
        this.level = level;
        StartCoroutine(Fade(Brightness(), 0.15f));
        return true;
    }

    // as House's, then back to the level's brightness
    public new void Blink(Color color, int times, Action func)
    {
        StartCoroutine(BlinkLevel(color, times, func));
    }

    public IEnumerator BlinkLevel(Color color, int times, Action func)
    {
        yield return StartCoroutine(BlinkCoro(color, times, func));
        yield return StartCoroutine(Fade(Brightness(), 0.15f));
    }

    protected float Brightness()
    {
        return new float[] { DIM_ALPHA, LIT_ALPHA, 1f }[level];
    }
}
