/*
 * Static forwarders to the shared Server.license object; ReadBoolSetting returns false when the
 * looked-up page is null and otherwise needs text that bool.Parse accepts, or it throws
 * FormatException.
 */
namespace LicenseChecks
{
	internal class LicenseFlags
	{
		internal static bool IsLicensed()
		{
			bool result = ZLib.Server.license.HasExpired();
			return result;
		}

		internal static bool IsEvaluation()
		{
			bool result = ZLib.Server.license.IsActive();
			return result;
		}

		internal static bool IsLegacyModeEnabled()
		{
			bool result = ZLib.Server.license.IsLegacyModeEnabled();
			return result;
		}

		internal static bool ReadBoolSetting()
		{
			string value = ZLib.Server.license.GetPage(StringLookup.Messages.GetString(10410));
			if (value == null)
				return false;
			return bool.Parse(value);
		}

		internal static int GetLicenseLevel()
		{
			int level = ZLib.Server.license.GetRevision();
			return level;
		}
	}
}
