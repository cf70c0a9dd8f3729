/*
 * Reads game configuration from SecurityElement XML trees into typed models. XmlEntryRt<T> splits
 * a "path/attribute" key, finds the element by XPath relative to the node it is given, and
 * converts that attribute's text to T with Convert.ChangeType. Every model declares its entries as
 * field initializers and fills them in its constructor, so a model is complete once constructed.
 * EventBase.FromXmlNode picks an event subclass from the node's id_type attribute, and events
 * compare by id_type plus their own fields. HiddenBuildings and SavePatch0Model start from fixed
 * root paths under /doc and build one child model per matching element.
 */
using System;
using System.Security;
using System.Security.Policy;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;
using UnityEngine;

namespace ConfigCustomModel
{

    /// <summary>
    /// Класс для хранения значения элементов из поддерева дерева XML, которые содержат в себе 
    /// ключ с именем nodeXPath и значением запрашиваемого типa ( вида: "ключ/v"). Например,
    /// XmlEntryRt<int> iNumber = new XmlEntryRt<int>( "mymode/v", 0 ) создаст элемент дерева,
    /// который будет содержать значение типа int c ключом mymode.
    /// 
    /// Запрашиваемый тип T д.б. parseable - его конструктор д.б. от строки s - needed by Convert.ChangeType(s,Type) static method call
    /// </summary>
    public class XmlEntryRt<T>
    {
        /// <summary>
        /// Value starts as defValue; FillFromNode replaces it unless the entry is optional and its
        /// element or attribute is absent.
        /// </summary>
        public XmlEntryRt(string key, T defValue, bool optional = false)
        {
            SetKey(key);
            Value = defValue;
            this.optional = optional;
        }

        /// <summary>
        /// Without a default, Value stays default(T), which is 0 for int and null for string, until
        /// FillFromNode sets it.
        /// </summary>
        public XmlEntryRt(string key, bool optional = false)
        {
            SetKey(key);
            this.optional = optional;
        }

        void SetKey (string key)
        {
            string xPath = string.Empty;
            // Only the last slash splits. "a/b/v" gives nodeXPath "a/b" and Key "v". "ver_from"
            // has no slash, so nodeXPath stays empty and the attribute is read from the node
            // passed to FillFromNode itself.
            int sliceAt = key.LastIndexOf("/");

            if (sliceAt != -1) 
            {
                xPath 	= key.Substring (0, sliceAt);
                key 	= key.Substring (sliceAt + 1, key.Length - sliceAt - 1);
            }

            this.nodeXPath 	= xPath;
            this.Key 		= key;
        }

        /// <summary>
        /// Value is read from XML here and nowhere else, and the XPath is resolved relative to the
        /// node given, not the document root.
        /// </summary>
        internal void FillFromNode (SecurityElement node)
        {
            SecurityElement xmlNode = null;
            if (string.IsNullOrEmpty (nodeXPath)) 
            {				
                xmlNode = node;
            } 
            else 
            {
                xmlNode = Mono.Xml.SecurityElementXPath.SelectSingleNode (node, nodeXPath);
            }

            // Optional entries keep their current Value when the element or attribute is missing,
            // so conversion only ever sees a present attribute string.
            if (optional) 
            {
                if (xmlNode != null) 
                {
                    var val = xmlNode.Attribute (Key);
                    if (val != null)
                        SetValue (val);
                }
            } 
            else 
            {
                // Non-optional entries always overwrite Value with the converted attribute, so
                // their default matters only before this call; every entry in this file is built
                // non-optional.
                SetValue (xmlNode.Attribute (Key));    
            }
        }

        void SetValue (string src) 
        {
            // Convert.ChangeType parses the attribute text into T; text that does not parse as T,
            // such as "abc" for int, throws rather than leaving the old Value.
            this.Value = (T)Convert.ChangeType( src, typeof(T) ); 
        }

        public string nodeXPath;
        public string Key;
        
        public T Value;
        
        private bool optional;
    }

    public class WindowStyle
    {
        public WindowStyle(SecurityElement node)
        {
            // Each flag comes from the v attribute of a child element named after it, for example
            // <button_visible v="1"/>.
            button_visible.FillFromNode(node);
            progress_visible.FillFromNode(node);
            desc_visible.FillFromNode(node);
        }

        /// <summary>
        /// Convert.ToInt32(false) is 0, so a flag is on for any nonzero v: "1" or "2" gives true,
        /// "0" gives false.
        /// </summary>
        public bool ButtonVisible { get{ return button_visible.Value != Convert.ToInt32(false);} }
        public bool ProgressVisible { get{ return progress_visible.Value != Convert.ToInt32(false);} }
        public bool DescriptionVisible { get{ return desc_visible.Value != Convert.ToInt32(false);} }

        protected XmlEntryRt<int> button_visible 	= new XmlEntryRt<int>( "button_visible/v", Convert.ToInt32(false) );
        protected XmlEntryRt<int> progress_visible 	= new XmlEntryRt<int>( "progress_visible/v", Convert.ToInt32(false) );
        protected XmlEntryRt<int> desc_visible 		= new XmlEntryRt<int>( "desc_visible/v", Convert.ToInt32(false) );
    }

    /*
    * базовый класс события
    */
    public class EventBase
    {
        public int 	                IdType		{ get {return id_type.Value;} }

        /// <summary>
        /// The key has no slash, so id_type is an attribute on the event element itself, the same
        /// attribute FromXmlNode switches on.
        /// </summary>
        protected XmlEntryRt<int> 	id_type 	= new XmlEntryRt<int>( id_type_fieldname, -1);

        static readonly string id_type_fieldname = "id_type";

        public EventBase()
        {

        }

        /// <summary>
        /// The id_type attribute chooses the subclass, and that subclass's constructor then reads
        /// its own fields from the same node.
        /// </summary>
        public static EventBase FromXmlNode(SecurityElement node)
        {
            EventBase ev = null;

            // A non-numeric id_type throws FormatException; a number outside -1..4 matches no
            // case, so the method returns null and callers must allow for that.
            switch( Convert.ToInt32(node.Attribute(id_type_fieldname) ))
            {
            case -1:
                ev = new EventEmpty(node); 
                break;

            case 0:
                ev = new EventQuest(node); 
                break;

            case 1:
                ev = new EventBuildingState(node); 
                break;

            case 2:
                ev = new EventTerritory(node);
                break;

            case 3:
                ev = new EventBuildingLevel(node);
                break;

            case 4:
                ev = new EventPlayerLevel (node);
                break;
            }

            return ev;
        }
        
        public override string ToString()
        {
            return string.Format ("id_type={0};", id_type.Value);
        }

        /// <summary>
        /// Base equality looks only at id_type and accepts any EventBase, subclass instances
        /// included; subclasses override it to also require their own type and fields.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            bool result = false;

            if(obj != null)
            {
                EventBase eb = obj as EventBase;
                if(eb != null)
                {
                    result = id_type.Value == eb.id_type.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// The hash comes from id_type, the field Equals compares, so equal events land in the
        /// same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return id_type.Value.GetHashCode ();
        }
    }

    public class EventEmpty: EventBase
    {
        public EventEmpty(SecurityElement node)
        {
            // Only id_type is read; ToString below ignores it and returns fixed text.
            id_type.FillFromNode(node);
        }
        
        public override string ToString()
        {
            return "empty event; ";
        }
        
    }

    /*
     * простое квестовое событие - факт выполнения квеста
     */
    public class EventQuest: EventBase
    {
        public string 		Name		{ get {return name.Value;} }
        public string 		Mark		{ get {return mark.Value;} }

        protected XmlEntryRt<string> name 		= new XmlEntryRt<string>("name/v", string.Empty);
        protected XmlEntryRt<string> mark 		= new XmlEntryRt<string>("mark/v", string.Empty);

        public EventQuest(SecurityElement node)
        {
            id_type.FillFromNode(node);
            name.FillFromNode(node);
            mark.FillFromNode(node);
        }
        
        public override string ToString()
        {
            return string.Format ("id_type={0}; name={1}; mark={2};",id_type.Value, name.Value,mark.Value);
        }

        /// <summary>
        /// The as cast makes a quest unequal to anything that is not an EventQuest, even with the
        /// same id_type; the &amp;&amp; chain stops at the first differing field, and strings
        /// compare by value.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            bool result = false;
            
            if(obj != null)
            {
                EventQuest eb = obj as EventQuest;
                if(eb != null)
                {
                    result = id_type.Value == eb.id_type.Value;
                    result = result && name.Value == eb.name.Value;
                    result = result && mark.Value == eb.mark.Value;
                }
            }
            
            return result;
        }

        public override int GetHashCode()
        {
            // Hashing id_type alone stays consistent with Equals, because equal quests share
            // id_type; all quests of one id_type get the same hash.
            return base.GetHashCode ();
        }
    }

    /*
     * событие - факт изменения состояния исследования для постройки (building на id_level)
     */
    public class EventBuildingState: EventBase
    {
        public string 		Building		{ get {return building.Value;} }
        public int 	        IdLevel		    { get {return id_level.Value;} }
        public int 	        ResearchMark    { get {return research_mark.Value;} }

        protected XmlEntryRt<string> building 	= new XmlEntryRt<string>("building/v", string.Empty);
        protected XmlEntryRt<int> id_level 		= new XmlEntryRt<int>("id_level/v", -1);
        protected XmlEntryRt<int> research_mark = new XmlEntryRt<int>("research_mark/v", -1);

        /// <summary>
        /// Every field here is non-optional, so the -1 and empty defaults are replaced during
        /// construction; for example a child &lt;id_level v="3"/&gt; gives IdLevel 3.
        /// </summary>
        public EventBuildingState(SecurityElement node)
        {
            id_type.FillFromNode(node);
            building.FillFromNode(node);
            id_level.FillFromNode(node);
            research_mark.FillFromNode(node);
        }
        
        public override string ToString()
        {
            return string.Format ("id_type={0}; building={1}; id_level={2}; research_mark={3}",
                                  id_type.Value, building.Value, id_level.Value, research_mark.Value);
        }

        /// <summary>
        /// Requires an exact EventBuildingState match on id_type, building, id_level and
        /// research_mark, in that order.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            bool result = false;
            
            if(obj != null)
            {
                EventBuildingState eb = obj as EventBuildingState;
                if(eb != null)
                {
                    result = id_type.Value == eb.id_type.Value;
                    result = result && building.Value == eb.building.Value;
                    result = result && id_level.Value == eb.id_level.Value;
                    result = result && research_mark.Value == eb.research_mark.Value;
                }
            }
            
            return result;
        }

        public override int GetHashCode()
        {
            // Base hashing covers only id_type, which Equals also compares, so equal events still
            // hash alike.
            return base.GetHashCode ();
        }
    }

    /*
     * событие - факт изменения текущего id_level для игрока
     */

    public class EventPlayerLevel: EventBase
    {
        public int 		IdLevel		{ get {return id_level.Value;} }
        
        protected XmlEntryRt<int> id_level 		= new XmlEntryRt<int>("id_level/v", -1);
        
        /// <summary>
        /// Fills id_type from the event element's own attribute and id_level from the v attribute
        /// of its id_level child.
        /// </summary>
        public EventPlayerLevel(SecurityElement node)
        {
            id_type.FillFromNode(node);
            id_level.FillFromNode(node);

        }
        
        public override string ToString()
        {
            return string.Format ("id_type={0}; id_level={1};", id_type.Value, id_level.Value);
        }
        
        /// <summary>
        /// Two player-level events are equal only when both id_type and id_level match.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            bool result = false;
            
            if(obj != null)
            {
                EventPlayerLevel eb = obj as EventPlayerLevel;
                if(eb != null)
                {
                    result = id_type.Value == eb.id_type.Value;
                    result = result && id_level.Value == eb.id_level.Value;
                }
            }
            
            return result;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }
    }



    /*
     * событие - факт изменения уровня постройки (building на id_level)
     */
    public class EventBuildingLevel: EventBase
    {
        public string 		Building		{ get {return building.Value;} }
        public int 	        IdLevel		    { get {return id_level.Value;} }

        protected XmlEntryRt<string> building 	= new XmlEntryRt<string>("building/v", string.Empty);
        protected XmlEntryRt<int> id_level		 = new XmlEntryRt<int>("id_level/v", -1);

        /// <summary>
        /// For example, children &lt;building v="x"/&gt; and &lt;id_level v="2"/&gt; give Building
        /// "x" and IdLevel 2.
        /// </summary>
        public EventBuildingLevel(SecurityElement node)
        {
            id_type.FillFromNode(node);
            building.FillFromNode(node);
            id_level.FillFromNode(node);
        }
        
        public override string ToString()
        {
            return string.Format ("id_type={0}; building={1}; id_level={2};", id_type.Value, building.Value, id_level.Value);
        }
        
        /// <summary>
        /// Unlike EventBuildingState, no research mark is compared, so only type, building and
        /// level must match.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            bool result = false;
            
            if(obj != null)
            {
                EventBuildingLevel eb = obj as EventBuildingLevel;
                if(eb != null)
                {
                    result = id_type.Value == eb.id_type.Value;
                    result = result && building.Value == eb.building.Value;
                    result = result && id_level.Value == eb.id_level.Value;
                }
            }
            
            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }
    }

    /*
     * событие - факт захвата территории с id_territory
     */
    public class EventTerritory: EventBase
    {
        public int    		    IdTerritory		{ get {return id_territory.Value;} }

        protected XmlEntryRt<int> id_territory 	= new XmlEntryRt<int>("id_territory/v", -1);		

        /// <summary>
        /// Reads id_territory from the v attribute of an id_territory child; for example
        /// &lt;id_territory v="12"/&gt; gives IdTerritory 12.
        /// </summary>
        public EventTerritory(SecurityElement node)
        {
            id_type.FillFromNode(node);
            id_territory.FillFromNode(node);
        }
        
        public override string ToString()
        {
            return string.Format ("id_type={0}; id_territory={1};", id_type.Value, id_territory.Value);
        }
        
        /// <summary>
        /// Territory events are equal when their id_type and captured territory ID both match.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            bool result = false;
            
            if(obj != null)
            {
                EventTerritory eb = obj as EventTerritory;
                if(eb != null)
                {
                    result = id_type.Value == eb.id_type.Value;
                    result = result && id_territory.Value == eb.id_territory.Value;
                }
            }
            
            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }
    }
    /*
     * модель скрытых строений
     */
    public class HiddenBuildings
    {
        /// <summary>
        /// Both lists follow document order, so an item's index is its position among same-named
        /// elements under the root.
        /// </summary>
        public List<Building> 		buildings 		= new List<Building>();
        public List<WindowStyle>	windowStyles	= new List<WindowStyle>();

        /// <summary>
        /// This is an absolute path searched from the document passed in, so the model expects that
        /// document to contain a HiddenBuildingsMeta element under doc.
        /// </summary>
        static readonly string rootXPath = "/doc/HiddenBuildingsMeta"; 

        public HiddenBuildings(SecurityElement doc)
        {
            SecurityElement root = Mono.Xml.SecurityElementXPath.SelectSingleNode (doc, rootXPath);

            // Window styles are read before buildings; each list is filled only from direct child
            // elements with the matching name.
            FillWindowStyles (Mono.Xml.SecurityElementXPath.SelectNodes (root, "window_style"));
            FillBuildingsMeta (Mono.Xml.SecurityElementXPath.SelectNodes (root, "building"));
        }

        void FillWindowStyles(ArrayList nodesList)
        {
            // SelectNodes returns an untyped ArrayList, and foreach casts each item to
            // SecurityElement.
            foreach (SecurityElement xmlNode in nodesList)
            {
                windowStyles.Add (new WindowStyle(xmlNode));
            }
        }
        
        void FillBuildingsMeta(ArrayList nodesList)
        {
            foreach (SecurityElement xmlNode in nodesList)
            {
                this.buildings.Add (new Building(xmlNode));
            }
        }
        
        /// <summary>
        /// Calls to Dump are compiled out, arguments included, unless UNITY_EDITOR is defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        void Dump()
        {
            // The log context is disposed when the using block ends, so everything appended inside
            // belongs to one log entry.
            using (ALNOMEX.Log.LogContext log = ALNOMEX.Log.Enter ("HiddenBuildingsModel")) 
            {
                // Writes the building count first, then each building's ToString on its own line,
                // then a separator line.
                log.AppendFormat ("\n-- buildings -- \n\tcount={0}\n", buildings.Count);
                foreach (Building h in this.buildings) 
                {
                    log.AppendFormat ("  {0}\n", h.ToString ());
                }
                log.AppendLine ("-----------");
            }
        }
    }

    /*
     * XML патч 0: старые уровни построек для перевода сохранения между версиями
     */
    public class SavePatch0EntryModel
    {
        public string			Building		{ get {return building.Value;} }
        public int 				ULevelOld		{ get {return ulevel_old.Value;} }

        /// <summary>
        /// These keys have no slash, so both values are attributes of the e element itself; for
        /// example ulevel_old="2" gives ULevelOld 2.
        /// </summary>
        protected XmlEntryRt<string> building 		= new XmlEntryRt<string>("building", string.Empty);
        protected XmlEntryRt<int> ulevel_old 		= new XmlEntryRt<int>("ulevel_old", 0);

        public SavePatch0EntryModel(SecurityElement node)
        {
            building.FillFromNode(node);
            ulevel_old.FillFromNode(node);
        }

    }

    public class SavePatch0Model
    {
        /// <summary>
        /// ver_from and ver_to are stored as int and cast to BinarySaveFormat on each read; an enum
        /// cast accepts any int, defined member or not.
        /// </summary>
        public BinarySaveFormat     VerFrom                                 {get {return (BinarySaveFormat)ver_from.Value;}}
        public BinarySaveFormat     VerTo                                   {get {return (BinarySaveFormat)ver_to.Value;}}

        protected XmlEntryRt<int>   ver_from                                = new XmlEntryRt<int>("ver_from", 0);
        protected XmlEntryRt<int>   ver_to                                  = new XmlEntryRt<int>("ver_to", 0);

        public List<SavePatch0EntryModel>       entries                     = new List<SavePatch0EntryModel>();

        /// <summary>
        /// Version attributes sit on the SavePatch0 element, and each e child under it becomes one
        /// entry.
        /// </summary>
        static readonly string      rootXPath                               = "/doc/SavePatch0"; 
        
        public SavePatch0Model(SecurityElement doc)
        {
            SecurityElement root = Mono.Xml.SecurityElementXPath.SelectSingleNode (doc, rootXPath);

            // Both versions are read before the entries, from the root element's own attributes
            // rather than from child elements.
            ver_from.FillFromNode (root);
            ver_to.FillFromNode (root);

            FillEntries (Mono.Xml.SecurityElementXPath.SelectNodes (root, "e"));
        }

        void FillEntries(ArrayList nodesList)
        {
            // Entries are appended in document order.
            foreach (SecurityElement xmlNode in nodesList)
            {
                this.entries.Add (new SavePatch0EntryModel(xmlNode));
            }
        }
    }
}
