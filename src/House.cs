/*
 * Shows one board cell as a sprite whose alpha fades between dim, lit and full, and pulls captured
 * counters toward the cell's center. Attract moves a counter in from its previous house and starts
 * Settle; FixedUpdate then brakes and pulls each held counter every physics step, and Release
 * drops it. Alpha tweens wait on the shared fading flag before starting, so queued fades run in
 * turn. Start must run first because it caches the sprite, center and boardWidth.
 */
using UnityEngine;
using System.Collections;
 
using System.Collections.Generic;
 
	[System.Serializable]
	public class House : MonoBehaviour
	{
		internal int id;
 
		/// <summary>
		/// Resting alpha when lit and not activated; Deactivate and Light fade to it.
		/// </summary>
		protected float LIT_ALPHA = 0.55f;
		protected float DIM_ALPHA = 0.25f;
 
		/// <summary>
		/// Counters this house holds; Attract adds them and Release, called by the next house,
		/// removes them.
		/// </summary>
		internal Boo.Lang.List<Counter> counters = new Boo.Lang.List<Counter>();
		internal float counterRadius = 0;
 
		protected bool lit;
		protected bool activated;
		protected bool fading;
 
		protected tk2dSprite sprite;
 
		protected Vector3 center;
		protected float boardWidth;
 
		[System.NonSerialized]
		protected static WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
 
		//Use this for initialization
		public void Start ()
		{
 
			sprite = (tk2dSprite)GetComponent("tk2dSprite");
			var startColor = sprite.color;
			startColor.a = DIM_ALPHA;
			sprite.color = startColor;
		
			center = collider.bounds.center;
			// Six times the collider height, used as the upper clamp on counter distance in
			// FixedUpdate.
			boardWidth = collider.bounds.size.y * 6;
		
		}
		
		public void Blink(Color color, int times, System.Action func)
		{
			StartCoroutine(BlinkCoro(color, times, func));
		}
 
		/// <summary>
		/// Each Fade waits for the one before it, so with 0.025s steps and times = 2 the flashing
		/// takes about 0.125s before the final fade back to full white.
		/// </summary>
		public IEnumerator BlinkCoro(Color color, int times, System.Action func){
			float duration = 0.025f;
			StartCoroutine(Fade(0, duration));
			yield return new WaitForSeconds(duration);
			sprite.color = new Color(color.r, color.g, color.b, 0);
 
			for(int i = 0; i < times; ++i){
				func();
				StartCoroutine(Fade(1, duration));
				yield return new WaitForSeconds(duration);
				StartCoroutine(Fade(0, duration));
				yield return new WaitForSeconds(duration);
			}
			sprite.color = Color.white;
			StartCoroutine(Fade(1, duration));
		}
		
		/// <summary>
		/// Both fades queue, so the sprite rises to full alpha, then returns to the lit or dim
		/// level.
		/// </summary>
		public void Blink() {
			Activate();
			Deactivate();
		}
		
		public void Activate() {
			if(activated)
				return;
			activated = true;
			StartCoroutine(Fade(1, 0.1f));
		}
		
		public void Deactivate() {
			if(!activated)
				return;
			activated = false;
			float alpha;
			if(lit)
				alpha = LIT_ALPHA;
			else
				alpha = DIM_ALPHA;
			StartCoroutine(Fade(alpha, 0.1f));
		}
		
		public void Light() {
			if(lit)
				return;
			lit = true;
			StartCoroutine(Fade(LIT_ALPHA, 0.15f));
		}
		
		public void Dim() {
			if(!lit)
				return;
			lit = false;
			StartCoroutine(Fade(DIM_ALPHA, 0.15f));
		}
 
		public void Hurt(){
			StartCoroutine(HurtCoro());
		}
		
		public IEnumerator HurtCoro(){
			yield return StartCoroutine(FadeColor(Color.red, 0.05f));
			yield return StartCoroutine(FadeColor(Color.white, 0.25f));
		}
 
		public void FastBlink() {
			StartCoroutine(FastBlinkCoro());
		}
 
		public IEnumerator FastBlinkCoro(){
			float alpha = sprite.color.a;
			yield return StartCoroutine(Fade(1, 0.025f));
			yield return StartCoroutine(Fade(alpha, 0.025f));
		}
 
		public IEnumerator Fade(float targetAlpha, float duration)
		{
			// Waiting here means startAlpha is read only after the previous fade has ended.
			while(fading) 
				yield return null;
 
			var startAlpha = sprite.color.a;
			fading = true;
			
			double t = 0;
			while(t < duration) {
				t += Time.deltaTime;
				// On the last frame t can pass duration, but Mathf.Lerp clamps its factor, so
				// alpha lands on the target.
				var a = Mathf.Lerp(startAlpha,targetAlpha,(float)(t/duration));
				var color = sprite.color; 
				color.a = a;
				sprite.color = color;
				yield return null;
			}
			
			fading = false;
		}
		
		/// <summary>
		/// Keeps the current alpha each frame and ignores the fading flag, so it can run alongside
		/// a Fade.
		/// </summary>
		public IEnumerator FadeColor(Color targetColor, float duration)
		{
			var startColor = sprite.color;
			
			float t = 0;
			while(t < duration) {
				t += Time.deltaTime;
				var r = Mathf.Lerp(startColor.r,targetColor.r,t/duration);
				var g = Mathf.Lerp(startColor.g,targetColor.g,t/duration);
				var b = Mathf.Lerp(startColor.b,targetColor.b,t/duration);
				var a = sprite.color.a;
				sprite.color = new Color(r,g,b,a);
				yield return null;
			}
		}
 
		public void Attract(Counter counter){
			// Stops the counter and moves it onto this house's z plane before taking ownership.
			counter.rigidbody.velocity = Vector3.zero;
			var z = collider.bounds.center.z;
			var pos = counter.rigidbody.position;
			pos.z = z;
			counter.rigidbody.position = pos;
			if(counter.house)
				counter.house.Release(counter);
			counter.house = this;
			counters.Add(counter);
			// Continuous detection while the counter is fast; Settle switches back to discrete
			// once its speed drops to 0.05 or below.
			counter.rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
			StartCoroutine(Settle(counter));
		}
 
		public IEnumerator Settle(Counter counter){
			while(counter.rigidbody.velocity.magnitude > 0.05f){
				yield return fixedUpdate;
			}
			counter.rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
		}
 
		public void Release(Counter counter){
			counters.Remove(counter);
		}
 
		public void Stir(){
			foreach(var counter in counters)
				counter.rigidbody.AddExplosionForce(10000, center*Random.value, collider.bounds.extents.y*10, (0-counter.rigidbody.position.y)*0.75f);
		}
 
		public void FixedUpdate(){
			foreach(var counter in counters) {
				var direction = (counter.rigidbody.position - center).normalized;
				var speed = Vector3.Dot(counter.rigidbody.velocity, direction);
				// Drag equals the counter's outward speed clamped to 1.5..50, so counters moving
				// away are braked harder.
				counter.rigidbody.drag = Mathf.Clamp(speed, 1.5f, 50);
				
				// Clamping to 1..boardWidth keeps boardWidth / distance at 1 or more, e.g. 6 / 3 =
				// 2 for a collider height of 1.
				var distance = Mathf.Clamp(Vector3.Distance(center, counter.rigidbody.position), 1, boardWidth);
				var mult = Easing.EaseOutElastic(0.5f, 5f, boardWidth / distance);
				counter.rigidbody.AddForce((center - counter.rigidbody.position) * mult);
			}
		}
 
		public void LateUpdate(){
			
			if(id < 12 && (counters.Count == 1 || counters.Count == 2)){
				// PingPong over 0.75 gives a multiplier between 0.25 and 1.
				var alphaMult = 0.25f + Mathf.PingPong(Time.time, 0.75f);
				
				foreach(Counter counter in counters){
					var alpha = counter.sprite.color.a * alphaMult;
					var color = counter.sprite.color;
					color.a = alpha;
					counter.sprite.color = color;
				}
			}
		}
	}
