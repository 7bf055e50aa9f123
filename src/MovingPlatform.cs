using UnityEngine;


public class MovingPlatform : MonoBehaviour {
	private	Rigidbody body;
	public	float	m_speed;
	public	float	m_flipTime;
	private	bool	flip;
	private	float	m_flipTimer;

	// Use this for initialization
	void Start () {
		body = GetComponent<Rigidbody>();
	}
	
	// Update is called once per frame
	void Update () {
		m_flipTimer -= Time.deltaTime;
		// The timer starts at zero, so the first frame flips and motion begins toward positive x.
		if (m_flipTimer < 0.0f)
		{
			m_flipTimer= m_flipTime;
			flip = ! flip;
		}
		
		// Only x is replaced, so y and z keep their motion.
		Vector3 vel = body.velocity;
		vel.x = flip ? m_speed : -m_speed;
		body.velocity = vel;
	}
}
