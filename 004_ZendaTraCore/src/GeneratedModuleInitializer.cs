/*
 * Adds TrackingEventEntry to Realm's default schema types when Initialize runs, so realms opened
 * without an explicit type list include it. The second class only holds two constant strings.
 */
using System.Runtime.CompilerServices;
using Realms.Schema;

internal class RealmModuleInitializer
{
	public static void Initialize()
	{
		RealmSchema.AddDefaultTypes(new[]
		{
			typeof(ZendaTra.Core.TrackingEventEntry),
		});
	}
}

internal class ProcessedByFody
{
	internal const string FodyVersion = "3.3.5.0";
	internal const string RealmWeaver = "3.4.0.0";
}
