/*
 * Exposes the public entry points that can check for a newer package database, install it through
 * an updater window, and then load the package. Each public method first runs the caller gate. The
 * async variants then hand the shared core to the thread pool. The core decides whether an update
 * check runs and picks a default file name from the catalog version. It reads the installed
 * version from the encrypted file's header and asks SoftwareUpdateChecker for updates. Only after
 * that does it load the file with or without CAN FD.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using static Melmevo.Core.Win.Helper;
using Melmevo.Core.Updater;
using Melmevo.WPF.Controls;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

#nullable enable
namespace Melmevo.CanPackage.Win
{
	public static class CANPackage
	{
		public static async Task<PackageData> CheckForUpdatesAndLoadAsync
		(
			string fileName = "",
			int? DefaultCatalogVersion = default(int?)
		)
		{
			// The gate must run before Task.Run, because on a pool thread the stack would no
			// longer contain the caller's frames.
			CryptoCallerGate.EnsureAuthorizedCaller();
			return await Task.Run(() => CheckForUpdatesAndLoadCore(fileName, DefaultCatalogVersion));
		}

		public static PackageData CheckForUpdatesAndLoad
		(
			string fileName = "",
			int? DefaultCatalogVersion = default(int?)
		)
		{
			CryptoCallerGate.EnsureAuthorizedCaller();
			return CheckForUpdatesAndLoadCore(fileName, DefaultCatalogVersion);
		}

		private static PackageData CheckForUpdatesAndLoadCore
		(
			string fileName = "",
			int? DefaultCatalogVersion = default(int?)
		)
		{
			// When a specific filename is provided without an explicit catalog version,
			// the caller has chosen a database and the update check must not fire.
			// A catalog version of 0 counts as no explicit version.
			if (!(!string.IsNullOrEmpty(fileName)
						&& (DefaultCatalogVersion == null
						|| DefaultCatalogVersion == 0)))
			{
				// Null, 0, or a value that no PackageVersion member defines all become 1, for
				// example 7 when no member has the value 7. A defined nonzero value is kept as it
				// is.
				PackageVersion defaultCatalogVersion = (PackageVersion)(DefaultCatalogVersion == null || DefaultCatalogVersion == 0 || !Enum.IsDefined(typeof(PackageVersion), (PackageVersion)DefaultCatalogVersion) ? 1 : (int)DefaultCatalogVersion);
				// An explicit file name is kept as given, and only an empty one is replaced by the
				// default name for the catalog version.
				fileName = string.IsNullOrEmpty(fileName) ? DefaultDatabaseFile(defaultCatalogVersion) : fileName;
				UpdateIfRequired(fileName, defaultCatalogVersion);
			}

			return Melmevo.CanPackage.CANPackage.Load(fileName);
		}

		private static string DefaultDatabaseFile(PackageVersion? defaultCatalogVersion)
		{
			if (defaultCatalogVersion != null)
				switch (defaultCatalogVersion)
				{
					case PackageVersion.Version5:
						return Melmevo.CanPackage.CANPackage.V5PackageName;
					case PackageVersion.Version4:
						return Melmevo.CanPackage.CANPackage.V4PackageName;
					case PackageVersion.Version2Only:
						return Melmevo.CanPackage.CANPackage.V2PackageName;
				}

			// Catalog versions other than the three listed, including null, fall back to the
			// generic package name.
			return Melmevo.CanPackage.CANPackage.PackageName;
		}

		private static void UpdateIfRequired(string fileName, PackageVersion ExpectedCatalogVersion)
		{
			// When the file is missing or its header is empty, this yields the expected catalog
			// version with a file version of 0.
			var (PackageVersion, fileVersion) = GetVersionNumbers(fileName, ExpectedCatalogVersion);

			// A bare file name gives an empty directory string here.
			var temp = SoftwareUpdateChecker.CheckVehicleEcuDatabase((ushort)fileVersion,
														Path.GetDirectoryName(fileName),
														(int)PackageVersion);

			// The updater window is opened only when exactly one update entry comes back; no
			// entries or several entries skip the update.
			if (temp != null && temp.Count == 1)
			{
				// The window is built and run through the application dispatcher, which is needed
				// for a WPF window. Invoke waits for the delegate, so the later Load reads the
				// file only after the download has finished.
				ApplicationCurrentDispatcher.Invoke(() =>
				{
					var updateWindow = new UpdaterWindow(temp,
																new System.Collections.Generic.List<PluginSettingInstallationEntity>(),
																new System.Collections.Generic.List<OfflineHelpContentInstallationEntity>(),
																null)
					{
						UpdatesPreChecked = false,
						DontShutDownAfterInstall = true,
						AutomaticShutDown = false
					};
					updateWindow.DownloadUpdatesSynchronously();
					updateWindow.Close();
				});
			}
		}

		private static (ushort PackageVersion, ushort fileVersion) GetVersionNumbers(string fileName,
																					PackageVersion defaultPackageVersion)
		{
			if (File.Exists(fileName))
			{
				var code = new TripleDESEncryption();
				{
					using var memoryStream = new MemoryStream(fileName.Length);
					// The whole file is decrypted into memory before its header is read.
					code.Decrypt(fileName, memoryStream);
					memoryStream.Position = 0;
					var readerFromMemoryStream = new BinaryReader(memoryStream);
					byte length = readerFromMemoryStream.ReadByte();
					// The first byte is the package version, and the next two bytes are a
					// little-endian file version; a first byte of 0 is treated as no header.
					if (length >= 1)
					{
						return ((ushort)length, readerFromMemoryStream.ReadUInt16());
					}
				}
			}
			return ((ushort)defaultPackageVersion, 0);
		}

		public static async Task<PackageData> CheckForUpdatesAndLoadWithoutCanFDAsync
		(
			string fileName = "",
			int? DefaultCatalogVersion = default(int?)
		)
		{
			// As in the other async entry point, the gate runs before Task.Run while the caller is
			// still on the stack.
			CryptoCallerGate.EnsureAuthorizedCaller();
			return await Task.Run(() => CheckForUpdatesAndLoadWithoutCanFDCore(fileName, DefaultCatalogVersion));
		}

		public static PackageData CheckForUpdatesAndLoadWithoutCanFD
		(
			string fileName = "",
			int? DefaultCatalogVersion = default(int?)
		)
		{
			CryptoCallerGate.EnsureAuthorizedCaller();
			return CheckForUpdatesAndLoadWithoutCanFDCore(fileName, DefaultCatalogVersion);
		}

		private static PackageData CheckForUpdatesAndLoadWithoutCanFDCore
		(
			string fileName = "",
			int? DefaultCatalogVersion = default(int?)
		)
		{
			// Same logic as CheckForUpdatesAndLoad: skip the update check when a specific
			// filename is provided and no explicit catalog version was chosen.
			if (!(!string.IsNullOrEmpty(fileName)
						&& (DefaultCatalogVersion == null
						|| DefaultCatalogVersion == 0)))
			{
				PackageVersion defaultCatalogVersion = (PackageVersion)(DefaultCatalogVersion == null || DefaultCatalogVersion == 0 || !Enum.IsDefined(typeof(PackageVersion), (PackageVersion)DefaultCatalogVersion) ? 1 : (int)DefaultCatalogVersion);
				fileName = string.IsNullOrEmpty(fileName) ? DefaultDatabaseFile(defaultCatalogVersion) : fileName;
				UpdateIfRequired(fileName, defaultCatalogVersion);
			}

			// Apart from the load call here, this core follows the same steps as
			// CheckForUpdatesAndLoadCore.
			return Melmevo.CanPackage.CANPackage.LoadWithoutCanFD(fileName);
		}

	}
}
