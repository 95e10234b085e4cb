/*
 * Destroys its own GameObject once the accumulated frame time passes DestroyTime, which defaults
 * to 2 seconds.
 */
namespace UIScripts
{
	using UnityEngine;
    
	public class DestroyTimerObject : C.drataLorBehaviour
	{
		public float DestroyTime = 2.0f;
        private float timer = 0.0f;
		
		public override void OnUpdate()
		{
			timer += Time.deltaTime;
			
			// The comparison is strict, so destruction happens on the first frame after the total
			// goes past DestroyTime.
			if (DestroyTime < timer)
			{
				Destroy(this.gameObject);
			}
		}
    }
}
