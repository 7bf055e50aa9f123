using UnityEngine;

/// <summary>
/// A switch inside the mech. A player flips it; the mech reads every child switch each physics
/// step.
/// </summary>
public class Control : MonoBehaviour
{
	public enum eType
	{
		WheelsLeft,
		WheelsRight,
		BodyUp,
		BodyDown,
		ThrusterLeft,
		ThrusterRight,
		ThrusterOn,
		WeaponLeft,
		WeaponRight,
		WeaponOn,
		ShieldLeft,
		ShieldRight,
		ShieldOn,
	}

	public eType		m_type;

	private bool		m_on;

	//---------------------------------------------------------------
	public bool		GetOn()
	{
		return m_on;
	}

	//---------------------------------------------------------------
	public void		ToggleSwitch()
	{
		m_on = !m_on;
	}
}
