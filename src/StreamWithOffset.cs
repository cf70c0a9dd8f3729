/*
 * Presents a base stream as if it began at the base stream's position when wrapped: Position and
 * Seek are shifted by that offset, while reads, writes and flushes go straight through.
 */
using System;
using System.IO;

public class StreamWithOffset : Stream
{
    Stream mBase;
    long mBaseOfset;
    long mLength;

    public StreamWithOffset(Stream baseStream, long size = long.MaxValue)
    {
        mBase = baseStream;
        mBaseOfset = baseStream.Position;
        // Length is what remains after the start: a base length of 500 at position 100 gives 400.
        mLength = baseStream.Length - mBaseOfset;
    }

    public override bool CanRead
    {
        get { return mBase.CanRead; }
    }

    public override bool CanSeek
    {
        get { return mBase.CanSeek; }
    }

    public override bool CanWrite
    {
        get { return mBase.CanWrite; }
    }

    public override void Flush()
    {
        mBase.Flush();
    }

    public override long Length
    {
        get { return mLength; }
    }

    public override long Position
    {
        get
        {
            return mBase.Position - mBaseOfset;
        }
        set
        {
            // With an offset of 100, setting Position to 5 moves the base stream to 105.
            mBase.Position = value + mBaseOfset;
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Passes through unchanged, so the base position advances and the relative Position
        // follows it.
        return mBase.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        switch (origin)
        {
            case SeekOrigin.Begin:
                Position = offset;
                break;

            case SeekOrigin.Current:
                Position += offset;
                break;

            case SeekOrigin.End:
                // Relative to the wrapped end: with Length 400, Seek(-10, End) puts Position at
                // 390.
                Position = Length + offset;
                break;

            default:
                throw new ArgumentException("origin");
        }

        return Position;
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        mBase.Write(buffer, offset, count);
    }
}
