// Stand-in for the Steamworks.NET wrapper's ids, result enums and the CallbackIdentity attribute, as the game's
// Steam code names them.
using System;

namespace Steamworks
{
	[AttributeUsage(AttributeTargets.Struct)]
	public class CallbackIdentityAttribute : Attribute
	{
		/// <summary>
		/// The number is dropped in this stub, whereas Steamworks.NET's attribute keeps it as
		/// Identity.
		/// </summary>
		public CallbackIdentityAttribute(int callbackNum)
		{
		}
	}

	/// <summary>A 64-bit Steam id; its low 32 bits are the account id.</summary>
	[Serializable]
	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		public AccountID_t GetAccountID()
		{
			return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul));
		}
	}

	[Serializable]
	public struct AccountID_t
	{
		public uint m_AccountID;

		public AccountID_t(uint value)
		{
			m_AccountID = value;
		}
	}

	[Serializable]
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	[Serializable]
	public struct HAuthTicket : IEquatable<HAuthTicket>
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);

		public uint m_HAuthTicket;

		public HAuthTicket(uint value)
		{
			m_HAuthTicket = value;
		}

		public bool Equals(HAuthTicket other)
		{
			return m_HAuthTicket == other.m_HAuthTicket;
		}

		public override bool Equals(object other)
		{
			return other is HAuthTicket && Equals((HAuthTicket)other);
		}

		public override int GetHashCode()
		{
			return m_HAuthTicket.GetHashCode();
		}

		public static bool operator ==(HAuthTicket x, HAuthTicket y)
		{
			return x.m_HAuthTicket == y.m_HAuthTicket;
		}

		public static bool operator !=(HAuthTicket x, HAuthTicket y)
		{
			return !(x == y);
		}
	}

	/// <summary>
	/// The result enums here have no members, whereas in Steamworks.NET each one lists its result
	/// codes.
	/// </summary>
	public enum EResult
	{
	}

	public enum ECheckFileSignature
	{
	}

	public enum EBroadcastUploadResult
	{
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK = 0,
		k_EBeginAuthSessionResultInvalidTicket = 1,
		k_EBeginAuthSessionResultDuplicateRequest = 2
	}

	public enum EUserHasLicenseForAppResult
	{
		k_EUserHasLicenseResultHasLicense = 0,
		k_EUserHasLicenseResultDoesNotHaveLicense = 1
	}
}
