// Stand-in for the Steamworks.NET wrapper's SteamAPI, SteamUser, SteamFriends, SteamUtils and SteamUserStats.
// There is no Steam client here: Init fails, no one is signed in, there is no auth ticket, no stats are kept, and
// the licence answer always refuses.
namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>Without a Steam client there is nothing to relaunch the game through.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		/// <summary>Fails: no Steam client is running.</summary>
		public static bool Init()
		{
			return false;
		}

		public static void RunCallbacks()
		{
		}

		public static void Shutdown()
		{
		}
	}

	public static class SteamUser
	{
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return HAuthTicket.Invalid;
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
		}

		/// <summary>The nil id: no one is signed in.</summary>
		public static CSteamID GetSteamID()
		{
			return new CSteamID(0);
		}

		/// <summary>Always refuses: there is no signed-in user and no licence to check.</summary>
		public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID)
		{
			return EUserHasLicenseForAppResult.k_EUserHasLicenseResultNoAuth;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return string.Empty;
		}
	}

	public static class SteamUtils
	{
		/// <summary>The invalid app id 0: no Steam client started the game.</summary>
		public static AppId_t GetAppID()
		{
			return new AppId_t(0);
		}
	}

	/// <summary>Stats and achievements of the signed-in user: with no one signed in, each call fails.</summary>
	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			return false;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return false;
		}

		public static bool SetAchievement(string pchName)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}
	}
}
