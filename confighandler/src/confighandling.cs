/*
 * Reads one setting value from the config file of another executable in this assembly's folder,
 * walking the section group, the client settings section and the setting name.
 */
using System.Configuration;
using System.IO;
using System.Reflection;

namespace confighandler
{
    public class confighandling
    {
        public static string readConfig(string mainExeName, string sectionGroup, string section, string setting)
        {
            // For mainExeName "app", this gives "<this DLL's folder>\app.exe", whose ".config"
            // file is then opened.
            string exePath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString() + "\\" + mainExeName +
                       ".exe";
            Configuration AppConfig = ConfigurationManager.OpenExeConfiguration(exePath);
            ConfigurationSectionGroup dataSection = AppConfig.GetSectionGroup(sectionGroup);
            ClientSettingsSection Section = (ClientSettingsSection)dataSection.Sections[section];
            // Returns the text inside the setting's value XML, not the XML itself.
            return Section.Settings.Get(setting).Value.ValueXml.InnerText;
        }
    }
}
