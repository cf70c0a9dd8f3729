// Reads CSV rows (comma separated; quoted fields may hold commas, doubled quotes and line breaks) from a UTF-8 stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LocalizationTool.CsvTool
{
	public class CsvFileReader : IDisposable
	{
		const char Separator = ',';
		const char Quote = '"';

		readonly TextReader mReader;
		readonly EmptyLineBehavior mEmptyLineBehavior;

		public CsvFileReader(Stream stream, EmptyLineBehavior emptyLineBehavior)
		{
			mReader = new StreamReader(stream, Encoding.UTF8, true);
			mEmptyLineBehavior = emptyLineBehavior;
		}

		// Adds the fields of the next row to columns; false at the end of the data. An empty line gives a row with no columns.
		public bool ReadRow(List<string> columns)
		{
			string line = mReader.ReadLine();
			if (line == null)
				return false;
			if (line.Length == 0 && mEmptyLineBehavior == EmptyLineBehavior.NoColumns)
				return true;
			var field = new StringBuilder();
			int pos = 0;
			while (true)
			{
				field.Length = 0;
				if (pos < line.Length && line[pos] == Quote)
				{
					pos++;
					while (true)
					{
						if (pos >= line.Length)
						{
							string next = mReader.ReadLine();
							if (next == null)
								break;
							field.Append('\n');
							line = next;
							pos = 0;
							continue;
						}
						char c = line[pos++];
						if (c != Quote)
							field.Append(c);
						else if (pos < line.Length && line[pos] == Quote)
						{
							field.Append(Quote);
							pos++;
						}
						else
							break;
					}
					while (pos < line.Length && line[pos] != Separator)
						field.Append(line[pos++]);
				}
				else
				{
					int end = line.IndexOf(Separator, pos);
					if (end < 0)
						end = line.Length;
					field.Append(line, pos, end - pos);
					pos = end;
				}
				columns.Add(field.ToString());
				if (pos >= line.Length)
					return true;
				pos++;
			}
		}

		public void Dispose()
		{
			mReader.Dispose();
		}
	}
}
