/*
 * Reads one worksheet from inside a package file: it opens the package read-only, starts four
 * bytes past the index offset, reports the worksheet length as Length, and signals end-of-stream
 * at the worksheet's end.
 */
using System;
using System.IO;


namespace Splash
{
// ---------------------------------------------------------------- PACKAGESTREAM
// Specialized stream used to limit reading of worksheets inside packages
internal class PackageStream : FileStream
{
	private readonly int FileLength;
	private readonly int EndPosition;

	public PackageStream(WorksheetIndex index)
		: base(index.FromList.PackageFile, FileMode.Open, FileAccess.Read, FileShare.Read)
	{
		Position = index.Offset + 4;
		FileLength = index.Length;
		EndPosition = (int)Position + index.Length;
	}

	// Length override
	public override long Length
	{
		get { return FileLength; }
	}

	// ReadByte override
	public override int ReadByte()
	{
		if (Position >= EndPosition)
			return -1;
		return base.ReadByte();
	}

	// Read override
	public override int Read(byte[] array, int offset, int count)
	{
		if (Position >= EndPosition)
			return 0;
		// Clamps count so reading stops at EndPosition; with 100 bytes left, a 4096-byte request
		// reads 100.
		count = (int)Math.Min(count, EndPosition - Position);
		return base.Read(array, offset, count);
	}
}
}
