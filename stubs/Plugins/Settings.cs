// Stand-in for Xam.Plugins.Settings (not served here): the app's settings store, kept in a JSON file as a phone keeps its preferences.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue);
		bool AddOrUpdateValue(string key, string value);
	}
}

namespace Plugin.Settings
{
	using Plugin.Settings.Abstractions;

	public static class CrossSettings
	{
		/// <summary>The file the store is kept in.</summary>
		public static string FilePath { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
			"AppSettings", "settings.json");

		public static ISettings Current { get; } = new FileSettings();

		class FileSettings : ISettings
		{
			readonly object gate = new object();

			/// <summary>
			/// Rereads the whole JSON file on every get and set and keeps no copy in memory, where
			/// the plugin reads the platform's preference store; a file holding JSON null counts as
			/// empty.
			/// </summary>
			Dictionary<string, string> Load() => File.Exists(FilePath)
				? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
				: new Dictionary<string, string>();

			void Save(Dictionary<string, string> values)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
			}

			public string GetValueOrDefault(string key, string defaultValue)
			{
				lock (gate)
					return Load().TryGetValue(key, out var value) ? value : defaultValue;
			}

			public bool AddOrUpdateValue(string key, string value)
			{
				lock (gate)
				{
					var values = Load();
					values[key] = value;
					Save(values);
					return true;
				}
			}
		}
	}
}
