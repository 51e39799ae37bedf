/*
 * Exposes two appSettings values by key and passes business-layer log entries to the shared log
 * writer, tagged with the layer name BL.
 */
using System.Configuration;

namespace FT.GenericBL
{
    public static class ConfigManager
    {
        public static string WAVE_API_KEY
        {
            // The AppSettings indexer gives null when the key is absent, and no default is
            // supplied here.
            get { return ConfigurationManager.AppSettings["WAVE_API_KEY"]; }
        }
    }

    public static class GenericConfigManager
    {
        public static string ODIN_CONN_STRING
        {
            get { return ConfigurationManager.AppSettings["ODIN_CONN_STRING"]; }
        }
    }

    public static class ErrorLog
    {
        public static void WriteLog(string page, string step, string text)
        {
            FT.LogWriter.WriteLog(page, step, text, "BL");
        }
    }
}
