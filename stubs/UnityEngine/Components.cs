// Stand-in for the Unity engine: plain components (renderers, colliders, rigidbody, particle
// emitter). They keep their settings; nothing is drawn or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Shared = new Material[0];
		bool m_Instanced;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
			set { m_Shared = new[] { value }; m_Instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Shared.Clone(); }
			set { m_Shared = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
		}

		// The first access gives this renderer its own copies of its materials, as the engine does;
		// a renderer without one gets a blank material.
		public Material material
		{
			get
			{
				if (m_Shared.Length == 0) m_Shared = new[] { new Material() };
				return materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_Instanced)
				{
					for (int i = 0; i < m_Shared.Length; i++)
						if (m_Shared[i] != null) m_Shared[i] = new Material(m_Shared[i]) { name = m_Shared[i].name + " (Instance)" };
					m_Instanced = true;
				}
				return (Material[])m_Shared.Clone();
			}
			set { sharedMaterials = value; m_Instanced = true; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
	}

	public class Rigidbody : Component
	{
	}

	// Legacy particle emitter: keeps its emission settings; no particles are simulated.
	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
		public float minEmission { get; set; } = 50f;
		public float maxEmission { get; set; } = 50f;
	}
}
