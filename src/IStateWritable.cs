/*
 * Object that writes its own state to a binary writer.
 */
using System.IO;

public interface IStateWritable
{
    void Save(BinaryWriter writer);
}
