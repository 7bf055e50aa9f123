/*
 * One static player list for all code; callers change it in place.
 */
using System.Collections.Generic;

public static class SystemPlayers
{
	private static List<PlayerData>	s_players	= new List<PlayerData>();

	//---------------------------------------------------------------
	public static List<PlayerData>	GetPlayers()
	{
		return s_players;
	}
}
