/*
 * Disposable write session exposing a binary writer and a string map for writing strings by id.
 */
using System;
using System.IO;

public interface IStateWriteFlow : IDisposable
{
    BinaryWriter writer { get; }
    IStateWriteStringMap stringMap { get; }
}
