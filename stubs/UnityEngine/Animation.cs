// Stand-in for the Unity engine: the legacy Animation component and its per-clip states.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

		public AnimationClip clip { get; set; }

		// The state of the clip of that name; null when the component holds no such clip.
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (m_States.TryGetValue(name, out state)) return state;
				if (clip == null || clip.name != name) return null;
				state = new AnimationState(clip);
				m_States[name] = state;
				return state;
			}
		}
	}

	public sealed class AnimationState
	{
		internal AnimationState(AnimationClip clip) { this.clip = clip; }

		public AnimationClip clip { get; private set; }
		public string name { get { return clip.name; } }
		public float speed { get; set; } = 1f;
	}
}
