// One backend command: a name such as "user.profile", its arguments, and an id that pairs it with its result.
// On the wire it is written as its public properties: {"Id":7,"Name":"user.profile","Data":{...}}.
using System;
using System.Threading;

namespace ALNOMEX
{
	public class Command
	{
		// Used until NetworkService installs its persistent sequence.
		class MemorySequence : ISequentalIdGenerator
		{
			long last;

			public long GetNextId()
			{
				return Interlocked.Increment(ref last);
			}
		}

		static ISequentalIdGenerator idGenerator = new MemorySequence();

		public static void SetupIdGenerator(ISequentalIdGenerator generator)
		{
			if (generator == null)
			{
				throw new ArgumentNullException("generator");
			}
			idGenerator = generator;
		}

		public Command(string name, object data)
			: this(idGenerator.GetNextId(), name, data)
		{
		}

		internal Command(long id, string name, object data)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			Id = id;
			Name = name;
			Data = data;
		}

		public long Id { get; private set; }

		public string Name { get; private set; }

		public object Data { get; private set; }

		public override string ToString()
		{
			return string.Format("#{0} {1} {2}", Id, Name, Data == null ? "null" : JsonObject.Serialize(Data, false));
		}
	}
}
