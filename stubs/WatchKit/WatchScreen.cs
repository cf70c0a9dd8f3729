// Stand-in for the WatchKit plugin (Standard Assets): the screens a handler fills (WatchKit.Display).
// A screen holds named items or a list of items; an item is a text with an optional icon and time.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WatchKit.Display
{
    public class WatchScreen
    {
        public string name;
        public readonly Dictionary<string, WatchScreenItem> data = new Dictionary<string, WatchScreenItem>();
        public readonly List<WatchScreenItem> list = new List<WatchScreenItem>();
    }

    public class WatchScreenItem
    {
        public string text;
        public string icon;
        public DateTime? completeTime;

        public WatchScreenItem(object value, string icon = null, DateTime? completeTime = null)
        {
            text = Convert.ToString(value, CultureInfo.InvariantCulture);
            this.icon = icon;
            this.completeTime = completeTime;
        }
    }
}
