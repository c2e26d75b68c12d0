/*
 * Keeps lists of route lines and markers that the public methods fill or empty on the UI thread,
 * each call ending with a repaint. CenterRoute fits the shown area to all stored points, and
 * toScreen maps points into that area for both painting and click hit tests, so CenterRoute has to
 * be called after points are added for the view to follow them. A click selects the marker under
 * the cursor, and painting draws its bubble over the lines and markers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET;

namespace EVDELIX.Advantage.DATools
{
    /// <summary>
    /// The map view: keeps each route line and marker and paints them itself on a plain
    /// background (the online map imagery can't be had); a click on a marker shows its bubble.
    /// Its members may be called from worker threads and run on the UI thread.
    /// </summary>
    public class googleMaps : Control
    {
        internal class MapLine
        {
            public List<PointLatLng> points;
            public string name;
            public Color color;
        }

        internal class MapMarker
        {
            public PointLatLng point;
            public string info;
            /// <summary>
            /// Chooses the fill: green when set, orange otherwise.
            /// </summary>
            public bool first;
        }

        /// <summary>
        /// Read and changed only on the UI thread, because every public method first re-sends
        /// itself there with Invoke.
        /// </summary>
        internal List<MapLine> lines = new List<MapLine>();
        internal List<MapMarker> markers = new List<MapMarker>();
        /// <summary>
        /// The marker whose bubble is drawn; cleared by ClearMap and by every click.
        /// </summary>
        private MapMarker selected;

        // The area shown, set by CenterRoute.
        private double minLat = -60, maxLat = 75, minLon = -170, maxLon = 170;

        private delegate void MapCallback();
        private delegate void AddMarkerCallback(double lat, double lon, string info, bool first);
        private delegate void AddLineCallback(List<PointLatLng> points, string name, Color color);

        public googleMaps()
        {
            // Double buffering stops flicker, and ResizeRedraw repaints everything on resize
            // because the scale in toScreen depends on Width and Height.
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            this.BackColor = Color.WhiteSmoke;
        }

        public void ClearMap()
        {
            if (this.InvokeRequired)
            {
                // Invoke waits, so the caller continues only after the map is cleared.
                this.Invoke(new MapCallback(ClearMap));
                return;
            }
            lines.Clear();
            markers.Clear();
            selected = null;
            Invalidate();
        }

        public void AddMarker(double lat, double lon, string info, bool first)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddMarkerCallback(AddMarker), new object[] { lat, lon, info, first });
                return;
            }
            // Adding a marker doesn't change the shown area; only CenterRoute does.
            markers.Add(new MapMarker() { point = new PointLatLng(lat, lon), info = info, first = first });
            Invalidate();
        }

        public void AddLine(List<PointLatLng> points, string name, Color color)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddLineCallback(AddLine), new object[] { points, name, color });
                return;
            }
            // The caller's list is stored as it is, so later changes to it appear at the next
            // paint.
            lines.Add(new MapLine() { points = points, name = name, color = color });
            Invalidate();
        }

        public void CenterRoute()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MapCallback(CenterRoute));
                return;
            }
            List<PointLatLng> all = new List<PointLatLng>();
            foreach (MapLine l in lines)
                all.AddRange(l.points);
            foreach (MapMarker m in markers)
                all.Add(m.point);
            // With nothing stored, the previous area is kept.
            if (all.Count == 0)
                return;

            // The bounds start at the first point, so the loop only widens them.
            minLat = maxLat = all[0].Lat;
            minLon = maxLon = all[0].Lng;
            foreach (PointLatLng p in all)
            {
                minLat = Math.Min(minLat, p.Lat);
                maxLat = Math.Max(maxLat, p.Lat);
                minLon = Math.Min(minLon, p.Lng);
                maxLon = Math.Max(maxLon, p.Lng);
            }
            Invalidate();
        }

        // Equirectangular projection of the shown area, fitted into the control with its aspect kept.
        private PointF toScreen(PointLatLng p)
        {
            // Longitude spans are scaled by the cosine of the middle latitude; at 60 degrees a
            // 10-degree span counts as 5 units wide.
            double cos = Math.Cos((minLat + maxLat) / 2 * Math.PI / 180);
            // The floors of 1e-6 keep a single point or a zero span from dividing by zero.
            double w = Math.Max((maxLon - minLon) * cos, 1e-6);
            double h = Math.Max(maxLat - minLat, 1e-6);
            // Leaves a 30-pixel margin on each side and keeps the aspect: a 660 by 460 control
            // with w 10 and h 5 gives min(600/10, 400/5) = 60 pixels per unit.
            double scale = Math.Min((Width - 60) / w, (Height - 60) / h);
            double x = Width / 2.0 + (p.Lng - (minLon + maxLon) / 2) * cos * scale;
            // The area's centre maps to the control's centre; latitude is subtracted because
            // screen y grows downward.
            double y = Height / 2.0 - (p.Lat - (minLat + maxLat) / 2) * scale;
            return new PointF((float)x, (float)y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            foreach (MapLine l in lines)
            {
                // DrawLines needs at least two points, so shorter lines are skipped.
                if (l.points.Count < 2)
                    continue;
                using (Pen pen = new Pen(l.color, 4))
                    g.DrawLines(pen, l.points.ConvertAll(toScreen).ToArray());
            }

            // Markers are drawn after the lines so they sit on top, and the bubble is drawn last.
            foreach (MapMarker m in markers)
            {
                PointF s = toScreen(m.point);
                // A 12-pixel circle centred on the point.
                g.FillEllipse(m.first ? Brushes.LimeGreen : Brushes.Orange, s.X - 6, s.Y - 6, 12, 12);
                g.DrawEllipse(Pens.Black, s.X - 6, s.Y - 6, 12, 12);
            }

            if (selected != null)
                drawBubble(g, selected);
        }

        // The bubble shows the info "Truck #N;Key|value;..." as a title and one "Key: value" line each.
        private void drawBubble(Graphics g, MapMarker m)
        {
            List<string> text = new List<string>();
            foreach (string part in m.info.Split(';'))
            {
                // Empty parts are dropped, so "Truck #3;Speed|42;" becomes the lines "Truck #3"
                // and "Speed: 42".
                if (part != "")
                    text.Add(part.Replace("|", ": "));
            }
            string bubble = String.Join("\n", text);
            SizeF size = g.MeasureString(bubble, Font);
            PointF s = toScreen(m.point);
            // Placed 10 pixels up and right of the marker, with 4 pixels of padding around the
            // text.
            RectangleF r = new RectangleF(s.X + 10, s.Y - size.Height - 10, size.Width + 8, size.Height + 8);
            // Clamped into the control; a bubble larger than the control is pinned to the top-left
            // corner.
            r.X = Math.Max(0, Math.Min(r.X, Width - r.Width));
            r.Y = Math.Max(0, Math.Min(r.Y, Height - r.Height));
            g.FillRectangle(Brushes.LightYellow, r);
            g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
            g.DrawString(bubble, Font, Brushes.Black, r.X + 4, r.Y + 4);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // A click away from every marker closes the bubble.
            selected = null;
            foreach (MapMarker m in markers)
            {
                PointF s = toScreen(m.point);
                // A 7-pixel square around the 6-pixel circle counts as a hit; when markers
                // overlap, the last in the list wins, which is also the one drawn on top.
                if (Math.Abs(s.X - e.X) <= 7 && Math.Abs(s.Y - e.Y) <= 7)
                    selected = m;
            }
            Invalidate();
        }
    }
}
