/*
 * Buffers serialized state in memory. On Finish it appends the string map, writes the map's offset
 * into the first four bytes, and returns the payload bytes. Finish also releases the buffers, so a
 * flow serves one save.
 */
using System;
using System.IO;
using UnityEngine;

public class StateWriteFlow : IStateWriteFlow, IDisposable
{
	const int BUFFER_SIZE = 512 * 1024;

	MemoryStream _stream;
	BinaryWriter _writer;
	StateWriteStringMap _stringMap;

	public StateWriteFlow()
	{
		_stream = new MemoryStream(BUFFER_SIZE);
		_writer = new BinaryWriter(_stream);
		bool mapFlag = true;
		if (mapFlag)
		{
			_stringMap = new StateWriteStringMap();
			// Registering the empty string first gives it id 0, and the int written next reserves
			// the offset slot.
			_stringMap.GetStringId(string.Empty);			
			_writer.Write(0);
			_writer.Flush();
		}
	}

	public byte[] Finish()
	{
		if (_writer == null)
			throw new InvalidOperationException("StateWriteFlow already disposed");

		bool mapFlag = true;
		if (mapFlag)
		{
			if (_stream.Position > int.MaxValue)
				throw new OverflowException("State is too big to save");
			// Example: if the state ends at position 1004, the map is written from 1004 and the
			// value 1004 is stored at offset 0.
			var offset = (int)_stream.Position;
			_stringMap.Save(_writer);
			_writer.Seek(0, SeekOrigin.Begin);
			_writer.Write(offset);
			_writer.Flush();
		}
		
		var data = _stream.ToArray();
		
		// double dispose is ok, and may be used from 'using' statement
		Clear();

		return data;
	}

	BinaryWriter IStateWriteFlow.writer { get { return _writer; } }
	IStateWriteStringMap IStateWriteFlow.stringMap { get { return _stringMap; } }

	void IDisposable.Dispose()
	{
		Clear();
	}

	void Clear()
	{
		if (_writer != null)
		{
			// stream is destroyed by writer
			_writer.Dispose();			
			_stream = null;
			_writer = null;
			_stringMap = null;
		}
	}
}
