// Hidden building meta of the ConfigCustom XML: the building's name and the hint states it goes through.
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace ConfigCustomModel
{
    /*
     * <building><name v="..."/><state>...</state>...</building>
     */
    public class Building
    {
        /*
         * <state><text_header v=""/><text_desc v=""/><text_button v=""/><id_window_style v="0"/><jmpnext_event id_type="0">...</jmpnext_event></state>
         * The state lasts until its jmpnext event happens; then the building moves on to the next state.
         */
        public class State
        {
            public string           TextHeader      { get {return text_header.Value;} }
            public string           TextDesc        { get {return text_desc.Value;} }
            public string           TextButton      { get {return text_button.Value;} }
            public int              IdWindowStyle   { get {return id_window_style.Value;} }
            public EventBase        JmpnextEvent    { get; private set; }

            protected XmlEntryRt<string> text_header    = new XmlEntryRt<string>("text_header/v", string.Empty, true);
            protected XmlEntryRt<string> text_desc      = new XmlEntryRt<string>("text_desc/v", string.Empty, true);
            protected XmlEntryRt<string> text_button    = new XmlEntryRt<string>("text_button/v", string.Empty, true);
            protected XmlEntryRt<int> id_window_style   = new XmlEntryRt<int>("id_window_style/v", 0, true);

            public State(SecurityElement node)
            {
                text_header.FillFromNode(node);
                text_desc.FillFromNode(node);
                text_button.FillFromNode(node);
                id_window_style.FillFromNode(node);
                // A state without an event (or with an unknown id_type) never moves on.
                SecurityElement ev = Mono.Xml.SecurityElementXPath.SelectSingleNode(node, "jmpnext_event");
                JmpnextEvent = (ev != null ? EventBase.FromXmlNode(ev) : null) ?? new EventEmpty(new SecurityElement("jmpnext_event"));
            }

            public override string ToString()
            {
                return string.Format("header={0}; style={1}; next=[{2}]", TextHeader, IdWindowStyle, JmpnextEvent);
            }
        }

        public string Name { get {return name.Value;} }
        public List<State> States { get; private set; }

        protected XmlEntryRt<string> name = new XmlEntryRt<string>("name/v", string.Empty);

        public Building(SecurityElement node)
        {
            name.FillFromNode(node);
            States = new List<State>();
            ArrayList nodes = Mono.Xml.SecurityElementXPath.SelectNodes(node, "state");
            if (nodes != null)
                foreach (SecurityElement stateNode in nodes)
                    States.Add(new State(stateNode));
        }

        // A state index past the last state stays on the last one.
        public State this[int index]
        {
            get { return States[System.Math.Min(System.Math.Max(index, 0), States.Count - 1)]; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("name={0}; states={1}", Name, States.Count);
            foreach (State s in States)
                sb.Append("\n    ").Append(s);
            return sb.ToString();
        }
    }
}
