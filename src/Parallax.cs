/*
 * Shifts an object by its camera's movement since Start, scaled by m_parralaxMultiplier, while
 * keeping any movement made by other code; a multiplier of 0.5 moves it 5 units when the camera
 * moves 10.
 */
using UnityEngine;

using ex2D;

public class Parallax : MonoBehaviour
{
	[SerializeField] private float m_parralaxMultiplier;

	private Transform m_transform = null;

	private Vector2 m_offsetPos = Vector2.zero;
	private Vector2 m_cachedPos = Vector2.zero;

	private Vector2 m_originalCameraPos = Vector2.zero;

	//---------------------------------------------------------------
	void Start()
	{
		m_transform = transform;

		m_originalCameraPos = SystemGame.GetCamera().transform.position;

		// Called once here so the object is placed before the first frame.
		Update();
	}
	
	//---------------------------------------------------------------
	void Update()
	{
		// Position minus what was written last frame is movement made by other code, and it is
		// added to the offset.
		m_offsetPos = m_offsetPos + ((Vector2)m_transform.position - m_cachedPos);

		m_cachedPos = m_offsetPos + (((Vector2)SystemGame.GetCamera().transform.position - m_originalCameraPos) * m_parralaxMultiplier); 

		m_transform.position = m_cachedPos.WithZ(m_transform.position.z);
	}
}
