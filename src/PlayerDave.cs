/*
 * Records the mech the character is in, null when outside; Program and the tests set it.
 */
using UnityEngine;

/// <summary>
/// The player's character.
/// </summary>
public class PlayerDave : MonoBehaviour
{
	private Mech		m_inMech	= null;

	//---------------------------------------------------------------
	public Mech		GetInMech()
	{
		return m_inMech;
	}

	//---------------------------------------------------------------
	public void		SetInMech(Mech mech)
	{
		m_inMech = mech;
	}
}
