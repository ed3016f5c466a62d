/*
 * IsSet is true when the two values share any bit, so a zero flag always gives false.
 */
using System;

// Helpers for [Flags] enums.
public static class FlagsHelper
{
	public static bool IsSet<T>(T flags, T flag) where T : struct, IConvertible
	{
		return (Convert.ToInt64(flags) & Convert.ToInt64(flag)) != 0;
	}
}
