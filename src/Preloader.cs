/*
 * Runs at startup before the game scene loads. It hashes every .dll under the folder above the
 * data path and quits if a file whose lowercased name appears in protectedDlls matches none of
 * that name's MD5/SHA1 pairs. It then brings up the Steam API, gets and begins an auth session
 * ticket for the local user and checks the app license, quitting on any failure. On success the
 * object survives scene loads, publishes the Steam account ID and persona name as statics, and
 * loads the GameLoader scene. While the API is initialized, FixedUpdate pumps Steam callbacks and
 * OnDestroy shuts the API down.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System;

public class Preloader : MonoBehaviour
{
	const uint steamAppId = 0u; // placeholder

	public static UInt64 steamUserID;
	public static string steamUserName;
	SteamDataHelper steamDataHelper;
	bool initialized;

	/// <summary>
	/// Buffer the auth session ticket is written into; pcbTicket receives how many of its 1024
	/// bytes were used.
	/// </summary>
	byte[] ticket = new byte[1024];
	uint pcbTicket = 0;
	HAuthTicket authTicket;

	[System.Serializable]
	public class ProtectedDllEntry
	{
		public string Name;
		public byte[] md5;
		public byte[] sha1;
	}
	public ProtectedDllEntry[] protectedDlls;
	public bool updateDlls = false;

	/// <summary>
	/// Copies length elements starting at index into a new array; Array.Copy throws if the range
	/// runs past the end of data.
	/// </summary>
	public static T[] SubArray<T>(T[] data, int index, int length)
	{
		T[] result = new T[length];
		Array.Copy(data, index, result, 0, length);
		return result;
	}

	/// <summary>
	/// Logs the build string and each command-line argument; this runs before Start performs the
	/// checks.
	/// </summary>
	void Awake()
	{
		Debug.Log("Starting game..1.0 rev.20111");
		foreach (string s in System.Environment.GetCommandLineArgs())
		{
			Debug.Log("Argument.." + s);
		}
	}

	/// <summary>
	/// Compares element by element and returns false on a length mismatch without scanning; both
	/// arguments must be non-null or the Length access throws.
	/// </summary>
	bool CompareByteArrays(byte[] a1, byte[] a2)
	{
		if (a1.Length != a2.Length)
		{
			return false;
		}
		for (int i = 0; i < a1.Length; i++)
		{
			if (a1[i] != a2[i])
			{
				return false;
			}
		}
		return true;
	}

	// Use this for initialization
	protected void Start()
	{
		Debug.Log("Contacting Steam..");
		// Searches from the parent of the data folder, so every DLL in the install tree, including
		// subfolders, is visited.
		string[] files = Directory.GetFiles(Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')), "*.dll", SearchOption.AllDirectories);
		for (int i = 0; i < files.Length; i++)
		{
			using (var md5 = MD5.Create())
			{
				using (var sha1 = SHA1.Create())
				{
					using (var stream = File.OpenRead(files[i]))
					{

						byte[] md5data = md5.ComputeHash(stream);
						byte[] sha1data = sha1.ComputeHash(stream);
						// Keeps the part after the last backslash and lowercases it, so names in
						// protectedDlls must be lowercase to match.
						string filename = files[i].Substring(files[i].LastIndexOf('\\') + 1).ToLower();
						bool fileFound = false;
						bool correctHash = false;
						// A name may appear in several entries; the file passes if any one entry
						// matches both hashes, and a DLL whose name is not listed is not checked.
						for (int j = 0; j < protectedDlls.Length; j++)
						{
							if (protectedDlls[j].Name == filename)
							{
								fileFound = true;
								bool currentHashCorrect = true;
								currentHashCorrect &= CompareByteArrays(protectedDlls[j].md5, md5data);
								currentHashCorrect &= CompareByteArrays(protectedDlls[j].sha1, sha1data);

								correctHash |= currentHashCorrect;
							}
						}
						if (fileFound && !correctHash)
						{
							Application.Quit();
							return;
						}
					}
				}
			}
		}

		try
		{
			// If Steam reports the game must be relaunched through the client, this process exits
			// and the client starts it again.
			if (SteamAPI.RestartAppIfNecessary(new AppId_t(steamAppId)))
			{
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e) // We catch this exception here, as it will be the first occurrence of it.
		{
			Debug.LogError("[Steamworks] Could not load [lib]steam_api.dll/so/dylib" + e, this);
			Application.Quit();
			return;
		}
		Debug.Log("Initializing SteamAPI..");
		initialized = SteamAPI.Init(); // this is required to initialize the Steam Client API. There are other failure modes such as out of memory, a corrupt DLL/SO/DYLIB or mismatched SteamAPI_### function. We use a Try/catch block above to specifically catch the case if the DLL cannot be found, as that may be a common naïve failure mode if the redistributable files are not included.
		if (!initialized)
		{
			Debug.LogError("[Steamworks] SteamAPI_Init() failed", this);
			Application.Quit();
			return;
		}

		Debug.Log("Getting Auth ticket..");
		authTicket = SteamUser.GetAuthSessionTicket(ticket, 1024, out pcbTicket);
		if ((authTicket == HAuthTicket.Invalid) | (pcbTicket == 0))
		{
			Debug.LogError("[Steamworks] auth session ticket is invalid", this);
			Application.Quit();
			return;
		}
		Debug.Log("Starting Auth Session..");
		EBeginAuthSessionResult auth = SteamUser.BeginAuthSession(ticket, (int)pcbTicket, SteamUser.GetSteamID());
		// Retries only while Steam reports a duplicate request: attempts-- > 0 allows three more
		// calls one second apart, so startup can block for up to three seconds; any other non-OK
		// result quits.
		int attempts = 3;
		while (auth == EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest && attempts-- > 0)
		{
			Debug.LogError("[Steamworks] Can't begin auth session - " + auth, this);
			Thread.Sleep(1000);
			auth = SteamUser.BeginAuthSession(ticket, (int)pcbTicket, SteamUser.GetSteamID());

		}
		if (auth != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
		{
			Application.Quit();
			return;
		}
		Debug.Log("Checking license..");
		EUserHasLicenseForAppResult license = SteamUser.UserHasLicenseForApp(SteamUser.GetSteamID(), SteamUtils.GetAppID());
		if (license != EUserHasLicenseForAppResult.k_EUserHasLicenseResultHasLicense)
		{
			Debug.LogError("[Steamworks] User don't have license for app - " + license, this);
			Application.Quit();
			return;
		}
		Debug.Log("License OK");
		// Kept across scene loads so Steam callbacks keep running and the API is shut down when
		// this object is finally destroyed.
		DontDestroyOnLoad(gameObject);

		// Only the 32-bit account ID part of the Steam ID is stored, widened into the UInt64
		// field.
		steamUserID = SteamUser.GetSteamID().GetAccountID().m_AccountID;
		steamUserName = SteamFriends.GetPersonaName();
		steamDataHelper = new SteamDataHelper();
		steamDataHelper.TotalHours();
		Debug.Log("Loading..");
		SceneManager.LoadScene("GameLoader");
	}

	// OnDestroy will only be called on game objects that have previously been active.
	protected void OnDestroy()
	{
		if (initialized)
		{
			Debug.Log("Destroying SteamAPI");
			SteamAPI.Shutdown();
		}
	}

	/// <summary>
	/// Steam callbacks are dispatched at the fixed-update rate, and only after Init succeeded.
	/// </summary>
	protected void FixedUpdate()
	{
		if (initialized)
		{
			SteamAPI.RunCallbacks();
		}
	}
}
