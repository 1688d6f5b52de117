/*
 * Drives a sprite counter whose alpha and trail react to motion and collisions. Each frame, Update
 * restores the resting alpha unless a fade is running, and sets the trail's tint and length from
 * speed. A collision starts a blink and plays a sound. Capture tints the sprite red until it lies
 * inside the house bounds, then fades it back to white.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class Counter : MonoBehaviour {
	internal float ALPHA;

	internal float DIMALPHA;

	internal House house;

	internal tk2dSprite sprite;

	[NonSerialized]
	internal static float volume;

	[NonSerialized]
	protected static WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

	protected bool fading;

	protected TrailRenderer trail;

	protected Material trailMaterial;

	public Counter()
	{
		ALPHA = 0.75f;
		DIMALPHA = 0.25f;
	}

	public void Start()
	{
		sprite = (tk2dSprite)GetComponent("tk2dSprite");
		sprite.color = new Color(1, 1, 1, ALPHA);
		trail = GetComponent<TrailRenderer>();
		// The trail starts at 98% of the sprite's width and ends at 1.25 times half its width.
		trail.startWidth = renderer.bounds.size.x * 0.98f;
		trail.endWidth = renderer.bounds.extents.x * 1.25f;
		trailMaterial = trail.material;
	}

	public void Update()
	{
		if (!fading)
		{
			Color color = sprite.color;
			color.a = ALPHA;
			sprite.color = color;
		}
		// Speed is scaled by 0.02, so a speed of 50 gives an input of 1.
		float trailStrength = Easing.EaseInQuad(0, 1, rigidbody.velocity.magnitude * 0.02f);
		Color tint = sprite.color;
		// The trail tint is the sprite colour, with alpha scaled by the material's _Alpha and by
		// trail strength.
		tint.a *= sprite.renderer.sharedMaterial.GetFloat("_Alpha");
		tint.a *= trailStrength;
		trailMaterial.SetColor("_TintColor", tint);
		trail.time = trailStrength * 0.5f;
	}

	public void OnCollisionEnter(Collision col)
	{
		if (col.relativeVelocity.magnitude > 0.1f)
		{
			StartCoroutine(Blink());
			// Volume is speed times 0.1, capped by the static volume; a speed of 5 gives 0.5 if
			// the cap allows it.
			float volume = Mathf.Clamp(col.relativeVelocity.magnitude * 0.1f, 0, Counter.volume);
			AudioSource.PlayClipAtPoint(audio.clip, new Vector3(transform.position.x, transform.position.y, 0), volume);
		}
	}

	public IEnumerator Blink()
	{
		// The blink is skipped while another alpha fade holds the flag.
		if (fading)
		{
			yield break;
		}
		yield return StartCoroutine(FadeAlpha(1f, 0.15f));
		yield return StartCoroutine(FadeAlpha(ALPHA, 0.15f));
	}

	public void FastBlink()
	{
		StartCoroutine(FastBlinkCoro());
	}

	public IEnumerator FastBlinkCoro()
	{
		// Returns to the alpha read at the start, not to ALPHA.
		float alpha = sprite.color.a;
		yield return StartCoroutine(FadeAlpha(1f, 0.025f));
		yield return StartCoroutine(FadeAlpha(alpha, 0.025f));
	}

	public IEnumerator FadeAlpha(float targetAlpha, float duration)
	{
		// Waits for any running fade to finish before reading the start alpha.
		while (fading)
		{
			yield return null;
		}
		float startAlpha = sprite.color.a;
		fading = true;
		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			Color color = sprite.color;
			// Mathf.Lerp clamps to the target when t passes duration on the last frame.
			color.a = Mathf.Lerp(startAlpha, targetAlpha, t / duration);
			sprite.color = color;
			yield return null;
		}
		fading = false;
	}

	public IEnumerator FadeColor(Color targetColor, float duration)
	{
		Color startColor = sprite.color;
		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			float r = Mathf.Lerp(startColor.r, targetColor.r, t / duration);
			float g = Mathf.Lerp(startColor.g, targetColor.g, t / duration);
			float b = Mathf.Lerp(startColor.b, targetColor.b, t / duration);
			// Alpha is read every frame so a concurrent alpha fade is kept.
			float a = sprite.color.a;
			sprite.color = new Color(r, g, b, a);
			yield return null;
		}
	}

	public void Capture()
	{
		StartCoroutine(CaptureCoro());
	}

	public IEnumerator CaptureCoro()
	{
		yield return StartCoroutine(FadeColor(Color.red, 0.05f));
		yield return new WaitForSeconds(0.25f);
		while (true)
		{
			yield return fixedUpdate;
			if (house.id == 12 || house.id == 13)
			{
				// Using the house bounds' z means only x and y decide containment.
				Vector3 point = new Vector3(transform.position.x, transform.position.y, house.renderer.bounds.center.z);
				if (house.renderer.bounds.Contains(point))
				{
					yield return new WaitForSeconds(0.25f);
					break;
				}
			}
		}
		// Not awaited, so the coroutine ends while the fade to white runs.
		StartCoroutine(FadeColor(Color.white, 0.05f));
	}
}
