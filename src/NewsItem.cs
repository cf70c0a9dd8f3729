/*
 * Holds one news entry for display, with its date, texts, image URL, optional texture and shown
 * flag. Static helpers parse a fixed-width date string, format a date and sort a list by date.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NewsItem
{
    public DateTime dateTime;
    public string header;
    public string imageURL;
    public string description;
    public string button;
    public bool allreadyShown;

    public bool loaded;
    public Texture2D imageTexture;

    public NewsItem(DateTime Date, string Header, string ImageURL, string Description, string Button, bool AllreadyShown, Texture2D texture = null)
    {
        loaded = false;

        dateTime = Date;
        header = Header;
        imageURL = ImageURL;
        imageTexture = texture;

        description = Description;
        button = Button;

        allreadyShown = AllreadyShown;

        ALNOMEX.Log.Trace("NewsItem : " + dateTime 
            + " " + header + " " + imageURL + " " + description + " " + button
            + " " + allreadyShown);
    }

    public static DateTime ParseDateTime(string sDateTime)
    {
        // Only the length is checked. A 19-character string is split at fixed offsets (year 0,
        // month 5, day 8, hour 11, minute 14, second 17). Non-digits make Int32.Parse throw, and
        // out-of-range parts make the DateTime constructor throw. Any other length is logged and
        // yields the current local time.
        if (sDateTime.Length == "YYYY-MM-DD HH:MM:SS".Length)
        {
            int secs = Int32.Parse(sDateTime.Substring("YYYY-MM-DD HH:MM:".Length, 2));
            int mins = Int32.Parse(sDateTime.Substring("YYYY-MM-DD HH:".Length, 2));
            int hours = Int32.Parse(sDateTime.Substring("YYYY-MM-DD ".Length, 2));
            int day = Int32.Parse(sDateTime.Substring("YYYY-MM-".Length, 2));
            int month = Int32.Parse(sDateTime.Substring("YYYY-".Length, 2));
            int year = Int32.Parse(sDateTime.Substring(0, 4));
            return new DateTime(year, month, day, hours, mins, secs);
        }
        ALNOMEX.Log.Trace("ParseDateTime() Error : Bad dateTime format YYYY-MM-DD HH:MM:SS ");
        return System.DateTime.Now;
    }

    public string DateTimeString()
    {
        // Zero-pads the year to four digits and the other parts to two, joining the time parts
        // with hyphens.
        return string.Format("{0:0000}-{1:00}-{2:00} {3:00}-{4:00}-{5:00}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
    }

    static int CompareItemsByDate(NewsItem x, NewsItem y)
    {
        return x.dateTime.CompareTo(y.dateTime);
    }

    public static void SortItemsByDate(List<NewsItem> list)
    {
        // Sorts in place, oldest first; List.Sort is not stable, so items with equal dates may
        // swap.
        list.Sort(CompareItemsByDate);
    }
}
