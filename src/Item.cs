/*
 * Serializable shapes for a VK user-list reply: RootObject wraps VKResponse, which holds a count
 * and Item entries with a numeric id and list ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Item
    {
        public int id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string photo_200 { get; set; }
        public int online { get; set; }
        public List<int> lists { get; set; }
    }

	[Serializable]
    public class VKResponse
    {
        public int count { get; set; }
        public List<Item> items { get; set; }
    }
	[Serializable]
    public class RootObject
    {
        public VKResponse response { get; set; }
    }
