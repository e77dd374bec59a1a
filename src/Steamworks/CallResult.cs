/*
 * Mirrors native structures as managed value types so that native memory can be marshaled into
 * them field by field in declaration order, with Pack setting field alignment. Most structs carry
 * a k_iCallback constant that repeats the number given to their CallbackIdentity attribute.
 * AudioPlayback_Status is a plain enumeration, and CallbackMsg_t is the one struct with neither an
 * identity nor a constant.
 */
using System.Runtime.InteropServices;

namespace Steamworks
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(1013)]
	public struct AppProofOfPurchaseKeyResponse_t
	{
		/// <summary>
		/// The constant repeats the attribute argument, so a change to one must be made to the
		/// other.
		/// </summary>
		public const int k_iCallback = 1013;

		public EResult m_eResult;

		public uint m_nAppID;

		/// <summary>
		/// ByValTStr stores the text inline as a fixed 64-character buffer instead of a pointer, so
		/// the struct size stays fixed.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string m_rgchKey;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(210)]
	public struct AssociateWithClanResult_t
	{
		public const int k_iCallback = 210;

		public EResult m_eResult;
	}
	public enum AudioPlayback_Status
	{
		AudioPlayback_Undefined,
		AudioPlayback_Playing,
		AudioPlayback_Paused,
		AudioPlayback_Idle
	}

	/// <summary>
	/// Pack = 4 differs from the 8 used by its neighbours, so the fields following m_steamID are
	/// aligned to 4 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(334)]
	public struct AvatarImageLoaded_t
	{
		public const int k_iCallback = 334;

		public CSteamID m_steamID;

		public int m_iImage;

		public int m_iWide;

		public int m_iTall;
	}
	/// <summary>
	/// The struct has no instance fields, and Size = 1 gives it an explicit one-byte native size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8, Size = 1)]
	[CallbackIdentity(4604)]
	public struct BroadcastUploadStart_t
	{
		public const int k_iCallback = 4604;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(4605)]
	public struct BroadcastUploadStop_t
	{
		public const int k_iCallback = 4605;

		public EBroadcastUploadResult m_eResult;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct CallbackMsg_t
	{
		public int m_hSteamUser;

		public int m_iCallback;

		/// <summary>
		/// A raw native pointer sits beside the int m_cubParam and is not marshaled into a managed
		/// object.
		/// </summary>
		public System.IntPtr m_pubParam;

		public int m_cubParam;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(705)]
	public struct CheckFileSignature_t
	{
		public const int k_iCallback = 705;

		public ECheckFileSignature m_eCheckFileSignature;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(335)]
	public struct ClanOfficerListResponse_t
	{
		public const int k_iCallback = 335;

		public CSteamID m_steamIDClan;

		public int m_cOfficers;

		/// <summary>
		/// A byte keeps this flag at one byte, whereas a C# bool marshals as a four-byte value by
		/// default.
		/// </summary>
		public byte m_bSuccess;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(113)]
	public struct ClientGameServerDeny_t
	{
		public const int k_iCallback = 113;

		public uint m_uAppID;

		public uint m_unGameServerIP;

		public ushort m_usGameServerPort;

		public ushort m_bSecure;

		public uint m_uReason;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(211)]
	public struct ComputeNewPlayerCompatibilityResult_t
	{
		public const int k_iCallback = 211;

		public EResult m_eResult;

		public int m_cPlayersThatDontLikeCandidate;

		public int m_cPlayersThatCandidateDoesntLike;

		public int m_cClanPlayersThatDontLikeCandidate;

		public CSteamID m_SteamIDCandidate;
	}
}
