/*
 * Keeps the scheme zoom as a whole percentage and moves the main ScrollViewer so that a chosen
 * point stays in place on screen. Increase and Decrease step through a fixed ladder of
 * percentages, and both go through Set. Set changes zoom100 and then recomputes the scroll offsets
 * from the old and new zoom. Bound views see zoom100, zoom and unzoom change together through
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Stokes
{
    public class Zoom : INotifyPropertyChanged {
        /// <summary>
        /// A value of 100 means 1:1. zoom and unzoom are derived from this field.
        /// </summary>
        private int _zoom100 = 100;
        /// <summary>
        /// Sorted in ascending order. Increase takes the first step above the current value and
        /// Decrease the last step below it, so both depend on this order.
        /// </summary>
        public List<int> standartZooms = new List<int>() { 1, 2, 3, 4, 5, 7, 10, 15, 25, 33, 50, 67, 75, 90, 100, 110, 125, 150, 175, 200, 250, 300, 400, 500, 700, 1000, 1500, 2000, 3000, 4000, 5000 };
        public int minZoom100 = 1;
        public int maxZoom100 = 5000;

        public int zoom100 {
            get { return _zoom100; }
            set {
                _zoom100 = value;
                // Clamped to 1..5000, so zoom never reaches 0 and unzoom never divides by zero.
                if (_zoom100 < minZoom100) _zoom100 = minZoom100;
                if (_zoom100 > maxZoom100) _zoom100 = maxZoom100;
                RaisePropertyChanged();
                // zoom and unzoom depend on _zoom100, so their notices are raised here too.
                RaisePropertyChanged("zoom");
                RaisePropertyChanged("unzoom");
            }
        }
        public double zoom { get { return _zoom100 / 100.0; } }
        public double unzoom { get { return 100.0 / _zoom100; } }

        public void Increase(double x = Double.NaN, double y = Double.NaN) {
            // From 100 this moves to 110, and from a non-ladder value like 95 it moves to 100. At
            // 5000 nothing is larger, so Set is never called.
            foreach(int z in standartZooms) if (z > zoom100) { Set(z, x, y); return; }
        }
        public void Decrease(double x = Double.NaN, double y = Double.NaN) {
            int z = minZoom100;
            // From 100 this goes to 90. From 1, nothing is smaller, so z stays at minZoom100 and
            // Set(1) keeps the zoom.
            foreach (int zz in standartZooms) { if (zz < zoom100) z = zz; if (zz >= zoom100) break; }
            Set(z, x, y);
        }
        public void Set(int z, double x = Double.NaN, double y = Double.NaN) {
            ScrollViewer sv = MainWindow.Self.ScrollViewer;
            double oldOfsx = sv.HorizontalOffset;
            double oldOfsy = sv.VerticalOffset;
            // The offsets and zoom are read before zoom100 changes, because the math below needs
            // both the old and new values.
            double oldZoom = zoom;

            this.zoom100 = z;

            if (Double.IsNaN(x) || Double.IsNaN(y)) {
                Scheme scheme = MainWindow.context.Scheme;
                // if visible part of a scene smaller than a presented part, so x,y - will be the center of visible part. Else, will be the scheme center 
                x = (sv.ViewportWidth >= scheme.Width * oldZoom) ? scheme.Width / 2.0 : (oldOfsx + sv.ViewportWidth / 2.0) / oldZoom;
                y = (sv.ViewportHeight >= scheme.Height * oldZoom) ? scheme.Height / 2.0 : (oldOfsy + sv.ViewportHeight / 2.0) / oldZoom;
            }

            // The new offset keeps the anchor at the same screen position. With x=200, old zoom 1,
            // new zoom 2 and old offset 50, rx is 250, and the point stays 150 pixels from the
            // left edge.
            double rx = x * zoom - x * oldZoom + oldOfsx;
            double ry = y * zoom - y * oldZoom + oldOfsy;
            sv.ScrollToHorizontalOffset(rx);
            sv.ScrollToVerticalOffset(ry);
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null name, sent when allProperties is true, tells WPF bindings that every property may
        /// have changed.
        /// </summary>
        void RaisePropertyChanged([CallerMemberName]string propertyName = "", bool allProperties = false) {
            // take propertyName param from property name with [CallerMemberName]
            // if allProperties == true, event sended without propertyName
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
        }
    }
}
