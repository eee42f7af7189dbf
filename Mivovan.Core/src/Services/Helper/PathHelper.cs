/*
 * Turns fixed storage names from Paths into full paths under base directories that the platform
 * sets at runtime. Each resolver falls back to the bare relative name while its base is null. The
 * database, settings, licenses, keys and signatures resolve under AppDirectoryPath. Covers resolve
 * under AlternateAppDirectoryPath. Books and their temp folder prefer AlternateDataDirectoryPath.
 * The properties are computed on every read, so later changes to Paths take effect right away.
 */
using System;
using System.IO;

namespace Mivovan.Core.Services.Helper
{
	public static class PathHelper
	{
		public static string MapPath(string relativePath)
		{
			var result = Paths.AppDirectoryPath == null ? 
				relativePath : Path.Combine(Paths.AppDirectoryPath, relativePath);

			return result;
		}

		public static string AlternateMapPath(string relativePath)
		{
			var result = Paths.AlternateAppDirectoryPath == null ? 
				relativePath : Path.Combine(Paths.AlternateAppDirectoryPath, relativePath);

			return result;
		}

		public static string AlternateDataPath(string relativePath)
		{
			// Example: with no data directory and an alternate app directory of "/a", "Books"
			// becomes "/a/Books". With both unset it stays "Books".
			var firstTry = Paths.AlternateDataDirectoryPath == null ?
				Paths.AlternateAppDirectoryPath == null ?
				relativePath :
				Path.Combine(Paths.AlternateAppDirectoryPath, relativePath) :
				Path.Combine(Paths.AlternateDataDirectoryPath, relativePath);

			return firstTry;
		}

		public static string DatabasePath => MapPath(Paths.DatabaseFileName);
		public static string BundlesStoragePath => AlternateDataPath(Paths.BundlesStorageFolder);
		/// <summary>
		/// The temp folder is nested inside the books folder, giving "Books/Temp" under the same
		/// base.
		/// </summary>
		public static string BundlesTempStoragePath => AlternateDataPath(Path.Combine(Paths.BundlesStorageFolder, Paths.BundlesTempStoragePath));
		public static string CoversStoragePath => AlternateMapPath(Paths.CoversStorageFolder);
		public static string LicensesStoragePath => MapPath(Paths.LicensesStorageFolder);
		public static string KeysStoragePath => MapPath(Paths.KeysStorageFolder);
		public static string SignaturesStoragePath => MapPath(Paths.SignaturesStorageFolder);
		public static string AppSettingsPath => MapPath(Paths.AppSettingsFileName);

		public static string GetCoverPath(string catalogId)=> Path.Combine(CoversStoragePath, catalogId);
		public static string GetKeyPath(string keyNumber) => Path.Combine(KeysStoragePath, keyNumber);
		public static string GetSignaturePath(string catalogId) => Path.Combine(SignaturesStoragePath, catalogId);
		public static string GetLicensePath(string leaseId) => Path.Combine(LicensesStoragePath, leaseId);

		/// <summary>
		/// Returns its input unchanged unless replaced. None of the members shown here call it.
		/// </summary>
		public static Func<string, string> GetApplicationPath { get; set; } =
			relativePath => relativePath;
	}

	public static class Paths
	{
		public const string AppSettingsFileName = "settings.json";
		public const string DatabaseFileName = "data.db";

		public const string BundlesStorageFolder = "Books";
		public const string BundlesTempStoragePath = "Temp";
		public const string CoversStorageFolder = "Covers";
		public const string LicensesStorageFolder = "Licenses";
		public const string KeysStorageFolder = "Keys";
		public const string SignaturesStorageFolder = "Signatures";

		/// <summary>
		/// Stays null until assigned, and while it is null, MapPath returns the relative name as
		/// given.
		/// </summary>
		public static string AppDirectoryPath { get; set; }

		public static string AlternateAppDirectoryPath { get; set; }

		public static string AlternateDataDirectoryPath { get; set; }
	
	}

}
