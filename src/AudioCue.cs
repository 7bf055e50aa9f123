using UnityEngine;

/// <summary>
/// A sound asset: a clip, and whether it loops.
/// </summary>
public class AudioCue : ScriptableObject
{
	public AudioClip	m_clip;
	public bool			m_loop;
}
