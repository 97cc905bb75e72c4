/*
 * Keeps running compression statistics (bytes in, bytes out and operation counts) in an in-memory
 * map keyed by an enum, and persists them as "Key=value" lines in a .dat file under the roaming
 * application-data folder. UpdateStatistic takes a named, system-wide mutex, reloads the file,
 * applies one operation's sizes and rewrites the file, so concurrent processes update the
 * statistics one after another. When no .dat file exists yet, loading seeds the values by summing
 * numeric settings from older XML user.config files. Read, parse and save failures are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using JALRIVIO.JPEGMini.Common.Utils;
using JALRIVIO.JpegMini.Common;
using JALRIVIO.JPEGMini.Common;
using SmartAssembly.SmartExceptionsCore;

namespace JALRIVIO.JPEGmini.JPEGminiTool
{
    class DataPersistant
    {
        /// <summary>
        /// Static and reassigned by every LoadDataLocked and UpdateStatistic call; the shared mutex
        /// name, not this instance, is what ties separate instances and processes to one lock.
        /// </summary>
        private static Mutex _syncObject;

        /// <summary>
        /// Maps the names written by SaveData (Keys.ToString()) and found in user.config back to
        /// enum values. An unknown name is skipped in GetPreviousStatistic but throws, and is
        /// logged, in SetDataFromFile.
        /// </summary>
        private readonly Dictionary<String, Keys> _stringToKeys = new Dictionary<string, DataPersistant.Keys>()
        {
            {Keys.LastInput.ToString(), Keys.LastInput},
            {Keys.TotalInput.ToString(), Keys.TotalInput},
            {Keys.LastOutput.ToString(), Keys.LastOutput},
            {Keys.TotalOutput.ToString(), Keys.TotalOutput},
            {Keys.TotalCount.ToString(), Keys.TotalCount},
            {Keys.SessionInput.ToString(), Keys.SessionInput},
            {Keys.SessionOutput.ToString(), Keys.SessionOutput},
            {Keys.SessionCount.ToString(), Keys.SessionCount}
        };
        /// <summary>
        /// A key that was never set reads as 0 through GetData.
        /// </summary>
        private readonly Dictionary<Keys, UInt64> _settingsData = new Dictionary<Keys, UInt64>();

        private const string AppName = "JPEGMiniPlugin";
        private const string DefaultLightroomFolderName = "JPEGminiTool.exe";
        private const string DefaultPhotoshopFolderName = "JPEGminiToolCmd.exe";
        private ProcessResult _result;

        /// <summary>
        /// Overwrites an existing key or adds a new one, logging every change.
        /// </summary>
        internal void SetData(Keys key, UInt64 val)
        {
            LoggerService.Current.LogInfo(String.Format("setting {0} to {1}", key, val));

            if (_settingsData.Keys.Any(currentKey => key == currentKey))
            {
                _settingsData[key] = val;
            }
            else
            {
                _settingsData.Add(key, val);
            }
        }

        /// <summary>
        /// The 0 default for a missing key lets Increment and the totals in UpdateData start
        /// counting from zero.
        /// </summary>
        internal UInt64 GetData(Keys key)
        {
            if (!_settingsData.Keys.Any(currentKey => key == currentKey))
            {
                return 0;
            }

            return _settingsData[key];
        }

        /// <summary>
        /// Read-add-write on top of GetData's default: incrementing an absent key by 1 stores 1.
        /// </summary>
        internal void Increment(Keys key, UInt64 n)
        {
            SetData(key, GetData(key) + n);
        }

        /// <summary>
        /// Returns as soon as the task starts, so the data may not be loaded yet when this returns.
        /// </summary>
        internal void LoadDataAsync()
        {
            var task = new Task(LoadDataLocked);
            task.Start();
        }

        /// <summary>
        /// Reads the file between Program.Lock on the named mutex and its release, the same lock
        /// UpdateStatistic holds around its read-modify-write.
        /// </summary>
        internal void LoadDataLocked()
        {
            _syncObject = new Mutex(false, "JPEGMiniPluginStatistic");
            Program.Lock(_syncObject);

            LoadDataFromFile();

            _syncObject.ReleaseMutex();
        }

        /// <summary>
        /// Reads the same path that SaveData writes. Lines are merged into _settingsData rather
        /// than replacing it, so keys missing from the file keep their earlier values.
        /// </summary>
        internal void LoadDataFromFile()
        {
            try
            {
                var fileName = ProductInfo.ProductName + ".dat";
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var path = Path.Combine(appData, ProductInfo.ProductName);
                path = Path.Combine(path, fileName);

                LoggerService.Current.LogInfo("fileName: " + fileName);
                LoggerService.Current.LogInfo("appData: " + appData);
                LoggerService.Current.LogInfo("path: " + path);
                
                // Without a .dat file, values come from older settings instead; they reach a .dat
                // file only through a later SaveData.
                if (!File.Exists(path))
                {
                    LoggerService.Current.LogInfo("Loading previous statistic: " + path);
                    GetPreviousStatistic();
                    return; 
                }
                // Open the file to read from.
                using (StreamReader sr = File.OpenText(path))
                {
                    string s;
                    while ((s = sr.ReadLine()) != null)
                    {
                        SetDataFromFile(s);
                    }
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                LoggerService.Current.LogError(String.Format("Error reading file: {0}", e));
            }
        }

        /// <summary>
        /// Sums numeric settings from every user.config under matching folders and stores those
        /// whose names are known statistic keys.
        /// </summary>
        void GetPreviousStatistic()
        {
            const string configurationFile = "user.config";
            // The folder-name fragment depends on the product: one value for "JPEGminiTool" and
            // another for any other product name.
            string searchMask = ProductInfo.ProductName == "JPEGminiTool" ? DefaultLightroomFolderName : DefaultPhotoshopFolderName;
            // Turns the roaming application-data path into the local one by text replacement, then
            // looks in the fixed subfolder named here.
            var configurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Replace("Roaming", "Local"), "JALRIVIO_Ltd");
            if (!Directory.Exists(configurationPath))
            {
                LoggerService.Current.LogInfo("Previous statistic doesn't exist: ");
                return;
            }

            var directories = Directory.GetDirectories(configurationPath);
            if (!directories.Any())
            {
                return;
            }

            var values = new Dictionary<string, UInt64>();

            foreach (var dir in directories)
            {
                // Each directory has its own try block, so a malformed config file is logged and
                // the other directories still count.
                try
                {
                    if (!dir.Contains(searchMask))
                        continue;
                    var directory = new DirectoryInfo(dir);
                    foreach (var file in directory.GetFiles(configurationFile, SearchOption.AllDirectories))
                    {
                        var doc = new XmlDocument();
                        doc.Load(file.FullName);
                        foreach (XmlElement element in doc.GetElementsByTagName("setting"))
                        {
                            if (element.Attributes["name"] != null)
                            {
                                var newKey = element.Attributes["name"].Value;
                                // A setting whose value is not a non-negative 32-bit integer is
                                // not a statistic and is skipped.
                                uint value;
                                if (!uint.TryParse(element.InnerText, out value))
                                    continue;
                                // The same setting in several files is summed, e.g. TotalCount 5
                                // in one file and 3 in another gives 8.
                                if (values.Any(pair => pair.Key == newKey))
                                {
                                    values[newKey] += value;
                                }
                                else
                                {
                                    values.Add(newKey, value);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerService.Current.LogError(String.Format("Error parsing  previous statistic file: {0}  ", e));
                }
            }
            try
            {
                foreach (var name in values.Keys)
                {
                    // A setting name not found in _stringToKeys is not a statistic and is skipped.
                    Keys key;
                    if (_stringToKeys.TryGetValue(name, out key))
                        SetData(key, values[name]);
                }
            }
            catch (Exception e)
            {
                LoggerService.Current.LogError(String.Format("Error reading  previous statistic file: {0}", e));
            }
        }
        /// <summary>
        /// Parses one "Name=value" line; for example, "TotalCount=12" sets Keys.TotalCount to 12.
        /// An unknown name or a non-numeric value throws, which is caught and logged, and the line
        /// is skipped.
        /// </summary>
        void SetDataFromFile(string line)
        {
            if (String.IsNullOrEmpty(line))
            {
                return;
            }
            if (!line.Contains("="))
            {
                return;
            }

            try
            {
                // Only the first two parts are used, so "a=b=c" reads as name "a" and value "b".
                var parts = line.Split('=');
                string name = parts[0];
                string value = parts[1];
                SetData(_stringToKeys[name], UInt64.Parse(value));
            }
            catch (Exception e)
            {
                LoggerService.Current.LogError(String.Format("Error parsing file: {0}", e));
            }
        }

        [DoNotObfuscate]
        public enum Keys
        {
            LastOutput,
            TotalOutput,
            LastInput,
            TotalInput,
            TotalCount,
            SessionInput,
            SessionOutput,
            SessionCount,
        };

        /// <summary>
        /// File.Create truncates any existing file, so the file ends up holding exactly the keys in
        /// _settingsData, one per line, in the format SetDataFromFile reads.
        /// </summary>
        internal void SaveData()
        {
            var fileName = ProductInfo.ProductName + ".dat";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductInfo.ProductName);
            path = Path.Combine(path, fileName);

            try
            {
                using (FileStream fs = File.Create(path))
                {
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        foreach (var key in _settingsData.Keys)
                        {
                            w.WriteLine(String.Format("{0}={1}", key, _settingsData[key]));
                        }
                        w.Close();
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                LoggerService.Current.LogError(String.Format("Error saving file: {0}", e));
            }

            LoggerService.Current.LogDebug("End file writing");

        }

        /// <summary>
        /// Stores the result that UpdateData reads, then runs UpdateStatistic on the calling
        /// thread. A direct call to UpdateStatistic uses whatever result was stored last.
        /// </summary>
        internal void UpdateStatisticAsync(UInt64 originalFileSize, ProcessResult result)
        {
            _result = result;
            UpdateStatistic(originalFileSize);
        }

        /// <summary>
        /// The file is reloaded under the lock before updating, so counts saved by another process
        /// since the last load are kept. Then the new values are saved before the lock is released.
        /// </summary>
        internal void UpdateStatistic(UInt64 originalFileSize)
        {
            _syncObject = new Mutex(false, "JPEGMiniPluginStatistic");
            Program.Lock(_syncObject);

            LoadDataFromFile();
            UpdateData(originalFileSize);
            SaveData();
            _syncObject.ReleaseMutex();
        }

        /// <summary>
        /// Example: for a 1000-byte input that saved 300 bytes, LastInput is 1000 and TotalInput
        /// and SessionInput each grow by 1000. LastOutput is 700, SessionOutput and TotalOutput
        /// each grow by 700, and both counts grow by 1.
        /// </summary>
        void UpdateData(ulong originalFileSize)
        {
                SetData(Keys.LastInput, originalFileSize);

                var totalInput = GetData(Keys.TotalInput);
                SetData(Keys.TotalInput, totalInput + originalFileSize);

                Increment(Keys.SessionInput, originalFileSize);

                LoggerService.Current.LogDebug(String.Format("update result{0}", _result.TotalSpaceSavedInCurrentOparation));
                // A zero or negative saving counts as 0, so the output size equals the input size.
                var savedBytes = _result.TotalSpaceSavedInCurrentOparation > 0
                        ? (UInt64) _result.TotalSpaceSavedInCurrentOparation
                        : 0;

                var lastInput = GetData(Keys.LastInput);

                LoggerService.Current.LogDebug(String.Format("update lastInput{0}", lastInput));

                var lastOutput = lastInput - savedBytes;

                SetData(Keys.LastOutput, lastOutput);
                Increment(Keys.SessionOutput, lastOutput);
                Increment(Keys.TotalOutput, lastOutput);

                Increment(Keys.TotalCount, 1);
                Increment(Keys.SessionCount, 1);
        }


        /// <summary>
        /// Returns 0 when the file does not exist, otherwise its length in bytes.
        /// </summary>
        private static UInt64 GetFileSize(string path)
        {
            UInt64 originalFileSize = 0;

            if (!File.Exists(path))
            {
                return originalFileSize;
            }

            var inputFile = new FileInfo(path);
            originalFileSize = (UInt64)inputFile.Length;

            return originalFileSize;
        }
    }
}
