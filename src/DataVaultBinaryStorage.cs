// Puts DataVault in the save file: written last (so everything saved before may still change it) but read first, through an offset kept in a slot reserved up front.
using System.IO;

public static class DataVaultBinaryStorage
{
	static long sVaultStart = -1;
	static long sVaultEnd = -1;

	public static long PrepareSave(BinaryWriter writer)
	{
		writer.Flush();
		long slot = writer.BaseStream.Position;
		writer.Write(0);
		return slot;
	}

	public static void Save(BinaryWriter writer, long slot)
	{
		writer.Flush();
		long start = writer.BaseStream.Position;
		DataVault.Vault.Write(writer);
		writer.Flush();
		long end = writer.BaseStream.Position;
		writer.BaseStream.Position = slot;
		writer.Write(checked((int)start));
		writer.Flush();
		writer.BaseStream.Position = end;
	}

	// Reads the vault from where the slot points and comes back to just after the slot.
	public static void LoadPrepared(BinaryReader reader)
	{
		long start = reader.ReadInt32();
		long resume = reader.BaseStream.Position;
		reader.BaseStream.Position = start;
		DataVault.Vault = InfoStorage.Read(reader);
		sVaultStart = start;
		sVaultEnd = reader.BaseStream.Position;
		reader.BaseStream.Position = resume;
	}

	// Called where the vault was written: the rest of the state must have been read to exactly there; steps over the vault.
	public static void Load(BinaryReader reader)
	{
		if (reader.BaseStream.Position != sVaultStart)
			throw new InvalidDataException("Save state misread: at " + reader.BaseStream.Position + ", the vault starts at " + sVaultStart + ".");
		reader.BaseStream.Position = sVaultEnd;
	}
}
