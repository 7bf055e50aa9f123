/*
 * Gives the main camera as Camera.main finds it.
 */
using UnityEngine;

public static class SystemGame
{
	//---------------------------------------------------------------
	public static Camera	GetCamera()
	{
		return Camera.main;
	}
}
