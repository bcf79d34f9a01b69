/*
 * Loads program settings from an XML file that sits in the executable's folder and is named after
 * the assembly, so "app.exe" reads "app.cfg.xml". The static constructor fills Current before
 * first use. When the file is missing or unreadable, it falls back to defaults and writes them
 * out. Save writes Current back to the same path.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;

public class ProgramConfig
{
    private static string ConfigFilePath;
    public static CurrentProgramConfig Current;

    static ProgramConfig()
    {
        ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location) + ".cfg.xml");
        try
        {
            Stream configStrm = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read);

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CurrentProgramConfig));
                Current = (CurrentProgramConfig)serializer.Deserialize(configStrm);
                configStrm.Close();
            }
            catch
            {
                configStrm.Close();
                Current = new CurrentProgramConfig();
                Save();
            }
        }
        catch
        {
            Current = new CurrentProgramConfig();
            Save();
        }

        // AppPath is set after loading because it is marked XmlIgnore and never comes from the
        // file.
        Current.AppPath = Path.GetDirectoryName(ConfigFilePath);
    }

    public static void Save()
    {
        // All errors are swallowed, so a failed save leaves the old file, or no file, without
        // notice.
        try
        {
            StreamWriter sw = new StreamWriter(ConfigFilePath);

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CurrentProgramConfig));
                serializer.Serialize(sw, Current);
            }
            catch (Exception)
            {
            }

            sw.Close();
        }
        catch (Exception)
        {
        }
    }


    [Serializable()]
    public class CurrentProgramConfig 
    {
        /// <summary>
        /// City is used by StoredTrainWays as the index of the city node it reads.
        /// </summary>
        public int City;
        public int SheduleSource;
        [XmlIgnore()]
        public string AppPath;
        public CurrentProgramConfig()
        {
            City = 0;
            SheduleSource = 0;
        }
    }
}
