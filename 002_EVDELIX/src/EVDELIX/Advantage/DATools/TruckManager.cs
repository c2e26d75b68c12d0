/*
 * Keeps a set of truck data sets keyed by uid and fills them from ".log" imports, a binary
 * workspace file or per-truck cache files. It then feeds a list box, two date pickers and a map
 * from them. Most actions run on a worker thread held in actionThread. Progress, status text and
 * summary refreshes go out through three events, and list box and picker changes are passed to the
 * UI thread through the parent form's Invoke. loadConfigurationFile reads ini.xml to build the
 * data point templates and summary keys that every truck uses when ProcessData draws it and adds
 * to the shared SummaryData. With caching on, each import or workspace load writes a per-uid .dat
 * file, and a truck marked Cached is read back from that file before it is drawn, extended or
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using EVDELIX.Advantage.DATools.data_source;

namespace EVDELIX.Advantage.DATools
{
    // Custom Event Arguments
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Text of one message, in the "Method=..., Message=..., Type=..." form that every
        /// StatusMessage call in this class builds.
        /// </summary>
        public string status { get; set; }
    }
    public class ActionEventArgs : EventArgs
    { 
        /// <summary>
        /// With done false this is a progress step in percent, such as 100 / truckCount per truck.
        /// The end of an action is sent as 0.0 with done true.
        /// </summary>
        public double status { get; set; }
        public bool done { get; set; }
    }
    public class SummaryEventArgs : EventArgs
    {
        /// <summary>
        /// The manager's own Summary object is passed by reference, so a handler sees the same
        /// instance the next ProcessData call will change.
        /// </summary>
        public SummaryData sum { get; set; }
    }

    /// <summary>
    /// Totals shared by all trucks. loadConfigurationFile fills the keys, and ProcessData receives
    /// the object by ref each time a truck is drawn.
    /// </summary>
    public class SummaryData
    {
        /// <summary>
        /// The key is the item's position among all items in ini.xml, tagged or not, so keys can
        /// have gaps. Tags on items 1 and 3 only give keys 1 and 3.
        /// </summary>
        public Dictionary<int, string> ActionIndexes;
        public Dictionary<string, double> SummaryMain;
        public long Points;
        /// <summary>
        /// Starts at 30, and Clear leaves it unchanged.
        /// </summary>
        public int TimeBetweenPoints;

        public SummaryData()
        {
            ActionIndexes = new Dictionary<int, string>();
            SummaryMain = new Dictionary<string, double>();
            Points = 0;
            TimeBetweenPoints = 30;
        }

        public void Clear()
        {
            // The keys are copied first because assigning to a dictionary while enumerating its
            // Keys throws. The keys are kept and only the values, with Points, are reset to zero.
            foreach (string key in SummaryMain.Keys.ToList())
                SummaryMain[key] = 0.0;
            Points = 0;
        }
     }  

    /// <summary>
    /// One entry per ini.xml data item. The can* flags are set when the configuration loads, and
    /// the gMap* flags each time SetConfig runs.
    /// </summary>
    public class DataPointTemplate
    {
        public string name;
        public int type;
        /// <summary>
        /// A plain string, or a string[] split on commas when type is 1.
        /// </summary>
        public object units;
        public bool gMapInclude;
        public bool gMapTotal;
        /// <summary>
        /// loadConfigurationFile sets exactly one of canInclude and canTotal for each item.
        /// </summary>
        public bool canInclude;
        public bool canTotal;

        public DataPointTemplate(string n, int t, object u)
        {
            name = n;
            type = t;
            units = u;
        }
    }

    /// <summary>
    /// Its dictionary of trucks is the single owner of truck data. The list box shows each truck's
    /// description, and selection is mapped back to a uid through getUidFromDescription.
    /// </summary>
    class TruckManager
    {

        /// <summary>
        /// Lets ContainerAdd call itself again on the UI thread through parent.Invoke.
        /// </summary>
        private delegate void ContainerAddCallback(string text);
        private ListBox container;

        /// <summary>
        /// Cache folder under the roaming application data folder. The constructor creates it, and
        /// getCachePath keeps every cache file inside it.
        /// </summary>
        private static string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sample Vendor\\DAT\\";

        /// <summary>
        /// These three events are raised from the calling thread and from worker threads, so
        /// handlers that touch controls must marshal their work themselves.
        /// </summary>
        public event EventHandler OnStatusMessage;
        public event EventHandler OnActionUpdate;
        public event EventHandler OnSummaryUpdateReq;

        private Dictionary<string, TruckDataSet> trucks;
        public List<DataPointTemplate> TemplateData;

        /// <summary>
        /// Description of the most recently imported or workspace-loaded truck, set on the worker
        /// thread.
        /// </summary>
        public string LastLoadedTruck = "";

        public SummaryData Summary = new SummaryData();

        /// <summary>
        /// Only the most recently started worker is kept. Starting another action replaces the
        /// reference, so CancelCurrentAction reaches only the latest one.
        /// </summary>
        private Thread actionThread;

        // Config defaults in case the file is not found
        private string roundTo = "n2";
        private int maxMapPoints = 10;
        private int fileChunkSize = 10;
        private bool useCache = true;

        /// <summary>
        /// "-1" means no truck is shown. ChangeView sets it, TruckDelete and ClearAll reset it, and
        /// RefreshDataSet does nothing while it holds "-1".
        /// </summary>
        private string activeUID = "-1";
        /// <summary>
        /// Used only to Invoke control updates onto the UI thread.
        /// </summary>
        private Form parent;

        private DateTimePicker filterHigh, filterLow;

        private googleMaps googleMap;

        /// <summary>
        /// The ref parameters are only read, and the fields keep the same control objects. Trucks
        /// and templates stay empty until loadConfigurationFile and an import or workspace load
        /// run.
        /// </summary>
        public TruckManager(ref ListBox box, ref googleMaps m, ref DateTimePicker filterL, ref DateTimePicker filterH, MainForm parent)
        {

            container = box;
            this.parent = parent;
          
            this.trucks = new Dictionary<string,TruckDataSet>();
            this.TemplateData = new List<DataPointTemplate>();
            this.filterHigh = filterH;
            this.filterLow = filterL;

            googleMap = m;

            if (!System.IO.Directory.Exists(tempPath))
                System.IO.Directory.CreateDirectory(tempPath); 
        }

        /// <summary>
        /// Call this after loadConfigurationFile, because flags are set only on templates that
        /// already exist. Each truck then gets the updated template list, followed by the
        /// parameterless SetTemplate.
        /// </summary>
        public void SetConfig(string round, int points, int fileSize, bool cache, List<string> show, List<string> avg)
        {
           this.roundTo = round;
           this.maxMapPoints = points;
           this.fileChunkSize = fileSize;
           this.useCache = cache;

           // The flags follow the lists: a name left out of show or avg clears its flag.
           foreach (DataPointTemplate p in TemplateData)
           {
               p.gMapInclude = show.Contains(p.name);
               p.gMapTotal = avg.Contains(p.name);
           }

           foreach (TruckDataSet ds in trucks.Values)
           {
               ds.SetTemplate(TemplateData);
               ds.SetTemplate();
           }

        }

        /// <summary>
        /// Redraws the active truck with the current settings. FileAdd calls it when update is
        /// true.
        /// </summary>
        public void RefreshDataSet()
        {
            if (activeUID == "-1")
                return;

            // The truck is taken now, so a later delete or change of the active truck cannot
            // fail the lookup on the worker.
            TruckDataSet truck = trucks[activeUID];
            // On the worker the steps run in order: clear the map, set rounding, let ProcessData
            // fill the map and Summary, center the route, raise the summary event, then report
            // done.
            this.actionThread = new Thread(() =>
            {
                StatusMessage("Timer");
                googleMap.ClearMap();
                truck.RoundTo = roundTo;
                truck.ProcessData(maxMapPoints, ref googleMap, ref Summary);
                StatusMessage("Method=TruckManager::RefreshDataSet, Message=Map Layer Updated for " + truck.uid + ", Type=Notice");
                googleMap.CenterRoute();
                UpdateSummary();

                ActionUpdate(0.0, true);
            });
            this.actionThread.Start();
        }

        /// <summary>
        /// A worker stopped here never reaches its closing ActionUpdate(0.0, true) call, because
        /// none of the worker bodies catch the abort.
        /// </summary>
        public void CancelCurrentAction()
        {
            if (actionThread != null && actionThread.IsAlive)
                actionThread.Abort();
        }

        /// <summary>
        /// ini.xml is a relative path, so it is looked up in the current working directory. A
        /// missing file keeps the old templates, but a parse failure happens after
        /// TemplateData.Clear and leaves it empty.
        /// </summary>
        public void loadConfigurationFile()
        {
            if (!File.Exists("ini.xml"))
            {
                StatusMessage("Method=TruckManager::loadConfigurationFile, Message=No ini.xml file found, Type=Error");
                return;
            }

            TemplateData.Clear();

            XDocument xml;
            try
            {
                xml = XDocument.Load("ini.xml");
            }
            catch (Exception e)
            {
                StatusMessage("Method=TruckManager::loadConfigurationFile, Message=Could not load configuration file: " + e.Message + ", Type=Error");
                return;
            }

            var data = xml.Root.Element("data");
            if (data == null)
            {
                StatusMessage("Method=TruckManager::loadConfigurationFile, Message=Could not load data point config out of ini.xml, Type=Error");
                return;
            }

            // Counts every item, so it matches the item's position in TemplateData.
            int i = 0;
            foreach (var elem in data.Elements("item"))
            {
                // The type, units and name elements are required. A missing element, or a type
                // that is not a number, throws out of this method.
                int type = Convert.ToInt32(elem.Element("type").Value);

                object units = elem.Element("units").Value;
                // Type 1 units become an array, so "a,b" yields two entries.
                if (type == 1)
                    units = (units.ToString().Split(','));

                var p = new DataPointTemplate
                (
                    elem.Element("name").Value,
                    type,
                    units
                );

                // A total of 1 marks the item as totalable. Any other number, or no total element
                // at all, marks it as includable.
                if (elem.Element("total") != null)
                {
                    // Args are filler, type, and [x] can be included in analytics
                    if (Convert.ToInt32(elem.Element("total").Value) == 1)
                        p.canTotal = true;
                    else
                        p.canInclude = true;
                }
                else
                {
                    p.canInclude = true;
                }

                TemplateData.Add(p);

                // Used for defining the summary manager dictionary
                if (elem.Element("tag") != null)
                {

                    var tag = elem.Element("tag").Value.ToString().Trim();

                    // Tags of two characters or fewer are ignored, so "ab" is skipped and "abc" is
                    // kept. A repeated tag resets its value to 0 and gains a second index.
                    if (tag.Length > 2)
                    {
                        Summary.ActionIndexes[i] = tag;
                        Summary.SummaryMain[tag] = 0.0;
                    }
                }

                i++;
            }

            // These four distance keys are present after every successful load, whatever tags the
            // items carry. A tag with one of these names shares its entry.
            Summary.SummaryMain["autodist"]  = 0.0;
            Summary.SummaryMain["mandist"]   = 0.0;
            Summary.SummaryMain["pwdist"]    = 0.0;
            Summary.SummaryMain["aicedist"]  = 0.0;

            StatusMessage("Method=TruckManager::loadConfigurationFile, Message=Config file loaded, Type=Notice");

        }

        /// <summary>
        /// ClearAll runs before the file check, so a missing workspace file still leaves the
        /// workspace empty.
        /// </summary>
        public void LoadWorkspace(String project)
        {
            // clear any active project before opening
            ClearAll();
            StatusMessage("Method=TruckManager::LoadWorkspace, Message=Loading Workspace from " + project + ", Type=Notice");

            if (!File.Exists(project))
            {
                StatusMessage("Method=TruckManager::LoadWorkspace, Message=No workspace found, Type=Error");
                ActionUpdate(0.0, true);
                return;
            }

            // The worker reads an Int32 truck count, then that many trucks in the order
            // SaveWorkspace wrote them.
            this.actionThread = new Thread(() =>
            {
                using (var fs = new FileStream(project, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);

                    int truckCount = br.ReadInt32();
                    // Integer division, so 3 trucks give 33 per truck and the steps add up to 99
                    // before the done update.
                    int inc = 100 / truckCount;

                    for (int i = 0; i < truckCount; i++)
                    {
                        // Created with empty ids and a step of "30". The dictionary key is
                        // truck.uid as read by Deserialize.
                        var truck = new TruckDataSet("", "", "30");
                        truck.SetTemplate(TemplateData);
                        // Truck events are re-raised with the manager as sender, so subscribers
                        // need to attach only to the manager.
                        truck.OnStatusMessage += (s, a) => {
                            if (OnStatusMessage != null)
                                OnStatusMessage(this, a);
                        };
                        truck.OnActionUpdate += (s, a) =>
                        {
                            if (OnActionUpdate != null)
                                OnActionUpdate(this, a);
                        };



                        truck.Deserialize(ref br);

                        // uids must be unique within the file, because Dictionary.Add throws on a
                        // repeated key.
                        trucks.Add(truck.uid, truck);
                        // As after an import, the cache file mirrors the truck.
                        if (useCache)
                            writeCache(truck, getCachePath(truck.uid));
                        // ContainerAdd waits on the UI thread through Invoke before the loop moves
                        // on.
                        ContainerAdd(truck.description);

                        LastLoadedTruck = truck.description;

                        ActionUpdate(inc, false);

                    }
                    br.Close();
                    br.Dispose();
                    fs.Close();
                }
                StatusMessage("Method=TruckManager::LoadWorkspace, Message=Workspace Loaded, Type=Notice");

                ActionUpdate(0.0, true);

            });
            this.actionThread.Start();
        }

        /// <summary>
        /// With no trucks it reports done and leaves any existing file untouched.
        /// </summary>
        public void SaveWorkspace(String project)
        {
            if (this.trucks.Count == 0)
            {
                ActionUpdate(0.0, true);
                return;
            }

            // Computed on the calling thread before the worker starts, and it uses the same
            // integer division as LoadWorkspace.
            var inc = 100 / (this.trucks.Count);

            this.actionThread = new Thread(() =>
            {
                // A cached truck holds only part of its data in memory, so it is reloaded from its
                // cache file before the workspace file is opened. A missing cache file aborts the
                // save and leaves an existing workspace file as it was.
                foreach (TruckDataSet truck in this.trucks.Values)
                {
                    if (truck.Cached && !readCache(truck))
                    {
                        StatusMessage("Method=TruckManager::SaveWorkspace, Message=No Cache File, Type=Error");
                        ActionUpdate(0.0, true);
                        return;
                    }
                }

                // FileMode.Create truncates an existing file. The layout is an Int32 count
                // followed by each truck's Serialize output, which LoadWorkspace reads back in the
                // same order.
                using (var fs = new FileStream(project, FileMode.Create, FileAccess.ReadWrite))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    bw.Write(this.trucks.Count);

                    foreach (TruckDataSet truck in this.trucks.Values)
                    {
                        truck.Serialize(ref bw);

                        ActionUpdate(inc, false);
                    }
                    bw.Close();
                    bw.Dispose();

                }
                StatusMessage("Method=TruckManager::SaveWorkspace, Message=Workspace Saved, Type=Notice");
                ActionUpdate(0.0, true);

            });
            this.actionThread.Start();
        }


        // Load file & parse header
        public void FileAdd(string filename, bool update)
        {

            // The extension check ignores case, so ".LOG" is taken too.
            if (!Path.GetExtension(filename).Equals(".log", StringComparison.OrdinalIgnoreCase))
            {
                // This check runs before any worker starts, so a wrong extension reports done at
                // once on the calling thread.
                StatusMessage("Method=TruckManager::FileAdd, Message=Unsupported datalog type, Type=Error");
                ActionUpdate(0.0, true);
                return;
            }

            this.actionThread = new Thread(() =>
            {

                if (!File.Exists(filename))
                {
                    StatusMessage("Method=TruckManager::FileAdd, Message=Could not find file for upload, Type=Error");
                    ActionUpdate(0.0, true);
                    return;
                }

                string file;
                try
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        file = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                catch (Exception e)
                {
                    StatusMessage("Method=TruckManager::FileAdd, Message=File Read Error: " + e.Message + ", Type=Error");
                    ActionUpdate(0.0, true);
                    return;
                }

                
                // Split by line & check if file is valid
                var lines = file.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Releases the full text once it has been split into lines.
                file = "";

                // The first line is the header and the second must be exactly twelve dashes.
                // Splitting uses Environment.NewLine, so on Windows a file with bare "\n" endings
                // becomes one line and is rejected.
                if (lines.Length < 2 || lines[1] != "------------")
                {
                    StatusMessage("Method=TruckManager::FileAdd, Message=Unsupported datalog type, Type=Error");
                    ActionUpdate(0.0, true);
                    return;
                }
                // Matches name="value" pairs, where the name is letters or digits and the value
                // runs lazily to the next quote. uid="T100" tid="AB" ts="15" gives three pairs.
                Regex r = new Regex("([a-z0-9]+)\\=\\\"(.*?)\\\"", RegexOptions.IgnoreCase);
                MatchCollection mc = r.Matches(lines[0]);
                // ts stays "30" when the header has no ts pair.
                string uid = "", tid = "", ts = "30";

                lines = lines.Slice(2, lines.Length);

                // Populate new dictionary
                var templateSource = new Dictionary<string, string>();

                foreach (Match m in mc)
                {
                    if (m.Success)
                    {
                        switch (m.Groups[1].Value.Trim())
                        {
                            case "uid":
                                uid = m.Groups[2].Value.Trim();
                                break;
                            case "tid":
                                tid = m.Groups[2].Value.Trim();
                                break;
                            case "ts":
                                ts = m.Groups[2].Value.Trim();
                                break;
                            default:
                                // Any other pair goes to the truck's template source, keyed by its
                                // trimmed name.
                                templateSource.Add(m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim());
                                break;
                        }
                    }
                }
                // Both uid and tid must be at least two characters long.
                if (uid.Length < 2 || tid.Length < 2)
                {
                    StatusMessage("Method=TruckManager::FileAdd, Message=Unable to parse header, Type=Error");
                    ActionUpdate(0.0, true);
                    return;
                }

                // getCachePath returns null when the uid would resolve outside the cache folder,
                // for example when it contains "..\". That case gets the same header error.
                string cachePath = useCache ? getCachePath(uid) : null;
                if (useCache && cachePath == null)
                {
                    StatusMessage("Method=TruckManager::FileAdd, Message=Unable to parse header, Type=Error");
                    ActionUpdate(0.0, true);
                    return;
                }

                // A new uid creates a truck from this header. For a known uid the file is only
                // appended, and this header's ts and extra pairs are not used.
                if (!trucks.ContainsKey(uid))
                {

                    var ds = new TruckDataSet(uid, tid, ts);
                    ds.SetTemplate(templateSource, TemplateData);

                    ds.OnStatusMessage += (s, a) =>
                    {
                        if (this.OnStatusMessage != null)
                            this.OnStatusMessage(this, a);
                    };
                    ds.OnActionUpdate += (s, a) =>
                    {
                        if (this.OnActionUpdate != null)
                            this.OnActionUpdate(this, a);
                    };
                    ds.AppendData(filename, lines);

                    trucks.Add(uid, ds);
                    ContainerAdd(ds.description);
                }
                else
                {
                    // A truck switched to its cache is read back first, so the new file joins
                    // its points.
                    if (trucks[uid].Cached)
                        readCache(trucks[uid]);
                    trucks[uid].AppendData(filename, lines);
                }
                LastLoadedTruck = trucks[uid].description;

                // The cache file is rewritten after every import, so it always holds the truck's
                // full current data.
                if (useCache)
                    writeCache(trucks[uid], cachePath);
                StatusMessage("Method=TruckManager::FileAdd, Message=File successfully imported for truck " + uid + ", Type=Notice");

                mc = null;
                lines = null;

                ActionUpdate(0.0, true);

                // Starts another worker from this one and replaces actionThread. It redraws the
                // active truck, which may not be the truck just imported.
                if (update)
                {
                    RefreshDataSet();
                }
            });
            this.actionThread.Start();
        }

        /// <summary>
        /// Runs on the UI thread and acts on the selected list item. The truck's cache file is left
        /// on disk.
        /// </summary>
        public void TruckDelete()
        {
            if (container.SelectedItem == null)
                return;

            string uid = getUidFromDescription(container.SelectedItem.ToString());

            if (uid == null)
            {
                StatusMessage("Method=TruckManager::TruckDelete, Message=Truck not found, Type=Notice");
                return;
            }

            // Reset before removal so a later ChangeView does not try to switch the removed truck
            // to its cache through trucks[activeUID].
            activeUID = "-1";

            trucks.Remove(uid);
            container.Items.RemoveAt(container.SelectedIndex);
            // When the list becomes empty, ClearAll also clears the map and zeroes the summary.
            if (container.Items.Count != 0)
                container.SelectedIndex = 0;
            else
                ClearAll();

            StatusMessage("Method=TruckManager::TruckDelete, Message=Deleted truck " + uid + " from system, Type=Notice");
        }

        /// <summary>
        /// TemplateData and the Summary keys stay in place, and only the values are zeroed. Cache
        /// files are not removed.
        /// </summary>
        public void ClearAll()
        {
            trucks.Clear();
            container.Items.Clear();
            googleMap.ClearMap();
            activeUID = "-1";
            Summary.Clear();
            StatusMessage("Method=TruckManager::ClearAll, Message=Workspace Cleared, Type=Notice");

            UpdateSummary();

        }

        /// <summary>
        /// Bounds are passed as yyyyMMddHHmmss numbers, so 5 Mar 2014 12:30:00 becomes
        /// 20140305123000. The filter and the redraw both run on the worker.
        /// </summary>
        public void Filter(DateTime start, DateTime end)
        {
            string uid = getUidFromDescription(container.SelectedItem.ToString());

            if (uid == null)
            {
                ActionUpdate(0.0, true);
                StatusMessage("Method=TruckManager::TruckDelete, Message=Truck not found, Type=Notice");
                return;
            }

            this.actionThread = new Thread(() =>
            {
                trucks[uid].ApplyFilter(Convert.ToInt64(start.ToString("yyyyMMddHHmmss")), Convert.ToInt64(end.ToString("yyyyMMddHHmmss")));

                googleMap.ClearMap();
                trucks[uid].RoundTo = roundTo;
                trucks[uid].ProcessData(maxMapPoints, ref googleMap, ref Summary);
                googleMap.CenterRoute();

                UpdateSummary();

                ActionUpdate(0.0, true);
            });

            this.actionThread.Start();
        }

        /// <summary>
        /// Passing -1, -1 to ApplyFilter removes the filter, and ChangeView then redraws the truck
        /// and resets the date pickers.
        /// </summary>
        public void ClearFilter()
        {

            string uid = getUidFromDescription(container.SelectedItem.ToString());

            if (uid == null)
            {
                ActionUpdate(0.0, true);
                StatusMessage("Method=TruckManager::TruckDelete, Message=Truck not found, Type=Notice");
                return;
            }

            trucks[uid].ApplyFilter(-1, -1);
            ChangeView();
        }

        /// <summary>
        /// DumpData runs on the worker, and its lines overwrite any existing file.
        /// </summary>
        public void TruckExport(string filename)
        {

            string uid = getUidFromDescription(container.SelectedItem.ToString());

            if (uid == null)
            {
                ActionUpdate(0.0, true);
                StatusMessage("Method=TruckManager::TruckExport, Message=Truck not found, Type=Notice");
                return;
            }

            this.actionThread = new Thread(() =>
            {
                string[] data = trucks[uid].DumpData();

                File.WriteAllLines(filename, data);

                data = null;

                ActionUpdate(0.0, true);
            });

            this.actionThread.Start();
        }

        /// <summary>
        /// The selection is read on the calling thread, and loading and drawing run on the worker.
        /// </summary>
        public void ChangeView()
        {

            string uid = getUidFromDescription(container.SelectedItem.ToString());

            if (uid == null)
            {
                StatusMessage("Method=TruckManager::truckSelectedIndexChanged, Message=Truck not found, Type=Notice");
                return;
            }

            StatusMessage("Method=TruckManager::truckSelectedIndexChanged, Message=Got signal to change to truck " + uid + " from " + activeUID + ", Type=Notice");

            this.actionThread = new Thread(() =>
            {

                // A cached truck is reloaded from disk before drawing, even when the cache has been
                // turned off since. If the file is missing, the worker reports done without drawing.
                if (trucks[uid].Cached && !readCache(trucks[uid]))
                {
                    StatusMessage("Method=TruckManager::ChangeView, Message=No Cache File, Type=Error");
                    ActionUpdate(0.0, true);
                    return;
                }

                // The previous truck is switched to its cache only when caching is on and a
                // different truck is being shown.
                if (activeUID != "-1" && activeUID != uid && useCache)
                    trucks[activeUID].SwitchToCache();

                activeUID = uid;

                // Resets both pickers to the truck's full date span through Invoke before the map
                // is drawn.
                SetDateRange(uid);
                googleMap.ClearMap();
                trucks[uid].RoundTo = roundTo;
                trucks[uid].ProcessData(maxMapPoints, ref googleMap, ref Summary);
                googleMap.CenterRoute();

                UpdateSummary();

                ActionUpdate(0.0, true);

            });

            this.actionThread.Start();

        }

        /// <summary>
        /// Converts a yyyyMMddHHmmss value. The input needs at least 12 characters.
        /// </summary>
        private DateTime tsToDateTime(string timeStamp)
        {
            if (timeStamp == "-1")
                return DateTime.Now;

            // The input is read as yyyyMMddHHmm..., and seconds are dropped. For example,
            // "20140305123000" becomes "03/05/2014 12:30". That string is parsed month first
            // whatever the current culture.
            string datetime = timeStamp.Substring(4, 2) + "/" + timeStamp.Substring(6, 2) + "/" + timeStamp.Substring(0, 4) + " " + timeStamp.Substring(8, 2) + ":" + timeStamp.Substring(10, 2);

            return Convert.ToDateTime(datetime, System.Globalization.CultureInfo.InvariantCulture);
        }

        // Reads a truck back from its cache file; false when there is none.
        private bool readCache(TruckDataSet truck)
        {
            // A null path or a missing file both return false without changing the truck.
            string cacheFile = getCachePath(truck.uid);
            if (cacheFile == null || !File.Exists(cacheFile))
                return false;

            using (var fs = new FileStream(cacheFile, FileMode.Open, FileAccess.Read))
            {
                BinaryReader br = new BinaryReader(fs);
                truck.Deserialize(ref br);
                br.Close();
            }
            return true;
        }

        // Rewrites a truck's cache file in full, so it mirrors the truck's current data.
        private void writeCache(TruckDataSet truck, string cachePath)
        {
            // FileMode.Create truncates the file, so an older, longer cache leaves nothing behind.
            using (var fs = new FileStream(cachePath, FileMode.Create, FileAccess.ReadWrite))
            {
                BinaryWriter bw = new BinaryWriter(fs);
                truck.Serialize(ref bw);
                bw.Close();
            }
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix check, so uid "T100" gives tempPath
        /// + "T100.dat" and a uid that climbs out of the folder gives null. Invalid path characters
        /// also return null through the catch.
        /// </summary>
        private static string getCachePath(string uid)
        {
            try
            {
                string baseDir = Path.GetFullPath(tempPath);
                string full = Path.GetFullPath(Path.Combine(baseDir, uid + ".dat"));
                if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return null;
                return full;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Linear search in which the first truck whose isDescription matches wins. Null means the
        /// text belongs to no truck.
        /// </summary>
        private string getUidFromDescription(string desc)
        {
            foreach (var t in trucks)
                if (t.Value.isDescription(desc))
                    return t.Key;

            return null;
        }

        /// <summary>
        /// With no subscribers the message is dropped.
        /// </summary>
        private void StatusMessage(string msg)
        {
            if (this.OnStatusMessage == null)
                return;

            var args = new StatusEventArgs();
            args.status = msg;

            this.OnStatusMessage(this, args);
        }

        /// <summary>
        /// Public, so callers outside the class can report progress or completion through the same
        /// event.
        /// </summary>
        public void ActionUpdate(double tick, bool end)
        {
            if (this.OnActionUpdate == null)
                return;

            var args = new ActionEventArgs();
            args.status = tick;
            args.done = end;

            this.OnActionUpdate(this, args);
        }

        /// <summary>
        /// The "queued" status message goes out only when a summary handler is attached.
        /// </summary>
        private void UpdateSummary()
        {
            if (this.OnSummaryUpdateReq == null)
                return;

            var args = new SummaryEventArgs();
            args.sum = Summary;

            StatusMessage("Method=TruckManager::UpdateSummary, Message=Summary Update Request Queued, Type=Notice");

            this.OnSummaryUpdateReq(this, args);
        }


        private delegate void SetDateRangeCallback(string uid);
        /// <summary>
        /// Runs on the UI thread. A call from a worker re-enters itself through parent.Invoke and
        /// blocks until it finishes.
        /// </summary>
        private void SetDateRange(string uid)
        {
            if (this.filterLow.InvokeRequired)
            {
                var d = new SetDateRangeCallback(SetDateRange);
                parent.Invoke(d, new object[] { uid });
            }
            else
            {
                // Both pickers are first narrowed to a one-hour window in 1900. MaxDate is then
                // set before MinDate, so a new range is never rejected for having MinDate after
                // MaxDate.
                filterLow.MinDate = Convert.ToDateTime("1/1/1900 1:00:00 AM");
                filterLow.MaxDate = Convert.ToDateTime("1/1/1900 2:00:00 AM");

                filterHigh.MinDate = Convert.ToDateTime("1/1/1900 1:00:00 AM");
                filterHigh.MaxDate = Convert.ToDateTime("1/1/1900 2:00:00 AM");

                filterLow.MaxDate = tsToDateTime(trucks[uid].MaxDate.ToString());
                filterLow.MinDate = tsToDateTime(trucks[uid].MinDate.ToString());
                // Together with the high picker set to MaxDate below, this selects the truck's
                // full date span.
                filterLow.Value = filterLow.MinDate; // set low max for trail window

                filterHigh.MaxDate = tsToDateTime(trucks[uid].MaxDate.ToString());
                filterHigh.MinDate = tsToDateTime(trucks[uid].MinDate.ToString());
                filterHigh.Value = filterHigh.MaxDate; // set high min
            }
        }

        private void ContainerAdd(string text)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.container.InvokeRequired)
            {
                var d = new ContainerAddCallback(ContainerAdd);
                // Invoke blocks the worker until the UI thread has added the item.
                parent.Invoke(d, new object[] { text });
            }
            else
            {
                this.container.Items.Add(text);
            }
        }


   }
}
