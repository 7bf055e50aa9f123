/*
 * Holds one player's active flag and character object, set once in the constructor and read
 * through getters; SystemPlayers keeps the list of them.
 */
using UnityEngine;

public class PlayerData
{
	private bool			m_active;
	private GameObject		m_gameObject;		// The player's character.

	//---------------------------------------------------------------
	public PlayerData(bool active, GameObject gameObject)
	{
		m_active		= active;
		m_gameObject	= gameObject;
	}

	//---------------------------------------------------------------
	public bool			GetActive()
	{
		return m_active;
	}

	//---------------------------------------------------------------
	public GameObject	GetGameObject()
	{
		return m_gameObject;
	}
}
