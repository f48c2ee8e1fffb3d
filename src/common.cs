/**
 * @brief Definitions shared by the game clients
 */
public static class common {

	//! @brief Game commands raised as Photon event codes (Photon keeps 200 and up for its own events)
	public enum enClientServerCommands : byte {
		PlayerX = 1,
		PlayerO = 2,
		PreGame = 3,
		PreMatch = 4,
		XPlay = 5,
		OPlay = 6,
		XWins = 7,
		OWins = 8,
		PostGame = 9
	}
}
