using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;
using TrayIcons;

namespace Startup
{
	/// <summary>Базовый класс для реализации управления сохранением и загрузкой настроек</summary>
	public abstract class SettingsBase
	{
		/// <summary>
		/// Имя папки с конфигурациями
		/// </summary>
		[Browsable(false)]
		public abstract string FolderName { get;}

		/// <summary>
		/// Имя файла конфигурации
		/// </summary>
		[Browsable(false)]
		public abstract string FileName { get;}

		#region Save

		/// <summary>Возвращает путь к папке с конфигурациями</summary>
		/// <param name="createIfNotExists">Если <see langword="true"/> и <see cref="Directory.Exists"/> возвращает <see langword="false"/> вызывает <see cref="Directory.CreateDirectory(string)"/></param>
		public virtual string GetDataDirectory(bool createIfNotExists)
		{
			// Create path to configs
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FolderName);
			// The folder sits under the user's roaming application data and is created only when
			// requested. Merely building a path never creates it.
			if (createIfNotExists
		     && !Directory.Exists(path)) // If configs folder doesn't exist
				Directory.CreateDirectory(path); // Create it
			return path;
		}

		/// <summary>Возвращает полный путь к файлу конфигурации</summary>
		/// <param name="createIfNotExists">Если <see langword="true"/> и <see cref="Directory.Exists"/> для пути, возвращаемого <see cref="GetDataDirectory"/> возвращает <see langword="false"/> вызывает <see cref="Directory.CreateDirectory(string)"/></param>
		protected string GetFilePath(bool createIfNotExists)
		{
			return Path.Combine(GetDataDirectory(createIfNotExists), FileName);
		}

		/// <summary>Сохраняет конфигурацию в <see cref="GetFilePath"/></summary>
		public void Save()
		{
			// Saving always creates the folder first, so the write does not fail on a missing
			// directory.
			SaveTo(GetFilePath(true));
		}

		/// <summary>Сохраняет конфигурацию в указанном месте</summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		protected virtual void SaveTo(string path)
		{
            ConfigDirectory root = new ConfigDirectory("Configs");
            ConfigFile file = new ConfigFile(root);

			// Subclasses fill the "Configs" root here. Whatever the root holds when this returns
			// is what gets written.
			OnSaving(root);

			file.Save(path, true);
		}

		/// <summary>Вызывается после создания рутового узла, но до сохранения файла</summary>
		/// <param name="root">Рутовый узол конфигурации</param>
		protected virtual void OnSaving(ConfigDirectory root)
		{ }

        #endregion
        #region Load

        /// <summary>Вызывается, если файл конфигурации не существует или не может быть загружен</summary>
        protected virtual void OnLoadFailed()
        {
        }

        /// <summary>Загружает все настройки из указанного файла</summary>
        protected virtual void LoadFrom(string filePath)
		{
			// A missing file is reported like a failed load, so OnLoadFailed is the single place
			// to apply defaults.
			if (!File.Exists(filePath))
			{
				OnLoadFailed();
				return;
			}
            
			try
			{
                ConfigFile file = ConfigFile.Load(filePath, null);
				OnLoaded(file.Root);
			}
			catch
			{
                // Any exception, whether from parsing or from OnLoaded itself, is swallowed and
                // routed to OnLoadFailed. Changes OnLoaded made before throwing are kept.
                OnLoadFailed();
			}
		}

		/// <summary>Вызывается после загрузки файла настроек, когда все загружано</summary>
		/// <param name="root">Рутовый узел конфигурации</param>
        protected virtual void OnLoaded(ConfigDirectory root)
        {
		}

		#endregion
	}
}
