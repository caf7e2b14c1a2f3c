using System;
using System.Xml;
using System.IO;
using System.Security;

namespace InstHost
{
	public class AppSettings
	{

		public bool Uninstall { get; set; }
		public string DefaultSelected { get; set; }

		protected static string defaultPath;
		protected static AppSettings instance = null;
		static AppSettings()
		{
			defaultPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.xml");
		}
		public static AppSettings Instance
		{
			get
			{
				if (instance == null)
					instance = new AppSettings();
				return instance;
			}
		}
		public void Load()
		{
			Load(defaultPath);
		}
		public void Load(string path)
		{
			try
			{
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(path);
				if (doc.DocumentElement != null)
					foreach (XmlNode node in doc.DocumentElement.ChildNodes)
						if (node.Name == "Uninstall") Uninstall = bool.Parse(node.InnerText);
						else if (node.Name == "DefaultSelected") DefaultSelected = node.InnerText;
			}
			catch { }
		}
		public bool Save()
		{
			return Save(defaultPath);
		}
		public bool Save(string path)
		{
			XmlNode node;
			try
			{
				var doc = new XmlDocument();
				doc.LoadXml("<setup></setup>");
				node = doc.CreateElement("Uninstall");
				node.InnerText = Uninstall.ToString();
				if (doc.DocumentElement != null) doc.DocumentElement.AppendChild(node);
				node = doc.CreateElement("DefaultSelected");
				node.InnerText = DefaultSelected;
				if (doc.DocumentElement != null) doc.DocumentElement.AppendChild(node);
				doc.Save(path);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
