/*
 * Keeps one SettingsEntity in memory and stores it as JSON at a fixed settings path through the
 * injected file manager. Settings stays null until LoadSettings or the setter assigns it.
 * LoadSettings reads the file when it exists. Otherwise it uses defaults: font and line size 0 on
 * small displays, 1 elsewhere. It then passes the cookie download flag on to BookUtilities.
 * SaveSettings deletes any existing file, then writes the serialized entity anew.
 */
namespace Mivovan.Core.Services.Settings
{
	using System;
	using System.IO;
	using System.Threading.Tasks;

	using KeySource.Interfaces;
	using Helper;
	using Mivovan.Core.Models;
	using Mivovan.Core.Models.Interfaces;

	using Newtonsoft.Json;

	public class AppSettings : IAppSettings
	{
		private readonly ILogger _logger;

		private SettingsEntity _settings;

		public IFileManager Filemanager { get; set; }

		public AppSettings(IFileManager fileManager, ILogger logger)
		{
			_logger = logger;
			Filemanager = fileManager;
		}

		public SettingsEntity Settings
		{
			get
			{
				return _settings;
			}

			set
			{
				_settings = value;
			}
		}

		public async Task SaveSettings()
		{
			try
			{
				if (await this.Filemanager.Exists(PathHelper.AppSettingsPath))
				{
					await this.Filemanager.DeleteFile(PathHelper.AppSettingsPath);
				}

				using (Stream stream =
					await this.Filemanager.OpenWrite(PathHelper.AppSettingsPath))
				{
					var text = JsonConvert.SerializeObject(this._settings);

					using (StreamWriter writer = new StreamWriter(stream))
					{
						writer.Write(text);
						writer.Flush();
					}
				}
			}
			catch (Exception e)
			{
				// A failed save keeps the settings in memory and passes the error to the caller.
                _logger.Debug(e);
				throw;
			}
		}

		public async Task LoadSettings()
		{
			try
			{
				if (await this.Filemanager.Exists(PathHelper.AppSettingsPath))
				{
					using (Stream stream = await Filemanager.OpenRead(PathHelper.AppSettingsPath))
					{
						var serializer = JsonConvert.DeserializeObject<SettingsEntity>(new StreamReader(stream).ReadToEnd());
						// On small displays a loaded LineSize is forced to 0, while FontSize keeps
						// its saved value.
						if (DisplayMetric.IsSmallDisplay)
						{
							serializer.LineSize = 0;
						}
						this._settings = serializer;
					}
				}
				else
				{
					this._settings = new SettingsEntity()
					{
                        FontSize = DisplayMetric.IsSmallDisplay ? 0 : 1,
                        LineSize = DisplayMetric.IsSmallDisplay ? 0 : 1
                    };

				}
			}
			catch (Exception e)
			{
				// A read or parse failure falls back to the same defaults as a missing file and is
				// only logged.
				this._settings = new SettingsEntity()
				{
                    FontSize = DisplayMetric.IsSmallDisplay ? 0 : 1,
                    LineSize = DisplayMetric.IsSmallDisplay ? 0 : 1
				};
				_logger.Debug(e);
			}
            // Every path ends here, copying the cookie download flag into the static BookUtilities
            // setting.
            BookUtilities.DownloadCookies = Settings.DownloadCookies;
		}
    }
}
