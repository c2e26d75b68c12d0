/*
 * Holds one truck's data points, parsed from text lines of the form digits, colon, comma-separated
 * fields, in a C5 tree dictionary sorted by the leading timestamp. It turns them into map markers,
 * plow and non-plow route lines, and summary totals. A field template must be set through
 * SetTemplate before lines are parsed or a stream is deserialized, because parsing, drawing,
 * dumping and serializing index values by template position and switch on each field's type code.
 * AppendData or Deserialize fill the points, ApplyFilter narrows pointsFiltered to a timestamp
 * range, and ProcessData and DumpData read only that filtered view. SwitchToCache empties the
 * points, Serialize and Deserialize move them to and from a binary stream, and progress and status
 * text leave through two events that do nothing while unsubscribed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using C5;

using GMap.NET;

namespace EVDELIX.Advantage.DATools.data_source
{
    /// <summary>
    /// Template type codes used throughout: 1 boolean, 2 number, 3 rate, 4 latitude list, 5
    /// longitude list; any other code keeps the raw string.
    /// </summary>
    class TruckDataSet
    {
        /// <summary>
        /// Set to "Truck #" plus the truck id by the constructor; isDescription compares against it
        /// and every marker's info text starts with it.
        /// </summary>
        public String description;
        public String uid;
        public String truckId;

        ///////////////////////////////////////////////
        /// events                                  ///
        ///////////////////////////////////////////////
        
        public event EventHandler OnStatusMessage;
        /// <summary>
        /// AppendData raises this once per input line, with an ActionEventArgs whose status is that
        /// line's share of 100 percent.
        /// </summary>
        public event EventHandler OnActionUpdate;

        ///////////////////////////////////////////////
        /// Member Data                             ///
        ///////////////////////////////////////////////
        
        public long MinDate = -1;
        /// <summary>
        /// Earliest and latest timestamps seen, -1 until a point is parsed or read; SwitchToCache
        /// leaves them as they are and Deserialize recomputes them.
        /// </summary>
        public long MaxDate = -1;
        /// <summary>
        /// Parsed from the constructor's string, passed on as SummaryData.TimeBetweenPoints and
        /// written by Serialize.
        /// </summary>
        public int DataPointTimestamp;
        /// <summary>
        /// Set by SwitchToCache after the points are emptied, cleared again by Deserialize.
        /// </summary>
        public bool Cached;

        /// <summary>
        /// Number of points in the current filtered view; ProcessData uses it to thin markers and
        /// to report SummaryData.Points.
        /// </summary>
        int SortCount;

        /// <summary>
        /// Names already given to AppendData, so a name is parsed at most once, even after
        /// SwitchToCache.
        /// </summary>
        List<string> files;
        /// <summary>
        /// Each key's list holds one value per template field, in template order, typed by that
        /// field's type code; for a duplicate timestamp the first point is kept.
        /// </summary>
        C5.TreeDictionary<Int64, List<Object>> points;
        /// <summary>
        /// A range view over points, reset by AppendData, SwitchToCache and Deserialize and
        /// narrowed by ApplyFilter.
        /// </summary>
        C5.IDirectedEnumerable<C5.KeyValuePair<Int64, List<Object>>> pointsFiltered;
        /// <summary>
        /// Field layout shared by all points; SetTemplate() renames its entries in place.
        /// </summary>
        List<DataPointTemplate> template;
        /// <summary>
        /// Maps raw template names to display names.
        /// </summary>
        Dictionary<String, String> hardwareNames;

        /// <summary>
        /// Numeric format for shown values; "n2" gives two decimals with group separators.
        /// </summary>
        public string RoundTo = "n2";
        /// <summary>
        /// Template position of the "Plow Down" field, or -1 when there is none; ProcessData reads
        /// that field to split the route into colored segments.
        /// </summary>
        int plowDownIndex = -1;

        ///////////////////////////////////////////////
        /// Constructor                             ///
        ///////////////////////////////////////////////

        public TruckDataSet(String uid, String tid, String ts)
        {
            this.uid = uid;
            this.truckId = tid;
            this.description = "Truck #" + tid;
            this.files = new List<string>();
            this.DataPointTimestamp = Convert.ToInt32(ts);
            this.hardwareNames = new Dictionary<string, string>();
            this.points = new TreeDictionary<Int64, List<Object>>();
            // Starts as a view over all points, so ProcessData and DumpData work before any filter
            // is applied.
            this.pointsFiltered = points.RangeAll();
        }

        ///////////////////////////////////////////////
        /// Data Processing Methods                 ///
        ///////////////////////////////////////////////

        public void SetTemplate(Dictionary<String, String> names, List<DataPointTemplate> tpl)
        {
            this.template = tpl;
            this.hardwareNames = names;
            // Renaming happens at once with the names just given; the one-argument overload only
            // stores the list.
            this.SetTemplate();
        }

        public void SetTemplate(List<DataPointTemplate> tpl)
        {
            this.template = tpl;
        }

        /// <summary>
        /// Each name with a mapping is replaced first and then compared with "Plow Down", so the
        /// field is found whether the raw name or its mapped name is "Plow Down".
        /// </summary>
        public void SetTemplate()
        {
            for (int i = 0; i < this.template.Count; ++i)
            {
                if (hardwareNames.ContainsKey(template[i].name))
                {
                    this.template[i].name = hardwareNames[template[i].name];
                }

                // set important stuff
                if (template[i].name == "Plow Down")
                {
                    plowDownIndex = i;
                }
            }
        }

        public void SwitchToCache()
        {
            StatusMessage("Method=TruckDataSet::SwitchToCache, Message=Switched " + uid + " to cache, Type=Notice");

            this.Cached = true;
            // The files list stays filled, so AppendData still skips files already read.
            this.points.Clear();
            this.hardwareNames.Clear();
            // The view is rebuilt over the now empty dictionary and SortCount zeroed, so
            // ProcessData draws nothing.
            this.pointsFiltered = points.RangeAll();
            this.SortCount = 0;
        }

        /// <summary>
        /// Lines that parseLine rejects are reported and skipped; a line whose timestamp is already
        /// present still updates MinDate and MaxDate but keeps the earlier point.
        /// </summary>
        public void AppendData(String f, String[] data)
        {
            StatusMessage("Timer");

            // check if the file was already loaded
            if (files.Contains(f))
            {
                StatusMessage("Method=TruckDataSet::AppendData, Message=File already loaded...skipping, Type=Warning");
                return;
            }
            // The name is recorded before parsing, so a file whose lines all fail still counts as
            // loaded.
            files.Add(f);

            // Each line is worth an equal share: 400 lines give 0.25 per ActionUpdate. An empty
            // array never enters the loop, so no update is sent.
            double tick = 100.0 / data.Length;
            Int64 timestamp = 0;

            foreach (string line in data)
            {
                List<Object> parsed = parseLine(line, ref timestamp);

                if (parsed != null)
                {
                    // -1 marks an unset bound, so the first parsed timestamp sets both.
                    if (timestamp < this.MinDate || this.MinDate == -1) { this.MinDate = timestamp; }
                    if (timestamp > this.MaxDate || this.MaxDate == -1) { this.MaxDate = timestamp; }
                    if (!this.points.Contains(timestamp))
                    {
                        this.points.Add(timestamp, parsed);
                    }
                }
                else
                {
                    StatusMessage("Method=TruckDataSet::AppendData, Message=Skipping Data Point: " + line + ", Type=Warning");
                }

                

                ActionUpdate(tick, false);
            }

            // Resetting to the full range drops any filter set earlier, and SortCount is updated
            // to match.
            pointsFiltered = points.RangeAll();
            SortCount = points.Count;
            StatusMessage("Method=TruckDataSet::AppendData, Message= Data added, Type=Notice");
        }

        /// <summary>
        /// -1 leaves that end open and both -1 clears the filter. In C5 range queries the lower
        /// bound is inclusive and the upper bound exclusive, so RangeFromTo(10, 20) yields keys 10
        /// through 19.
        /// </summary>
        public void ApplyFilter(Int64 start, Int64 stop)
        {
            this.SortCount = 0;
            if (start != -1 || stop != -1)
            {

                if (start == -1)
                {
                    pointsFiltered = points.RangeTo(stop);
                }
                else if (stop == -1)
                {
                    pointsFiltered = points.RangeFrom(start);
                }
                else
                {
                    this.pointsFiltered = points.RangeFromTo(start, stop);
                }
                // SortCount is found by walking the view once.
                foreach (C5.KeyValuePair<Int64, List<Object>> pt in pointsFiltered)
                {
                    this.SortCount++;
                }


                StatusMessage("Method=TruckDataSet::ApplyFilter, Message=Filter applied (" + start + " to " + stop + "), Type=Notice");
            }
            else
            {
                StatusMessage("Method=TruckDataSet::ApplyFilter, Message=Filter cleared, Type=Notice");
                pointsFiltered = points.RangeAll();
                this.SortCount = points.Count;
            }
        }

        /// <summary>
        /// Walks the filtered points once in timestamp order, building marker text, route segments
        /// and summary totals together. With more than showMaxPoints points only every
        /// ShowEveryX-th point with usable GPS gets a marker, plus the first; showMaxPoints is
        /// expected to be positive then, since it divides SortCount.
        /// </summary>
        public void ProcessData(int showMaxPoints, ref googleMaps maps, ref SummaryData sum)
        {
            StatusMessage("Timer");
            // loop through all the loaded in datapoints and draw them on the map
            int ShowEveryX = 1;
            if (this.SortCount > showMaxPoints)
            {
                // Integer division: 1000 points with showMaxPoints 300 give ShowEveryX 3.
                ShowEveryX = this.SortCount / showMaxPoints;
            }
            // ShowCount counts down per drawn point and a marker is placed when it is 0; with
            // ShowEveryX 3 it starts at 2, so after the first point the markers fall on the 3rd,
            // 6th, 9th drawn point and so on.
            int ShowCount = ShowEveryX - 1;
            // used to draw the lines
            List<List<PointLatLng>> segments = new List<List<PointLatLng>>();
            // Segment 0 is for plow-up points and each change of plow state opens a new one, so
            // even indexes are plow up and odd ones plow down; if the first point is plow down,
            // segment 0 stays empty to keep that parity.
            segments.Add(new List<PointLatLng>());
            int segmentIndex = 0;
            bool plow = false;

            string graphInfo;
            bool hasPlowDown;

            // Replaced on each point by its type 4 and type 5 lists.
            List<double> lats = new List<double>();
            List<double> lons = new List<double>();
            
            // clear all summary stuff
            List<double> Summary = new List<double>();

            // ptCount counts drawn points since the last average; miles holds the latest value
            // read from the field mapped to "miles".
            int ptCount = 0;
            double miles = 0;
            bool first = true;

            // Resets every SummaryMain entry that a template field maps to through ActionIndexes,
            // plus the four distance totals, so each call starts its totals from zero.
            for (int i = 0; i < this.template.Count; ++i)
            {
                Summary.Add(0);
                if (sum.ActionIndexes.ContainsKey(i))
                {
                    sum.SummaryMain[sum.ActionIndexes[i]] = 0;
                }
            }

            sum.SummaryMain["autodist"] = 0;
            sum.SummaryMain["mandist"] = 0;
            sum.SummaryMain["pwdist"] = 0;
            sum.SummaryMain["aicedist"] = 0;

            sum.Points = this.SortCount;
            sum.TimeBetweenPoints = DataPointTimestamp;

            foreach (C5.KeyValuePair<Int64, List<Object>> item in pointsFiltered)
            {
                // Marker text is the description and ';' followed by "label|value;" pairs.
                graphInfo = this.description + ";";

                // must check if we have reached a "Plow Down" for determing the graphs line color
                hasPlowDown = false;


                if (plowDownIndex != -1)
                {
                    // Cast to Boolean, so the Plow Down field must be of type 1.
                    hasPlowDown = (Boolean)item.Value[plowDownIndex];
                }

                // append truck id and timestamp
                if (ShowCount == 0 || first)
                {
                    // formatTS reads the key as at least 12 digits.
                    graphInfo += "Timestamp|" + this.formatTS(item.Key.ToString()) + ";";
                }

                // for each of the values in the parsed data point
                for (int i = 0; i < this.template.Count; ++i)
                {
                    switch (this.template[i].type)
                    {
                        // Boolean fields: the template's units are a two-string array, index 1
                        // shown for true and 0 for false.
                        case 1: // boolean
                            {
                                // For the field mapped to "auto", the current miles value goes to
                                // the automatic or the manual distance; miles is this point's
                                // value only if the miles field comes earlier in the template,
                                // otherwise it is the previous point's.
                                if (sum.ActionIndexes.ContainsKey(i) && sum.ActionIndexes[i] == "auto")
                                {
                                    if (Convert.ToBoolean(item.Value[i]) == true)
                                    {
                                        sum.SummaryMain["autodist"] += miles;
                                    }
                                    else
                                    {
                                        sum.SummaryMain["mandist"] += miles;
                                    }
                                }
                                // dont print if we are only printing
                                // necessary items (ie. not calculated totals per item)
                                if ((ShowCount != 0 && !first) || !this.template[i].gMapInclude)
                                {
                                    continue;
                                }

                                // if we are not showing a cumulativ data point so append
                                // info to bubble window
                                graphInfo += this.template[i].name + "|" + ((String[])this.template[i].units)[Convert.ToBoolean(item.Value[i]) ? 1 : 0] + ";";
                            }
                            break;
                        case 2:
                            {
                                // Number fields: a field mapped through ActionIndexes adds its
                                // value to that SummaryMain entry, and the one mapped to "miles"
                                // also sets the distance credited by the boolean and rate checks.
                                double val = Convert.ToDouble(item.Value[i]);

                                if (sum.ActionIndexes.ContainsKey(i))
                                {
                                    if (sum.ActionIndexes[i] == "miles")
                                    {
                                        miles = val;
                                    }
                                    sum.SummaryMain[sum.ActionIndexes[i]] += val;
                                }

                                // if we are cumulative show total up to this data point
                                if (this.template[i].gMapTotal)
                                {
                                    // A total from the first point on, shown only where ShowCount
                                    // is 0, so the first marker carries no total unless ShowEveryX
                                    // is 1.
                                    Summary[i] += val;
                                    if (ShowCount == 0)
                                    {
                                        graphInfo += "Total " + this.template[i].name + "|" + Summary[i].ToString(this.RoundTo) + " " + this.template[i].units.ToString() + ";";
                                    }

                                }
                                // dont print if we are only printing
                                // necessary items (ie. not calculated totals per item)
                                if (!this.template[i].gMapInclude || ((ShowCount != 0 && !first)))
                                {
                                    continue;
                                }

                                // if we are not showing a cumulativ data point so append
                                // info to bubble window
                                graphInfo += this.template[i].name + "|" + ((Double)item.Value[i]).ToString(RoundTo) + " " + this.template[i].units.ToString() + ";";
                            }
                            break;
                        case 3:
                            {
                                // Rate fields: a positive "pwrate" or "aicerate" value credits the
                                // current miles to pwdist or aicedist, and the rate itself is
                                // summed into its own entry.
                                double val = Convert.ToDouble(item.Value[i]);

                                if (sum.ActionIndexes.ContainsKey(i))
                                {
                                    if (sum.ActionIndexes[i] == "pwrate")
                                    {
                                        if (val > 0)
                                        {
                                            sum.SummaryMain["pwdist"] += miles;
                                        }
                                    }
                                    else if (sum.ActionIndexes[i] == "aicerate")
                                    {
                                        if (val > 0)
                                        {
                                            sum.SummaryMain["aicedist"] += miles;
                                        }
                                    }
                                    sum.SummaryMain[sum.ActionIndexes[i]] += val;
                                }

                                // if we are cumulative show total up to this data point
                                if (this.template[i].gMapTotal)
                                {
                                    Summary[i] += val;
                                    if (ShowCount == 0)
                                    {
                                        // This is the average since the last average. ptCount
                                        // counts the drawn points summed before this one, so this
                                        // point makes ptCount + 1.
                                        graphInfo += "Avg " + this.template[i].name + "|" + (Summary[i] / Convert.ToDouble(ptCount + 1)).ToString(RoundTo) + " " + this.template[i].units.ToString() + ";";
                                        // With ShowEveryX 3 the marker on the 3rd drawn point
                                        // averages points 1 to 3; the sums also include points
                                        // without usable GPS, which ptCount does not count.
                                        Summary[i] = 0d;
                                    }
                                }

                                // dont print if we are only printing
                                // necessary items (ie. not calculated totals per item)
                                if (!this.template[i].gMapInclude || ((ShowCount != 0 && !first)))
                                {
                                    continue;
                                }

                                // if we are not showing a cumulativ data point so append
                                // info to bubble window
                                graphInfo += this.template[i].name + "|" + ((Double)item.Value[i]).ToString(RoundTo) + " " + this.template[i].units.ToString() + ";";

                            }
                            break;
                        case 4:
                            // A point may hold several GPS fixes; the first pair places the marker
                            // and every nonzero pair extends the route.
                            lats = (List<Double>)item.Value[i];
                            break;
                        case 5:
                            lons = (List<Double>)item.Value[i];
                            break;
                    }
                }

                // assume latitude and longitude are all set
                if (lats.Count > 0 && lats[0] != 0 && lons.Count > 0 && lons[0] != 0)
                {
                    if (ShowCount == 0 || first)
                    {
                        maps.AddMarker(lats[0], lons[0], graphInfo, first);
                        first = false;
                    }


                    // The line breaks where plowing starts or stops.
                    if (hasPlowDown != plow)
                    {
                        segments.Add(new List<PointLatLng>());
                        segmentIndex++;
                    }

                    for (int i = 0; i < lats.Count; ++i)
                    {
                        // Zero coordinates inside the lists are skipped pair by pair.
                        if (lats[i] != 0 && lons[i] != 0)
                        {
                            segments[segmentIndex].Add(new PointLatLng(lats[i], lons[i]));
                        }
                    }

                    ShowCount--;
                    ptCount++;

                    // The count starts again after a point that closed an average.
                    if (ShowCount == -1)
                    {
                        ShowCount = ShowEveryX - 1;
                        ptCount = 0;
                    }

                    plow = hasPlowDown;
                }
            }

            // Segments are colored alternately from plow up, matching the parity set when they
            // were opened; the colors are ARGB with alpha 0x66, blue for plow up and red for plow
            // down.
            plow = false;

            foreach (List<PointLatLng> point in segments)
            {
                if (!plow)
                    maps.AddLine(point, "Truck #" + this.truckId, Color.FromArgb(Convert.ToInt32("660000FF", 16)));
                else
                    maps.AddLine(point, "Truck #" + this.truckId + " Plow Down", Color.FromArgb(Convert.ToInt32("66FF0000", 16)));
                plow = !plow;
            }

            StatusMessage("Method=TruckDataSet::ProcessData, Message=Data Processed and Map Updated, Type=Notice");
        }

        ///////////////////////////////////////////////
        /// Data Serialization Methods              ///
        ///////////////////////////////////////////////

        public void Serialize(ref BinaryWriter writer)
        {
            StatusMessage("Timer");
            // Layout: uid, truckId, description, DataPointTimestamp, point count, name count, then
            // per point the Int64 key and one string per template field, then the name pairs;
            // Deserialize reads the same order.
            writer.Write(this.uid);
            writer.Write(this.truckId);
            writer.Write(this.description);
            writer.Write(this.DataPointTimestamp);
            writer.Write(this.points.Count);
            writer.Write(this.hardwareNames.Count);

            String str;
            foreach (C5.KeyValuePair<Int64, List<Object>> item in this.points)
            {
                writer.Write(item.Key);
                for (int d = 0; d < this.template.Count; ++d)
                {
                    if (this.template[d].type == 4 || this.template[d].type == 5)
                    {
                        List<Double> tmp = (List<Double>)item.Value[d];
                        str = "";
                        foreach (Double j in tmp)
                        {
                            str += j.ToString() + ";";
                        }
                        writer.Write(str);
                    }
                    else
                    {
                        writer.Write(item.Value[d].ToString());
                    }
                }
            }

            // The template itself is not stored; only the name mapping is.
            foreach (System.Collections.Generic.KeyValuePair<String, String> item in this.hardwareNames)
            {
                writer.Write(item.Key);
                writer.Write(item.Value);
            }

            StatusMessage("Method=TruckDataSet::Serialize, Message=Data Serailized to binary format, Type=Notice");
        }

        public void Deserialize(ref BinaryReader reader)
        {
            StatusMessage("Timer");
            // The template must already hold the same fields in the same order as when written,
            // because the values are read and converted by template position and only the counts
            // mark boundaries.
            this.points.Clear();
            this.uid = reader.ReadString();
            this.truckId = reader.ReadString();
            this.description = reader.ReadString();
            this.DataPointTimestamp = reader.ReadInt32();
            // The stored point count lands in SortCount, which matches the full-range view set at
            // the end.
            this.SortCount = reader.ReadInt32();
            Int64 tstmp;
            Object tmp;
            string str;
            int nameCount = reader.ReadInt32();
            this.MinDate = -1;
            this.MaxDate = -1;
            for (int i = 0; i < this.SortCount; ++i)
            {
                List<Object> fill = new List<Object>();

                tstmp = reader.ReadInt64();

                for (int j = 0; j < this.template.Count; ++j)
                {

                    str = reader.ReadString();
                    switch (this.template[j].type)
                    {
                        case 1:
                            // Compared in lower case because Serialize writes Boolean.ToString(),
                            // which gives "True" or "False".
                            tmp = (str == "1" || str.ToLower() == "true" ? true : false);
                            break;
                        case 2:
                            tmp = Convert.ToDouble(str);
                            break;
                        case 3:
                            tmp = Convert.ToDouble(str);
                            break;
                        case 4:
                            String[] dat = str.Split(new char[] { ';' });
                            tmp = new List<Double>();
                            foreach (string s in dat)
                            {
                                // Only the empty piece after the trailing ';' is dropped.
                                if (s != "")
                                {
                                    ((List<Double>)tmp).Add(Convert.ToDouble(s.Trim()));
                                }
                            }
                            break;
                        case 5:
                            String[] dat1 = str.Split(new char[] { ';' });
                            tmp = new List<Double>();
                            foreach (string s in dat1)
                            {
                                if (s != "")
                                {
                                    ((List<Double>)tmp).Add(Convert.ToDouble(s.Trim()));
                                }
                            }
                            break;
                        default:
                            tmp = str;
                            break;
                    }

                    fill.Add(tmp);
                }

                if (tstmp < this.MinDate || this.MinDate == -1) { this.MinDate = tstmp; }
                if (tstmp > this.MaxDate || this.MaxDate == -1) { this.MaxDate = tstmp; }

                this.points.Add(tstmp, fill);

            }

            for (int i = 0; i < nameCount; ++i)
            {
                String first = reader.ReadString();
                String second = reader.ReadString();

                // Names are added to the current map, which SwitchToCache leaves empty.
                this.hardwareNames.Add(first, second);
            }
            // Reapplies the names to the template and finds the Plow Down field again before the
            // view is reset to all points.
            this.SetTemplate();
            this.pointsFiltered = this.points.RangeAll();
            this.Cached = false;

            StatusMessage("Method=TruckDataSet::Deserialize, Message=Data loaded from binary format, Type=Notice");
        }

        ///////////////////////////////////////////////
        /// Actions                                 ///
        ///////////////////////////////////////////////
        /// <summary>
        /// The points of the current filter as comma-separated lines, after a header line naming
        /// Timestamp and the template's fields; latitude and longitude lists are joined with '|'.
        /// </summary>
        public string[] DumpData()
        {
            List<string> lines = new List<string>();
            string header = "Timestamp";
            foreach (DataPointTemplate t in this.template)
                header += "," + t.name;
            lines.Add(header);

            foreach (C5.KeyValuePair<Int64, List<Object>> item in pointsFiltered)
            {
                string line = item.Key.ToString();
                for (int i = 0; i < this.template.Count; ++i)
                {
                    // Coordinate values are joined with '|' so they stay in one comma column; an
                    // empty list gives an empty column.
                    if (this.template[i].type == 4 || this.template[i].type == 5)
                        line += "," + String.Join("|", (List<Double>)item.Value[i]);
                    else
                        line += "," + item.Value[i].ToString();
                }
                lines.Add(line);
            }
            return lines.ToArray();
        }

        public Boolean isFileOk(String f)
        { 
            // True once the name has been given to AppendData, including files read before
            // SwitchToCache.
            return this.files.Contains(f);
        }

        public Boolean isDescription(String d)
        {
            return (d == this.description);
        }

        /// <summary>
        /// Passes on the share given by the caller, not a running percentage; end marks completion.
        /// Without a subscriber no event args are built.
        /// </summary>
        public void ActionUpdate(double tick, bool end)
        {
            if (this.OnActionUpdate == null)
                return;

            ActionEventArgs ev = new ActionEventArgs();
            ev.status = tick;
            ev.done = end;
            this.OnActionUpdate(this, ev);
        }
        ///////////////////////////////////////////////
        /// Private Methods                         ///
        ///////////////////////////////////////////////

        private List<Object> parseLine(String line, ref Int64 timestamp)
        {
            List<Object> ret = new List<Object>();
            // The pattern is not anchored, so the leftmost run of digits followed by ':' becomes
            // the timestamp and everything after that colon the fields.
            Regex linePrefix = new Regex(@"([0-9]+):(.*)");
            Match match = linePrefix.Match(line);

            if (!match.Success) // should never happen b/c baseType stuff is done before parsing
            {
                StatusMessage("Method=TruckDataSet::parseLine, Message=Line did not match any known data formats, Type=Error");
                return null;
            }

            // At least one comma, so two fields, is needed before splitting.
            if (!match.Groups[2].Value.Contains(","))
            {
                StatusMessage("Method=TruckDataSet::parseLine, Message=Line is incomplete as no ',' seperator found, Type=Error");
                return null;
            }

            timestamp = Convert.ToInt64(match.Groups[1].Value.Trim());
            String[] data = match.Groups[2].Value.Split(new char[] { ',' });

            // if out data is shorter than our template, we ignore
            if (this.template.Count > data.Length)
            {
                StatusMessage("Method=TruckDataSet::parseLine, Message=Data List Too Short, Type=Error");
                return null;
            }

            // Fields 0 and 1 must be '|'-separated lists, and the final check reads them as the
            // latitude and longitude lists, so the template must put types 4 and 5 first.
            if (!data[0].Contains("|") || !data[1].Contains("|"))
            {
                StatusMessage("Method=TruckDataSet::parseLine, Message=Invalid GPS format, Type=Error");
                return null;
            }

            // Fields beyond the template's count are ignored.
            for (int i = 0; i < this.template.Count; ++i)
            {
                String item = data[i];

                if (item == null)
                {
                    StatusMessage("Method=TruckDataSet::parseLine, Message=Data item list is shorter than template list, Type=Error");
                    return null;
                }

                item = item.Trim();

                Object tmpData = null;

                try
                {
                    switch (this.template[i].type)
                    {
                        case 1: // boolean
                            // Only exact "1" or "true" give true; any other text, including
                            // "True", gives false.
                            tmpData = (item == "1" || item == "true" ? true : false);
                            break;
                        case 2: // number
                            tmpData = Convert.ToDouble(item);
                            // Positive values are also written to the console.
                            if ((Double)tmpData > 0)
                            {
                                Console.WriteLine((Double)tmpData);
                            }
                            break;
                        case 3: // Rate
                            tmpData = Convert.ToDouble(item);
                            break;
                        case 4: // Latitude
                            // Empty pieces, as from a trailing '|', are dropped, so "0|" gives a
                            // one-value list.
                            String[] lat = item.Split(new char[] { '|' });
                            tmpData = new List<Double>();
                            foreach (string s in lat)
                            {
                                if (s != "")
                                {
                                    ((List<Double>)tmpData).Add(Convert.ToDouble(s.Trim()));
                                }
                            }
                            break;
                        case 5: // Longitude
                            String[] lon = item.Split(new char[] { '|' });
                            tmpData = new List<Double>();
                            foreach (string s in lon)
                            {
                                if (s != "")
                                {
                                    ((List<Double>)tmpData).Add(Convert.ToDouble(s.Trim()));
                                }
                            }
                            break;
                        default:
                            tmpData = item;
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any conversion error, such as text that is not a number, rejects the whole
                    // line.
                    StatusMessage("Method=TruckDataSet::parseLine, Message=Could not convert data item: " + e.Message + ", Type=Error");
                    return null;
                }

                if (tmpData == null)
                {
                    StatusMessage("Method=TruckDataSet::parseLine, Message=Converted data item null, Type=Error");
                    return null;
                }

                ret.Add(tmpData);
            }

            // Each latitude needs a longitude: "1|2" against "3|4|5" is rejected.
            if (((List<Double>)ret[0]).Count != ((List<Double>)ret[1]).Count)
            {
                StatusMessage("Method=TruckDataSet::parseLine, Message=Latitude and longtitude point count mismatch, Type=Error");
                return null;
            }

            return ret;
        }

        private String formatTS(String timeStamp)
        {
            // Reads characters 0-3 as year, 4-5 month, 6-7 day, 8-9 hour and 10-11 minute, and
            // returns them as "MM/dd/yyyy HH:mm".
            return timeStamp.Substring(4, 2) + "/" + timeStamp.Substring(6, 2) + "/" + timeStamp.Substring(0, 4) + " " + timeStamp.Substring(8, 2) + ":" + timeStamp.Substring(10, 2);
        }

        private void StatusMessage(String msg)
        {
            // Status text follows "Method=..., Message=..., Type=..."; a bare "Timer" is also sent
            // at the start of the longer operations.
            if (this.OnStatusMessage == null)
                return;

            StatusEventArgs e = new StatusEventArgs();
            e.status = msg;
            this.OnStatusMessage(this, e);
        }

    }

}
