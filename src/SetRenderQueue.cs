/*
 * Overrides this renderer's material render queues at Awake, pairing material i with m_queues[i]
 * and ignoring surplus entries on either side.
 */
using UnityEngine;

/**
 * メッシュのレンダリング順序を決める。（最終的にはFrameDebuggerで描画順を見るのが良い）
 */
[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
	[SerializeField]
	protected int[] m_queues = new int[]{
		3000
	};

	protected void Awake()
	{
		Material[] materials = renderer.materials;
		for ( int i = 0; i < materials.Length && i < m_queues.Length; ++i ) {
			materials[i].renderQueue = m_queues[i];
		}
	}
}
