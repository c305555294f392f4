/*
 * Stores string preferences as small text files in the application's isolated user store, one file
 * per preference at "prefix/name". The prefix is used as a directory, so a group of preferences
 * shares one folder. Writes replace the whole file, reads return null when the file is absent, and
 * the delete methods report results as booleans rather than throwing.
 */
using MvvmCross;
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace MDSS_Project
{
	public class PreferencesService : IPreferencesService
    {
        public PreferencesService()
        {
        }

        public void SetPreference (string prefPrefix, string prefName, string prefValue)
        {
            // The prefix becomes a directory in the store and the name a file inside it, created
            // on first use.
            string directory = prefPrefix;
            string file = directory + "/" + prefName;

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication ()) {
                if (!store.DirectoryExists (directory))
                    store.CreateDirectory (directory);

                // FileMode.Create truncates an existing file, so a shorter value fully replaces a
                // longer one.
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.Create, store)) {
                    StreamWriter writer = new StreamWriter (stream);

                    writer.Write (prefValue.ToCharArray (), 0, prefValue.ToCharArray().Length);
                    // Flushed before the stream is disposed so the buffered characters reach the
                    // file.
                    writer.Flush ();
                }
            }
        }

		public string GetPreference(string prefPrefix, string prefName) {
            string file = prefPrefix + "/" + prefName;
            // Stays null when the preference was never set, which lets callers tell "missing"
            // apart from an empty value.
            string result = null;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(file))
                {
                    using (var stream = new IsolatedStorageFileStream(file, FileMode.Open, store))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            return result;
		}

		/// <summary>
		/// Returns true only when a file existed and was deleted; a missing file or an error during
		/// deletion gives false.
		/// </summary>
		public bool DeletePreference(string prefPrefix, string prefName) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (store.FileExists(prefPrefix + "/" + prefName))
                    {
                        store.DeleteFile(prefPrefix + "/" + prefName);
                        return true;
                    }
                } catch (Exception)
                {
                }
            }

			return false;
		}

		public bool DeletePreferenceGroup(string prefPrefix) {
            using (IsolatedStorageFile.GetUserStoreForApplication())
            {
            }

            return true;
		}

		/// <summary>
		/// Removes only files one level inside each top-level directory, then the directory; an
		/// error on one directory is skipped and the rest still run, and the method returns true
		/// regardless.
		/// </summary>
		public bool DeleteAllPreferences() {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var directories = store.GetDirectoryNames();
                foreach (var dir in directories)
                {
                    try
                    {
                        var files = store.GetFileNames(dir + "/*");
                        foreach (var file in files)
                        {
                            store.DeleteFile(dir + "/" + file);
                        }

                        store.DeleteDirectory(dir);
                    }
                    catch (Exception)
                    {}
                }
            }

            return true;
        }
    }
}
