// The library reads its texts from numeric string tables that are hidden from a reader. These
// classes are written without a table and without a decoder: each lookup returns its id as
// given (as digits for a numeric id), and no plain text stands in its place.

/// <summary>
/// Numeric string table of the internals (TelegramFramingAndTracing.cs, ReadWriteRequestSet).
/// </summary>
internal static class MessageResources
{
	internal static string abd(int id)
	{
		return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	internal static string Get(int id)
	{
		return abd(id);
	}
}

/// <summary>
/// Numeric string table of the data servers' descriptions.
/// </summary>
internal static class ResourceStrings
{
	internal static string GetString(int id)
	{
		return MessageResources.abd(id);
	}
}

/// <summary>
/// Ids of the data server's system texts.
/// </summary>
internal enum TextIDs
{
	ALREADY_RUNNING,
	TIME_IS_NOT_ALLOWED_TO_BE_ZERO_OR_NEGATIVE,
	SEPERATION
}

/// <summary>
/// Numeric string table of the data server's system texts.
/// </summary>
internal static class PLCcomSystemText
{
	internal static string GetString(int id)
	{
		return MessageResources.abd(id);
	}
}

namespace PLCcom.Global
{
	/// <summary>
	/// Numeric string table of the connector registry's texts.
	/// </summary>
	internal static class Localization
	{
		internal static string GetText(int id)
		{
			return MessageResources.abd(id);
		}
	}
}

namespace PLCcomForS7
{
	/// <summary>
	/// String table keyed by text ids; the id is returned as given.
	/// </summary>
	internal static class GlobalDefines
	{
		internal static string Get_egt(string id)
		{
			return id;
		}
	}
}
