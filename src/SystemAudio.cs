/*
 * Play gives each cue a new scene object named after it, with an AudioSource taking the cue's clip
 * and loop and started at once. StopFade registers a source to lose its present volume evenly over
 * the given seconds, through the instance Awake stored; each Update lowers every registered source
 * by speed times deltaTime, then stops and forgets it at zero.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Plays cues on sources of their own and fades sources out, a step each frame.
/// </summary>
public class SystemAudio : MonoBehaviour
{
	private static SystemAudio				s_instance		= null;

	private Dictionary<AudioSource, float>	m_fadeSpeeds	= new Dictionary<AudioSource, float>();		// Volume lost per second.

	//---------------------------------------------------------------
	void Awake()
	{
		s_instance = this;
	}

	//---------------------------------------------------------------
	public static AudioSource	Play(AudioCue cue)
	{
		AudioSource source	= new GameObject(cue.name).AddComponent<AudioSource>();

		source.clip			= cue.m_clip;
		source.loop			= cue.m_loop;
		source.Play();

		return source;
	}

	//---------------------------------------------------------------
	public static void			StopFade(AudioSource source, float seconds)
	{
		s_instance.m_fadeSpeeds[source] = source.volume / seconds;
	}

	//---------------------------------------------------------------
	void Update()
	{
		// Loops over a copy of the keys, as sources are removed inside the loop.
		foreach (AudioSource source in new List<AudioSource>(m_fadeSpeeds.Keys))
		{
			source.volume -= m_fadeSpeeds[source] * Time.deltaTime;

			if (source.volume <= 0.0f)
			{
				source.volume = 0.0f;
				source.Stop();
				m_fadeSpeeds.Remove(source);
			}
		}
	}
}
