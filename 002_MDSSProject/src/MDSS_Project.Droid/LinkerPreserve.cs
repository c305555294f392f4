using System;
using Akavache;
using Akavache.Sqlite3;

// This file will prevent the linker from stripping the specified types from
// the built output. If any stripped types are needed to run,
// they should be added here to prevent the linker from removing them.

namespace MDSS_Project.Droid {
	// Akavache
	[Preserve]
	public static class LinkerPreserve
	{
		/// <summary>
		/// The typeof reference keeps SQLitePersistentBlobCache in the build; running this
		/// constructor always throws.
		/// </summary>
		static LinkerPreserve()
		{
			// Akavache
			// akavache.sqlite3.dll
			throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
		}
	}

	public class PreserveAttribute : Attribute
	{

	}
}
