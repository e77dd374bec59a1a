// Stand-in for the Steamworks.NET wrapper's SteamAPI, SteamUser, SteamFriends, SteamUtils and SteamUserStats.
// A plain stand-in for the Steam client: Init answers, an anonymous session gets a ticket that the stand-in
// accepts, no one is signed in, no stats are kept, and the licence answer always refuses.
namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>Without a Steam client there is nothing to relaunch the game through.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		public static bool Init()
		{
			return true;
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
		static uint lastTicket;

		/// <summary>Writes the ticket's number into the buffer; its length is that of the number.</summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			byte[] number = System.BitConverter.GetBytes(++lastTicket);
			System.Array.Copy(number, pTicket, number.Length);
			pcbTicket = (uint)number.Length;
			return new HAuthTicket(lastTicket);
		}

		/// <summary>Accepts a ticket that this stand-in issued.</summary>
		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			uint ticket = cbAuthTicket == 4 ? System.BitConverter.ToUInt32(pAuthTicket, 0) : 0;
			return ticket != 0 && ticket <= lastTicket ? EBeginAuthSessionResult.k_EBeginAuthSessionResultOK : EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
		}

		/// <summary>The nil id: no one is signed in.</summary>
		public static CSteamID GetSteamID()
		{
			return new CSteamID(0);
		}

		/// <summary>Always refuses: the stand-in holds no licences.</summary>
		public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID)
		{
			return EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense;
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
