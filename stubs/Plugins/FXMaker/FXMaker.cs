// Stand-in for the FXMaker effect scripts (Nc*): the effect components the game switches on and off.
using UnityEngine;

/// <summary>Spins the object by m_vRotationValue degrees a second about its own axes.</summary>
public class NcRotation : MonoBehaviour
{
	public Vector3 m_vRotationValue = new Vector3(0f, 360f, 0f);

	void Update()
	{
		transform.localRotation = transform.localRotation * Quaternion.Euler(m_vRotationValue * Time.deltaTime);
	}
}

/// <summary>
/// After m_fDelayTime, fades the material alpha of the object's renderers (children too) from
/// m_fFromAlphaValue to m_fToMeshValue over m_fChangeTime seconds.
/// </summary>
public class NcChangeAlpha : MonoBehaviour
{
	public float m_fDelayTime;
	public float m_fChangeTime = 1f;
	public float m_fFromAlphaValue = 1f;
	public float m_fToMeshValue;

	float elapsed;

	void Start()
	{
		Restart();
	}

	public void Restart()
	{
		elapsed = 0f;
		SetAlpha(m_fFromAlphaValue);
	}

	void Update()
	{
		if (elapsed > m_fDelayTime + m_fChangeTime) return;
		elapsed += Time.deltaTime;
		if (elapsed < m_fDelayTime) return;
		float t = m_fChangeTime > 0f ? Mathf.Clamp01((elapsed - m_fDelayTime) / m_fChangeTime) : 1f;
		SetAlpha(Mathf.Lerp(m_fFromAlphaValue, m_fToMeshValue, t));
	}

	void SetAlpha(float alpha)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			Color c = r.material.color;
			c.a = alpha;
			r.material.color = c;
		}
	}
}

/// <summary>Switched on and off by the game around the ring effect; it holds no state of its own.</summary>
public class NcDuplicator : MonoBehaviour
{
}
