/*
 * Hands out log4net loggers, first loading log4net settings from a file beside this assembly while
 * no loggers exist. Both overloads share that path.
 */
using System;
using System.Reflection;
using System.IO;
using log4net;
using log4net.Config;

namespace VSTalk.Logger
{
    public static class LoggerFactory
    {
        private const string CONFIG_FILE = "log4net.config";        
        
        public static ILog Create(Type type)
        {
            // An empty logger list counts as "not configured yet"; once any logger exists, later
            // calls skip reloading.
            if(0 == LogManager.GetCurrentLoggers().Length)
            {
                // Locate config file.
                string loadedAssemblyFilePath = Assembly.GetExecutingAssembly().Location;
                string currentFolder = Path.GetDirectoryName(loadedAssemblyFilePath);
                // The file is looked up in this assembly's folder, not the working directory.
                string log4NetXmlConfigPath = Path.Combine(currentFolder, CONFIG_FILE);

                // Configure log4net logger.
                XmlConfigurator.Configure(new FileInfo(log4NetXmlConfigPath));
            }
            
            // Get and return logger.
            return LogManager.GetLogger(type);
        }

        /// <summary>
        /// Same as passing typeof(T) to the other overload.
        /// </summary>
        public static ILog Create<T>()
        {
            // Get and return logger.
            return Create(typeof(T));
        }
    }
}
