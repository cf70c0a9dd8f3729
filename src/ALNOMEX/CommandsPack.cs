// A batch of backend commands sent in one request. Written into a request body (or a file) it is the JSON
// list of its commands; Load reads such a list back with the same names, ids and data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ALNOMEX
{
	public class CommandsPack : IEnumerable<Command>
	{
		readonly List<Command> commands;

		public CommandsPack()
		{
			commands = new List<Command>();
		}

		public CommandsPack(params Command[] commands)
		{
			this.commands = new List<Command>(commands ?? new Command[0]);
		}

		CommandsPack(List<Command> commands)
		{
			this.commands = commands;
		}

		public int Count { get { return commands.Count; } }

		public Command this[int index] { get { return commands[index]; } }

		public void Add(Command command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			commands.Add(command);
		}

		public void Insert(int index, Command command)
		{
			commands.Insert(index, command);
		}

		// A new pack holding the same command objects.
		public CommandsPack Range(int index, int count)
		{
			return new CommandsPack(commands.GetRange(index, count));
		}

		public void RemoveRange(int index, int count)
		{
			commands.RemoveRange(index, count);
		}

		public IEnumerator<Command> GetEnumerator()
		{
			return commands.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return commands.GetEnumerator();
		}

		public override string ToString()
		{
			return JsonObject.Serialize(this, false);
		}

		public void Save(string fileName)
		{
			File.WriteAllText(fileName, ToString(), Encoding.UTF8);
		}

		public static CommandsPack Load(string fileName)
		{
			return Parse(File.ReadAllText(fileName, Encoding.UTF8));
		}

		// Reads the JSON list that ToString writes.
		public static CommandsPack Parse(string json)
		{
			var list = JsonObject.Parse(json) as IList;
			if (list == null)
			{
				throw new FormatException("A command pack is a JSON list.");
			}
			var pack = new CommandsPack();
			foreach (object item in list)
			{
				var entry = JsonObject.FromObject(item, false);
				if (entry == null)
				{
					throw new FormatException("A command is a JSON object.");
				}
				pack.Add(new Command(Convert.ToInt64(entry["Id"], CultureInfo.InvariantCulture), entry.GetString("Name"), entry["Data"]));
			}
			return pack;
		}
	}
}
